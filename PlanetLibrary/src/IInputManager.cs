/*
 * Contract for input queries: several key state checks by Keys value, a two-key combination check,
 * mouse movement and scroll wheel change given as float deltas, and gamepad buttons and thumbsticks
 * by player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace PlanetLibrary
{
    // Input Manager abstraction layer
    public interface IInputManager
    {
        // check if a specific key was pressed
        bool KeyDown(Keys Key);
        bool KeyPressed(Keys Key);
        bool KeyReleased(Keys Key);

        // Checks if the key was held down for some time.
        bool KeyHeld(Keys Key);
        // Checks if any key combination was pressed.
        bool KeyCombinationPressed(Keys Key1, Keys Key2);

        float MouseDeltaX { get; }
        float MouseDeltaY { get; }
        float MouseDeltaScrollWheel { get; }

        // Gamepad checks for one player's controller
        bool KeyDown(PlayerIndex index, Buttons button);
        bool KeyPressed(PlayerIndex index, Buttons button);
        bool IsDisconnected(PlayerIndex index);
        Vector2 LeftThumbStickPosition(PlayerIndex index);
        Vector2 RightThumbStickPosition(PlayerIndex index);
    }
}
