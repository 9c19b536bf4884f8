/*
 * SinglePlayer is 0, so an unset GameMode field holds SinglePlayer.
 */
namespace Guardian
{
	/// <summary>
	/// Game Mode choices
	/// </summary>
    public enum GameMode
    {
        SinglePlayer,			// for one player mode
		Cooperative				// two player mode
    }
}
