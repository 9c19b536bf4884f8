/*
 * Drives a one-shot full-screen distortion wave that a player triggers by spending a ShockWave
 * item. Start stores the wave origin and sets alphaFrame to 0. Update then moves it toward 1 and
 * sets it back to -1 when the wave ends, so any negative value means idle. While the wave is
 * running, DrawEffects passes alphaFrame into the shader parameters and InsideRadius uses it to
 * test hits. GetSaveData and SetSaveData copy the same two fields, so a saved wave resumes at the
 * same point. LoadContent must run before DrawEffects, because it creates the sprite batch and the
 * effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Guardian
{
    public class BigGunShader : DrawableGameComponent
    {
        Effect effect;

        SpriteBatch Sprites;

        Vector2 center;

        /// <summary>
        /// Wave progress: -1 while idle, otherwise from 0 to 1. Other code can write it directly
        /// because it is public.
        /// </summary>
        public float alphaFrame;
        

        public BigGunShader(Game game)
            : base(game)
        {
            alphaFrame = -1f;
        }

        public BigGunSaveData GetSaveData()
        {
            BigGunSaveData data = new BigGunSaveData();
            data.Center = Vector2SaveData.FromVector2(center);
            data.AlphaFrame = alphaFrame;
            return data;
        }

        public void SetSaveData(BigGunSaveData saveData)
        {
            center = saveData.Center.AsVector2();
            alphaFrame = saveData.AlphaFrame;
        }

        /// <summary>
        /// The running check comes before the inventory call, so pressing again during a wave does
        /// not spend another item. Either refusal plays the denied sound and returns false. The
        /// center is divided by the screen size to get 0..1 texture coordinates. For example, the
        /// middle of the screen becomes (0.5, 0.5).
        /// </summary>
        public bool Start(Player player, Vector2 center)
        {
            if (alphaFrame >= 0f)
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }

            if ( ! player.InventoryManager.UseInventory(PowerupType.ShockWave))
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }

            if (alphaFrame < 0f)
            {
                this.center = center / Constants.ScreenSize;
                alphaFrame = 0f;
            }

            return true;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void LoadContent()
        {
            base.LoadContent();
            Sprites = new SpriteBatch(this.GraphicsDevice);
            effect = Game.Content.Load<Effect>(@"effects\biggun");
        }

        protected override void UnloadContent()
        {

        }

        public void Reset()
        {
            alphaFrame = -1f;
        }

        private void ApplyEffect(Texture2D Texture, RenderTarget2D Target, Effect PostProcessEffect)
        {
            this.GraphicsDevice.SetRenderTarget(0, Target);
            this.ApplyEffect(Texture, Target.Width, Target.Height, PostProcessEffect);
            this.GraphicsDevice.SetRenderTarget(0, null);
        }

        private void ApplyEffect(Texture2D Texture, int Width, int Height, Effect PostProcessEffect)
        {
            this.Sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

            if (PostProcessEffect != null)
            {
                PostProcessEffect.Begin();
                PostProcessEffect.CurrentTechnique.Passes[0].Begin();
            }

            this.Sprites.Draw(Texture, new Rectangle(0, 0, Width, Height), Color.White);

            if (PostProcessEffect != null)
            {
                PostProcessEffect.CurrentTechnique.Passes[0].End();
                PostProcessEffect.End();
            }

            this.Sprites.End();
        }

        public bool InsideRadius(Vector2 position)
        {
            if (alphaFrame < 0f)
            {
                return false;
            }

            // Measures from the planet, not from the stored center. The offset is divided by the
            // screen center, so a point at a screen edge gets about 1 on that axis.
            Vector2 v = (position - Globals.Planet.Position)/Constants.ScreenCenter;
            v.Y *= 0.5265f;
            // The test works out to length < 1.55 × alphaFrame. For example, at alphaFrame 0.5 a
            // point hits when its scaled distance is under 0.775.
            float len = (v.Length() - alphaFrame * 0.55f);
            
            
            return len < alphaFrame;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);


            if (alphaFrame >= 0f)
            {
                // At 0.2 per unit of elapsed time, the wave lasts 5 units before it goes back to
                // idle.
                alphaFrame += 0.2f * Globals.ElapsedTime;
                if (alphaFrame > 1f)
                {
                    alphaFrame = -1f;
                }
            }
        }


        public void DrawEffects()
        {
            int width = Globals.MainRenderTexture.Width;
            int height = Globals.MainRenderTexture.Height;

            if (alphaFrame >= 0f)
            {
                // Clamp addressing stops distorted samples near the border from wrapping around to
                // the opposite edge.
                GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
                GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
                GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
                GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Linear;

                effect.Parameters["center"].SetValue(center);
                // The ring widens as the magnitude fades. For example, alphaFrame 0.4 gives width
                // 0.3 and mag 0.45.
                effect.Parameters["width"].SetValue(alphaFrame * 0.75f);
                effect.Parameters["mag"].SetValue((1f - alphaFrame) * 0.75f);
                ApplyEffect(Globals.MainRenderTexture, width, height, effect);
            }
            else
            {
                // When idle, the main render texture is still copied to the screen without an
                // effect, so the frame is always drawn.
                ApplyEffect(Globals.MainRenderTexture, width, height, null);
            }
        }
    }
}
