// Stand-in for XNA Framework 3.1: GraphicsDeviceManager keeps the game's back-buffer preferences, raises PreparingDeviceSettings and makes the stand-in GraphicsDevice.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public interface IGraphicsDeviceManager
    {
        void CreateDevice();
        bool BeginDraw();
        void EndDraw();
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceManager, IGraphicsDeviceService
    {
        private GraphicsDevice device;

        /// <summary>Registers itself in the game's services as IGraphicsDeviceManager and IGraphicsDeviceService.</summary>
        public GraphicsDeviceManager(Game game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }

        public GraphicsDevice GraphicsDevice { get { return device; } }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        /// <summary>Builds the presentation parameters from the preferences, lets PreparingDeviceSettings change them, then makes the device.</summary>
        public void CreateDevice()
        {
            var pp = new PresentationParameters();
            pp.BackBufferWidth = PreferredBackBufferWidth;
            pp.BackBufferHeight = PreferredBackBufferHeight;
            pp.BackBufferFormat = SurfaceFormat.Color;
            pp.MultiSampleType = PreferMultiSampling ? MultiSampleType.NonMaskable : MultiSampleType.None;
            var information = new GraphicsDeviceInformation { PresentationParameters = pp };
            var handler = PreparingDeviceSettings;
            if (handler != null)
                handler(this, new PreparingDeviceSettingsEventArgs(information));
            // PreferredDepthStencilFormat reaches no device setting here, while XNA carries it in
            // the presentation parameters as the depth-stencil format.
            device = new GraphicsDevice(information.PresentationParameters);
        }

        /// <summary>
        /// This only checks that CreateDevice has run, while XNA also reports false when the device
        /// cannot draw, for instance when it is lost.
        /// </summary>
        public bool BeginDraw()
        {
            return device != null;
        }

        public void EndDraw()
        {
            device.Present();
        }
    }
}
