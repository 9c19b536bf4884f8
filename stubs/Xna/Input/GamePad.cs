// Stand-in for XNA Framework 3.1: GamePad, the four pads, connected unless unplugged, holding what the standard-input driver presses.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        private static readonly object sync = new object();
        private static readonly Buttons[] held = new Buttons[4];
        private static readonly bool[] unplugged = new bool[4];

        /// <summary>The pad's state now; a disconnected pad reports nothing pressed.</summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            int pad = Slot(playerIndex);
            lock (sync)
            {
                if (unplugged[pad])
                    return new GamePadState();
                return new GamePadState(held[pad]);
            }
        }

        public static GamePadCapabilities GetCapabilities(PlayerIndex playerIndex)
        {
            int pad = Slot(playerIndex);
            lock (sync)
                return new GamePadCapabilities(!unplugged[pad]);
        }

        /// <summary>Sets the motors' speeds; there are none to turn. True when the pad is connected.</summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            int pad = Slot(playerIndex);
            lock (sync)
                return !unplugged[pad];
        }

        /// <summary>Holds exactly these buttons on the pad (0 releases all).</summary>
        internal static void Hold(PlayerIndex playerIndex, Buttons buttons)
        {
            lock (sync)
                held[Slot(playerIndex)] = buttons;
        }

        internal static void SetConnected(PlayerIndex playerIndex, bool connected)
        {
            lock (sync)
                unplugged[Slot(playerIndex)] = !connected;
        }

        /// <summary>All four pads connected with nothing pressed.</summary>
        internal static void Reset()
        {
            lock (sync)
            {
                Array.Clear(held, 0, held.Length);
                Array.Clear(unplugged, 0, unplugged.Length);
            }
        }

        private static int Slot(PlayerIndex playerIndex)
        {
            int pad = (int)playerIndex;
            if (pad < 0 || pad > 3)
                throw new InvalidOperationException("There is no pad " + playerIndex + ".");
            return pad;
        }
    }
}
