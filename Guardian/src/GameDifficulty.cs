/*
 * Difficulty levels numbered by declaration order, from Easy 0 to Legendary 3.
 */
namespace Guardian
{
    public enum GameDifficulty
    {
        Easy,
        Normal,
        Hard,
		Legendary,
    }
}
