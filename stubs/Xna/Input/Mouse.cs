// Stand-in for XNA Framework 3.1: Mouse and MouseState, a mouse that stays at the origin with its wheel unturned.
namespace Microsoft.Xna.Framework.Input
{
    public static class Mouse
    {
        public static MouseState GetState()
        {
            return new MouseState();
        }
    }

    public struct MouseState
    {
        public int X
        {
            get { return 0; }
        }

        public int Y
        {
            get { return 0; }
        }

        public int ScrollWheelValue
        {
            get { return 0; }
        }
    }
}
