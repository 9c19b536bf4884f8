/*
 * Answers input questions for the rest of the game through IInputManager. Each Update moves the
 * current states into the previous slots and then reads new ones, and every query reads those two
 * snapshots, so its answers stay fixed for the whole frame. A component that queries the manager
 * before this Update runs in a frame sees the previous frame's state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlanetLibrary;

namespace Guardian
{
    /// <summary>
    /// Reads the four gamepads, the keyboard and the mouse once a frame and keeps this frame's
    /// and the last frame's state, so a press can be told from a hold.
    /// </summary>
    public class InputManager : GameComponent, IInputManager
    {
        /// <summary>
        /// Indexed by PlayerIndex cast to int, 0 for One up to 3 for Four; before the first Update
        /// every entry is a default GamePadState.
        /// </summary>
        GamePadState[] currentPads = new GamePadState[4];
        GamePadState[] previousPads = new GamePadState[4];
        KeyboardState currentKeys;
        KeyboardState previousKeys;
        MouseState currentMouse;
        MouseState previousMouse;

        public InputManager(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // The cast from i to PlayerIndex relies on One to Four being 0 to 3.
            for (int i = 0; i < 4; i++)
            {
                previousPads[i] = currentPads[i];
                currentPads[i] = GamePad.GetState((PlayerIndex)i);
            }
            previousKeys = currentKeys;
            currentKeys = Keyboard.GetState();
            previousMouse = currentMouse;
            currentMouse = Mouse.GetState();

            base.Update(gameTime);
        }

        public bool KeyDown(PlayerIndex index, Buttons button)
        {
            return currentPads[(int)index].IsButtonDown(button);
        }

        public bool KeyPressed(PlayerIndex index, Buttons button)
        {
            // True only on the first frame a button is down, so a button held across many frames
            // is reported once.
            return currentPads[(int)index].IsButtonDown(button) && previousPads[(int)index].IsButtonUp(button);
        }

        public bool IsDisconnected(PlayerIndex index)
        {
            return !currentPads[(int)index].IsConnected;
        }

        public Vector2 LeftThumbStickPosition(PlayerIndex index)
        {
            return currentPads[(int)index].ThumbSticks.Left;
        }

        public Vector2 RightThumbStickPosition(PlayerIndex index)
        {
            return currentPads[(int)index].ThumbSticks.Right;
        }

        public bool KeyDown(Keys key)
        {
            return currentKeys.IsKeyDown(key);
        }

        public bool KeyPressed(Keys key)
        {
            return currentKeys.IsKeyDown(key) && previousKeys.IsKeyUp(key);
        }

        /// <summary>
        /// True only on the frame a key goes up after being down.
        /// </summary>
        public bool KeyReleased(Keys key)
        {
            return currentKeys.IsKeyUp(key) && previousKeys.IsKeyDown(key);
        }

        public bool KeyHeld(Keys key)
        {
            // False on the first frame of a press, so KeyPressed and KeyHeld are never both true
            // for one key.
            return currentKeys.IsKeyDown(key) && previousKeys.IsKeyDown(key);
        }

        public bool KeyCombinationPressed(Keys key1, Keys key2)
        {
            // Either key may be the newly pressed one while the other is already down, and
            // pressing both in the same frame also counts.
            return (KeyPressed(key1) && KeyDown(key2)) || (KeyPressed(key2) && KeyDown(key1));
        }

        /// <summary>
        /// Pixels moved between the last two Updates. After the first Update the previous state is
        /// the default, whose coordinates are 0, so a cursor at X 400 reports a delta of 400.
        /// </summary>
        public float MouseDeltaX { get { return currentMouse.X - previousMouse.X; } }
        public float MouseDeltaY { get { return currentMouse.Y - previousMouse.Y; } }
        public float MouseDeltaScrollWheel { get { return currentMouse.ScrollWheelValue - previousMouse.ScrollWheelValue; } }
    }
}
