using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Guardian
{
    public class BlurFilter : DrawableGameComponent
    {
        private SpriteBatch Sprites;

        private Effect BlurEffect;
        private Effect CopyEffect;
        private ResolveTexture2D ResolveTarget;
        private RenderTarget2D RenderTarget1;
        private RenderTarget2D RenderTarget2;
        public Texture2D ResultTexture;
        private float fBlurAmount = 4.0f;

        public bool Display = true;


        public BlurFilter(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            Sprites = new SpriteBatch(GraphicsDevice);
            BlurEffect = Game.Content.Load<Effect>(@"Effects\GaussianBlur");
            CopyEffect = Game.Content.Load<Effect>(@"Effects\Copy");

            // Get the back buffer surface format, so we can create a resolve target
            // that matches it.

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;
            ResolveTarget = new ResolveTexture2D(GraphicsDevice,
                width, height, 1, format);

            // The blur passes are half the resolution of the scene:

            width /= 2;
            height /= 2;

            RenderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, 1,
                format, pp.MultiSampleType, pp.MultiSampleQuality);
            RenderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, 1,
                format, pp.MultiSampleType, pp.MultiSampleQuality);

            base.LoadContent();


        }


        protected override void UnloadContent()
        {
            RenderTarget2.Dispose();
            RenderTarget1.Dispose();
            ResolveTarget.Dispose();
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }


        /// <summary>
        /// Applies a post process effect to the given texture
        /// </summary>
        /// <param name="Texture">Texture to apply effect to</param>
        /// <param name="Target">Target texture to where the data will be sent</param>
        /// <param name="PostProcessEffect">PostProcessEffect using the effect to apply</param>
        private void ApplyEffect(Texture2D Texture, RenderTarget2D Target, Effect PostProcessEffect)
        {
            GraphicsDevice.SetRenderTarget(0, Target);
            ApplyEffect(Texture, Target.Width, Target.Height, PostProcessEffect);
            GraphicsDevice.SetRenderTarget(0, null);
        }


        /// <summary>
        /// Applies a post process effect to the given texture and stores it in the current target
        /// </summary>
        /// <param name="Texture">Texture to apply effect to</param>
        /// <param name="PostProcessEffect">PostProcessEffect using the effect to apply</param>
        private void ApplyEffect(Texture2D Texture, int Width, int Height, Effect PostProcessEffect)
        {
            Sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            PostProcessEffect.Begin();
            PostProcessEffect.CurrentTechnique.Passes[0].Begin();
            Sprites.Draw(Texture, new Rectangle(0, 0, Width,
                Height), Color.White);
            PostProcessEffect.CurrentTechnique.Passes[0].End();
            PostProcessEffect.End();
            Sprites.End();
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!this.Display)
                return;

            // Make sure polygons are drawn filled
            GraphicsDevice.RenderState.FillMode = FillMode.Solid;

            // We blur in 2 passes, first horizontally into RenderTarget1,
            // then vertically into RenderTarget2
            SetBlurEffectParameters(1.0f / RenderTarget1.Width, 0);
            ApplyEffect(Globals.MainRenderTarget.GetTexture(), RenderTarget1, BlurEffect);
            SetBlurEffectParameters(0, 1.0f / RenderTarget1.Height);
            ApplyEffect(RenderTarget1.GetTexture(), RenderTarget2, BlurEffect);


            // RenderTarget2 now contains the blurred scene;
            // use Copy.fx to copy it back into the main RenderTarget
            GraphicsDevice.SetRenderTarget(0, null);
            ApplyEffect(RenderTarget2.GetTexture(), Globals.MainRenderTarget, CopyEffect);

        }

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable Gaussian blur filter.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = BlurEffect.Parameters["SampleWeights"];
            offsetsParameter = BlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }
        private float ComputeGaussian(float n)
        {
            float theta = fBlurAmount;
            return (float)(1.0 / Math.Sqrt(2 * Math.PI * theta) *
                            Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
