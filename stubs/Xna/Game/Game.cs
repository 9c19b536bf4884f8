// Stand-in for XNA Framework 3.1: Game, the fixed-step loop (1/60 s) that runs Update and Draw, driven by the standard-input commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        /// <summary>One frame: XNA's default target step of 1/60 s.</summary>
        internal static readonly TimeSpan FrameStep = TimeSpan.FromTicks(166667);

        private readonly GameServiceContainer services;
        private readonly GameComponentCollection components;
        private readonly List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        private readonly ContentManager content;
        private bool initialized;
        private bool exitRequested;
        private bool disposed;

        public Game()
        {
            services = new GameServiceContainer();
            components = new GameComponentCollection();
            components.Added = ComponentAdded;
            content = new ContentManager(services);
            // A new game starts a new session: nobody is signed in yet.
            Gamer.SignedInGamers.Clear();
        }

        public GameServiceContainer Services
        {
            get { return services; }
        }

        public GameComponentCollection Components
        {
            get { return components; }
        }

        public ContentManager Content
        {
            get { return content; }
        }

        /// <summary>The device of the game's IGraphicsDeviceService, null before one is made.</summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service =
                    (IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        /// <summary>The window has the focus: always, as there is no other window to lose it to.</summary>
        public bool IsActive
        {
            get { return true; }
        }

        /// <summary>
        /// Makes the device, initializes the game, then runs frames of Update and Draw until Exit is
        /// called. Before each frame the standard-input commands set the pads.
        /// </summary>
        public void Run()
        {
            exitRequested = false;
            GamePad.Reset();
            IGraphicsDeviceManager manager =
                (IGraphicsDeviceManager)services.GetService(typeof(IGraphicsDeviceManager));
            if (manager != null)
                manager.CreateDevice();

            Initialize();
            initialized = true;

            StandardInputDriver driver = new StandardInputDriver(this);
            bool keepPace = driver.Interactive;
            GameTime gameTime = new GameTime();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan lastReal = TimeSpan.Zero;
            long frame = 0;
            while (!exitRequested)
            {
                driver.BeginFrame();
                if (exitRequested)
                    break;

                TimeSpan real = clock.Elapsed;
                gameTime.ElapsedGameTime = FrameStep;
                gameTime.TotalGameTime += FrameStep;
                gameTime.ElapsedRealTime = real - lastReal;
                gameTime.TotalRealTime = real;
                lastReal = real;

                Update(gameTime);
                if (!exitRequested && (manager == null || manager.BeginDraw()))
                {
                    Draw(gameTime);
                    if (manager != null)
                        manager.EndDraw();
                }
                DrawnText.EndFrame();

                frame++;
                if (keepPace)
                {
                    TimeSpan due = TimeSpan.FromTicks(FrameStep.Ticks * frame);
                    TimeSpan ahead = due - clock.Elapsed;
                    if (ahead > TimeSpan.Zero)
                        Thread.Sleep(ahead);
                }
            }
            OnExiting(this, EventArgs.Empty);
        }

        /// <summary>Ends the game: the loop stops after the current frame.</summary>
        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>Initializes the components added so far, then loads the content.</summary>
        protected virtual void Initialize()
        {
            while (notYetInitialized.Count > 0)
            {
                IGameComponent component = notYetInitialized[0];
                notYetInitialized.RemoveAt(0);
                if (components.Contains(component))
                    component.Initialize();
            }
            if (GraphicsDevice != null)
                LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>Updates the enabled components by UpdateOrder.</summary>
        protected virtual void Update(GameTime gameTime)
        {
            List<GameComponent> updating = components.OfType<GameComponent>()
                .Where(c => c.Enabled).OrderBy(c => c.UpdateOrder).ToList();
            foreach (GameComponent component in updating)
            {
                if (component.Enabled && components.Contains(component))
                    component.Update(gameTime);
            }
        }

        /// <summary>Draws the visible drawable components by DrawOrder.</summary>
        protected virtual void Draw(GameTime gameTime)
        {
            List<DrawableGameComponent> drawing = components.OfType<DrawableGameComponent>()
                .Where(c => c.Visible).OrderBy(c => c.DrawOrder).ToList();
            foreach (DrawableGameComponent component in drawing)
            {
                if (component.Visible && components.Contains(component))
                    component.Draw(gameTime);
            }
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Unloads the content and disposes the components.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed || !disposing)
                return;
            disposed = true;
            if (initialized)
                UnloadContent();
            foreach (IDisposable component in components.OfType<IDisposable>().ToList())
                component.Dispose();
        }

        private void ComponentAdded(IGameComponent component)
        {
            // Components added once the game is initialized are initialized at once; earlier
            // ones wait for Initialize.
            if (initialized)
                component.Initialize();
            else
                notYetInitialized.Add(component);
        }
    }
}
