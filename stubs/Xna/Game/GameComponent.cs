// Stand-in for XNA Framework 3.1: GameComponent, a part of the game that the game initializes and updates.
using System;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent, IDisposable
    {
        private readonly Game game;

        public GameComponent(Game game)
        {
            this.game = game;
            Enabled = true;
        }

        public Game Game
        {
            get { return game; }
        }

        /// <summary>Whether the game calls Update on this component.</summary>
        public bool Enabled { get; set; }

        /// <summary>Components are updated in ascending UpdateOrder, equal values in the order they were added.</summary>
        public int UpdateOrder { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && game != null)
                game.Components.Remove(this);
        }
    }
}
