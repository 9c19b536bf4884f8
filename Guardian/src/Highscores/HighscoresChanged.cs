namespace Highscores
{
    /// <summary>
    /// Occurs when the highscores change.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="highestScore">The highest score.</param>
    public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);
}
