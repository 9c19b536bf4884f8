// Stand-in for XNA Framework 3.1: MediaPlayer, the player of the user's own music, which is never playing, so the game has control of the music.
namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
        /// <summary>True: no user music is playing over the game's.</summary>
        public static bool GameHasControl
        {
            get { return true; }
        }
    }
}
