// Stand-in for XNA Framework 3.1: DrawableGameComponent, a game component that loads content and draws.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class DrawableGameComponent : GameComponent
    {
        private bool contentLoaded;

        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        /// <summary>Whether the game calls Draw on this component.</summary>
        public bool Visible { get; set; }

        /// <summary>Components are drawn in ascending DrawOrder, equal values in the order they were added.</summary>
        public int DrawOrder { get; set; }

        /// <summary>The device of the game's IGraphicsDeviceService.</summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service =
                    (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        /// <summary>Loads the content the first time it runs with a device, however often it is called.</summary>
        public override void Initialize()
        {
            base.Initialize();
            if (!contentLoaded && GraphicsDevice != null)
            {
                contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && contentLoaded)
            {
                contentLoaded = false;
                UnloadContent();
            }
            base.Dispose(disposing);
        }
    }
}
