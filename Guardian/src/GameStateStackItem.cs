/*
 * Each stack entry holds a state, its previous state, and a scheduled state with delay and elapsed
 * timers. Being a struct, each copy is independent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
    /// <summary>
    /// Defines a game state item on the stack for the state manager
    /// </summary>
    public struct GameStateStackItem
    {
        public GameState State;
        public GameState LastState;
        public GameState ScheduledState;
        public float ScheduledDelay;
        public float ScheduledElapsed;
    }
}
