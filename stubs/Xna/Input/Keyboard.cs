// Stand-in for XNA Framework 3.1: Keyboard, KeyboardState and Keys, a keyboard on which nothing is pressed.
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>The keys; the game names none, and none is ever down.</summary>
    public enum Keys
    {
        None = 0,
    }

    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return new KeyboardState();
        }
    }

    public struct KeyboardState
    {
        public bool IsKeyDown(Keys key)
        {
            return false;
        }

        public bool IsKeyUp(Keys key)
        {
            return true;
        }
    }
}
