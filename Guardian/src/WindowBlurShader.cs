using System;
using System.Linq;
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
    public class WindowBlurShader : DrawableGameComponent
    {
        /// <summary>
        /// Spread of the Gaussian curve used to compute the blur sample weights.
        /// </summary>
        private const float blurAmount = 8;

        // We'll apply custom effects to these textures
        private Effect windowBlurEffect;
        private SpriteBatch Sprites;

        // The window's bounds, used both as the blur source region and as the
        // destination when drawing with the spritebatch on Draw
        public Rectangle Bounds;
        // the pixels to be drawn come from here
        RenderTarget2D RenderTarget1;
        // the finished-blur pixels are saved here

        RenderTarget2D RenderTarget2;

        // address this texture to retrieve a copy of the RenderTarget.
        Texture2D windowTexture;

        // The number of samples, read from the effect
        private int sampleCount;

        // the FX file has two parameters; one for weights, another for offsets.
        // The weights are the strength of the effect. The offsets are the locations
        // of the source pixel for the draw location being processed.
        private float[] sampleWeightsVertical;
        private Vector2[] sampleOffsetsVertical;
        private float[] sampleWeightsHorizontal;
        private Vector2[] sampleOffsetsHorizontal;

        public WindowBlurShader(Game game, Rectangle bounds)
            : base(game)
        {
            Bounds = bounds;
        }

        public override void Initialize()
        {
            base.Initialize();
        }


        protected override void LoadContent()
        {
            Sprites = new SpriteBatch(GraphicsDevice);
            windowBlurEffect = Game.Content.Load<Effect>(@"effects\windowblur");

            // we retrieve the size of the shader's sample parameter so that we can
            // properly set the values for processing.
            EffectParameter weightsParameter = windowBlurEffect.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = windowBlurEffect.Parameters["SampleOffsets"];
            sampleCount = weightsParameter.Elements.Count;
            sampleWeightsVertical = new float[sampleCount];
            sampleOffsetsVertical = new Vector2[sampleCount];
            sampleWeightsHorizontal = new float[sampleCount];
            sampleOffsetsHorizontal = new Vector2[sampleCount];
            //
            // The rendertargets are 1/4 the size of the actual draw surface in each
            // dimension; the blurred result is stretched back to the window using
            // linear interpolation, which preserves the blur effect.
            //

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;
            width /= 4;
            height /= 4;

            RenderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, 1, format, pp.MultiSampleType, pp.MultiSampleQuality);
            RenderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, 1, format, pp.MultiSampleType, pp.MultiSampleQuality);

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            RenderTarget2.Dispose();
            RenderTarget1.Dispose();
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
            Sprites.Draw(Texture, new Rectangle(0, 0, Width, Height), Color.White);
            PostProcessEffect.CurrentTechnique.Passes[0].End();
            PostProcessEffect.End();
            Sprites.End();
        }

        public void SetBounds(Rectangle bounds)
        {
            Bounds = bounds;
            InitializeBlurEffectParameters(1f / Bounds.Width, 0.0f, ref sampleWeightsHorizontal, ref sampleOffsetsHorizontal);
            InitializeBlurEffectParameters(0.0f, 1f / Bounds.Height, ref sampleWeightsVertical, ref sampleOffsetsVertical);
        }

        public void UpdateBlur()
        {
            //
            // Since we know the source rectangles are smaller by 1/4 in 
            // both dimensions, we reduce the Rectangle for the actual texture size
            //
            Rectangle textureRect = new Rectangle(
                0, 0,
                Bounds.Width / 4, Bounds.Height / 4);

            // HORIZONTAL PIXEL BLUR
            SetBlurEffectParameters(ref sampleWeightsHorizontal, ref sampleOffsetsHorizontal);
            GraphicsDevice.SetRenderTarget(0, RenderTarget1);
            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Mirror;
            GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Mirror;
            Sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            windowBlurEffect.Parameters["Border"].SetValue(0);
            windowBlurEffect.Begin();
            windowBlurEffect.CurrentTechnique.Passes[0].Begin();
            Sprites.Draw(Globals.MainRenderTexture, textureRect, Bounds, Color.White);
            windowBlurEffect.CurrentTechnique.Passes[0].End();
            windowBlurEffect.End();
            Sprites.End();

            // VERTICAL PIXEL BLUR
            SetBlurEffectParameters(ref sampleWeightsVertical, ref sampleOffsetsVertical);
            GraphicsDevice.SetRenderTarget(0, RenderTarget2);
            GraphicsDevice.Clear(Color.Black);
            Sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            // since the RenderTargets are actually 1/4 size of source, we need to reduce 
            // the width and height by 4
            windowBlurEffect.Parameters["Border"].SetValue(1);
            windowBlurEffect.Begin();
            windowBlurEffect.CurrentTechnique.Passes[0].Begin();
            Sprites.Draw(RenderTarget1.GetTexture(), textureRect, textureRect, Color.White);
            windowBlurEffect.CurrentTechnique.Passes[0].End();
            windowBlurEffect.End();
            Sprites.End();

            GraphicsDevice.SetRenderTarget(0, null);
            // windowTexture is the final texture after the horizontal and vertical passes
            windowTexture = RenderTarget2.GetTexture();
        }

        public void Draw(float windowAlpha)
        {
            //
            // display the blurred window, and a semi-transparent dark border around it
            //
            Rectangle textureRect = new Rectangle(0, 0,
                Bounds.Width / 4, Bounds.Height / 4);

            Sprites.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            Sprites.Draw(windowTexture, Bounds, textureRect, new Color(1.0f, 1.0f, 1.0f, windowAlpha));
            Color colBorder = new Color(0.02f, 0.02f, 0.02f, windowAlpha);
            Tools.DrawWindowBorder(Sprites, Bounds, colBorder);
            Sprites.End();
        }

        // Compute the parameters.
        void InitializeBlurEffectParameters(float dx, float dy, ref float[] sampleWeights, ref Vector2[] sampleOffsets)
        {
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];

            for (int i = 0; i < sampleCount / 2; i++)
            {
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
        }

        // Sets the sample state in the effect
        void SetBlurEffectParameters(ref float[] sampleWeights, ref Vector2[] sampleOffsets)
        {
            EffectParameter weightsParameter = windowBlurEffect.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = windowBlurEffect.Parameters["SampleOffsets"];

            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }
        // Computes a 1D Gaussian distribution sample, assuming a mean of zero.
        private float ComputeGaussian(float n)
        {
            float theta = blurAmount;
            return (float)(1.0 / Math.Sqrt(2 * Math.PI * theta) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }


}
