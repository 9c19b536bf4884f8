// Stand-in for XNA Framework 3.1: GamePadState and GamePadThumbSticks, one reading of a pad.
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadState
    {
        private const Buttons LeftStickButtons = Buttons.LeftThumbstickLeft | Buttons.LeftThumbstickRight
            | Buttons.LeftThumbstickUp | Buttons.LeftThumbstickDown;
        private const Buttons RightStickButtons = Buttons.RightThumbstickLeft | Buttons.RightThumbstickRight
            | Buttons.RightThumbstickUp | Buttons.RightThumbstickDown;

        private readonly bool isConnected;
        private readonly Buttons buttons;

        /// <summary>A connected pad with these buttons held; stick directions push the stick fully that way.</summary>
        internal GamePadState(Buttons buttons)
        {
            isConnected = true;
            this.buttons = buttons;
        }

        public bool IsConnected
        {
            get { return isConnected; }
        }

        public GamePadThumbSticks ThumbSticks
        {
            get
            {
                return new GamePadThumbSticks(
                    Stick(buttons, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight,
                        Buttons.LeftThumbstickDown, Buttons.LeftThumbstickUp),
                    Stick(buttons, Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight,
                        Buttons.RightThumbstickDown, Buttons.RightThumbstickUp));
            }
        }

        /// <summary>True when every one of the given buttons is held.</summary>
        public bool IsButtonDown(Buttons button)
        {
            return (buttons & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return (buttons & button) != button;
        }

        private static Vector2 Stick(Buttons held, Buttons left, Buttons right, Buttons down, Buttons up)
        {
            // Each axis comes out as -1, 0 or 1 from the direction flags, and opposite flags
            // cancel to 0. In XNA the sticks are analog, and the direction flags follow the
            // stick's position rather than setting it.
            float x = ((held & right) != 0 ? 1f : 0f) - ((held & left) != 0 ? 1f : 0f);
            float y = ((held & up) != 0 ? 1f : 0f) - ((held & down) != 0 ? 1f : 0f);
            return new Vector2(x, y);
        }
    }

    public struct GamePadThumbSticks
    {
        private readonly Vector2 left;
        private readonly Vector2 right;

        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
        {
            left = leftThumbstick;
            right = rightThumbstick;
        }

        /// <summary>The left stick, each axis from -1 (left, down) to 1 (right, up).</summary>
        public Vector2 Left
        {
            get { return left; }
        }

        public Vector2 Right
        {
            get { return right; }
        }
    }
}
