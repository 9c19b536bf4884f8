/*
 * Renders a full-screen procedural noise image with PerlinNoiseShader into a back-buffer-sized
 * render target. The result is kept as BackgroundTexture and copied opaquely to the screen each
 * frame. RandomizeBackground picks a random noise origin and base colour and requests a rebuild.
 * Update turns that request into a per-frame flag and advances the noise time. Draw performs the
 * rebuild, then clears the request, so one request normally yields one re-render. Draw also
 * rebuilds whenever the render target reports lost content.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PlanetLibrary;

namespace Guardian
{
    public class NebulaBackground : DrawableGameComponent
    {
        private SpriteBatch spriteBatch;
        private PerlinNoiseShader perlinShader;
        private RenderTarget2D perlinNoiseTarget;

        // Public properties

        public bool RebuildBackground { get; set; }
        public Texture2D BackgroundTexture { get; private set; }

        private Vector4 baseColor;
        private Vector2 origin;

        private double noiseTime;
        private float updateTime;
        private bool updateBackground;
        private VertexPositionTexture[] fullScreenVertices;
        private VertexDeclaration fullScreenVertexDeclaration;

        public NebulaBackground(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            updateTime = 10;
        }

        /// <summary>
        /// This is a new public method, not an override, so the framework's own LoadContent call
        /// does not reach it. Owning code must call it before the first Draw.
        /// </summary>
        public void LoadContent()
        {
            base.LoadContent();

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Since we're doing multi-pass rendering we have to use a render target
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            perlinNoiseTarget = new RenderTarget2D(
                GraphicsDevice, pp.BackBufferWidth,
                pp.BackBufferHeight, 1, pp.BackBufferFormat,
                pp.MultiSampleType, pp.MultiSampleQuality);

            // Since we're doing shader effects...
            perlinShader = new PerlinNoiseShader(this.Game);
            perlinShader.LoadContent();

            fullScreenVertices = SetUpFullscreenVertices();
            fullScreenVertexDeclaration = new VertexDeclaration(GraphicsDevice,
                VertexPositionTexture.VertexElements);
        }

        /// <summary>
        /// Four clip-space corners drawn as a two-triangle strip that covers the whole target. The
        /// top-left corner (-1, 1) takes texture coordinate (0, 1), and the bottom-left (-1, -1)
        /// takes (0, 0).
        /// </summary>
        private VertexPositionTexture[] SetUpFullscreenVertices()
        {
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];

            vertices[0] = new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 1));
            vertices[1] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 1));
            vertices[2] = new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 0));
            vertices[3] = new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 0));

            return vertices;
        }

        public void RandomizeBackground()
        {
            Random rand = new Random();
            // The origin is chosen from 10 to 99999 on each axis, so each call samples a different
            // region of the noise. The alpha of the base colour is fixed at 1.
            origin = new Vector2(rand.Next(10, 100000), rand.Next(10, 100000));
            baseColor = new Vector4((float)rand.NextDouble(), (float)rand.NextDouble(), (float)rand.NextDouble(), 1.0f);
            RebuildBackground = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The flag is reset every frame, so Draw re-renders only on frames where a rebuild is
            // still pending or content was lost.
            updateBackground = false;
            if (RebuildBackground)
            {
                updateBackground = true;
                updateTime += Globals.ElapsedTime;
                // Noise time advances only while a rebuild is pending, typically by one frame's
                // elapsed time per request.
                noiseTime += Globals.ElapsedTime;
            }

        }

        public override void Draw(GameTime gameTime)
        {
            // Check to see if we need to rebuild the background
            if (perlinNoiseTarget.IsContentLost == true)
            {
                updateBackground = true;
            }
            if (updateBackground == true)
            {
                GraphicsDevice.SetRenderTarget(0, perlinNoiseTarget);

                GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 0, 2);

                perlinShader.StartEffect(this.origin, baseColor, (float)noiseTime);
                foreach (EffectPass pass in perlinShader.PerlinEffect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    GraphicsDevice.VertexDeclaration = this.fullScreenVertexDeclaration;
                    GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullScreenVertices, 0, 2);
                    pass.End();
                }
                perlinShader.PerlinEffect.End();
                // Restores the main render target rather than the back buffer, so the copy below
                // lands in the main scene target.
                GraphicsDevice.SetRenderTarget(0, Globals.MainRenderTarget);

                BackgroundTexture = perlinNoiseTarget.GetTexture();
                // Clearing the request here means the next Update stops scheduling rebuilds until
                // RandomizeBackground is called again.
                RebuildBackground = false;
                
            }

            // Draw it
            if (BackgroundTexture != null)
            {
                // Blending is off, so the background overwrites whatever is in the current target.
                spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                spriteBatch.Draw(BackgroundTexture, new Vector2(0, 0), Color.White);
                spriteBatch.End();
            }

        }

    }
}
