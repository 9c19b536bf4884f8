/*
 * Keeps the planet surface as a texture plus a CPU copy of its pixels, so impacts can punch
 * craters and collisions can be tested per pixel. AddCrater queues craters in planet texture
 * coordinates. UpdateCraters bakes them into the texture by rendering into a render target, then
 * refreshes the pixel array either at once or 0.2 seconds later through Update. PointCollision and
 * PointEmpty read that array and treat any pixel with non-zero alpha as ground. Update also
 * advances the death timer, shield charge, hit flash and base animation that DrawShield, DrawBase
 * and Draw use, and LoadContent must run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AlvaVio.Sprites;

namespace Guardian
{
    /// <summary>
    /// Sprite subclass representing the planet
    /// </summary>
    public class PlanetSprite : Sprite
    {
        /// <summary>
        /// When set, the next UpdateCraters call redraws even with no aged craters, and PointEmpty
        /// reports false until that redraw clears the flag.
        /// </summary>
        public bool ResetCraters;
        /// <summary>
        /// Read and cleared by Reset: when true, the shield and base start fully powered instead of
        /// switched off.
        /// </summary>
        public bool PowerupOnReset = false;
        public Texture2D PlanetTexture;
        public Texture2D TutorialPlanetTexture;
        private SpriteDefinition craterTexture1;
        private SpriteDefinition craterTexture2;
        private SpriteDefinition shieldTexture;
        private SpriteDefinition baseTexture1;
        private SpriteDefinition baseTexture2;
        /// <summary>
        /// Current planet surface including baked-in craters; it is replaced by a fresh copy on
        /// reset and by the render target's texture after each crater redraw.
        /// </summary>
        public Texture2D crateredPlanetTexture;
        private RenderTarget2D planetRenderTarget;
        private List<PlanetCrater> craters;
        /// <summary>
        /// CPU copy of the surface pixels in rows, PlanetDataSize.X by PlanetDataSize.Y, which the
        /// collision tests read.
        /// </summary>
        private Color[] planetTextureData;
        /// <summary>
        /// Hits in the current flash, capped at 3; each one adds three additive shield draws.
        /// </summary>
        private int shieldHitCount;
        private int baseFrame;
        /// <summary>
        /// Seconds since the last shield hit, or -1 when no flash is running.
        /// </summary>
        private float shieldHitTime;
        private float shieldHitTimeMax;
        /// <summary>
        /// Fade-in level from 0 to 1 that scales the shield's alpha; -1 means the shield is not
        /// powered up.
        /// </summary>
        private float shieldPowerupLevel;
        private float basePowerupLevel;
        private float baseFrameTime;
        private float planetAlpha;
        /// <summary>
        /// Seconds since a non-forced crater redraw, or -1 when no pixel readback is pending; while
        /// a readback is pending, UpdateCraters does not redraw.
        /// </summary>
        private float getTextureDataTime;

        public float ShieldPowerupLevel { get { return shieldPowerupLevel; } set { shieldPowerupLevel = value; } }
        public float BasePowerupLevel { get { return basePowerupLevel; } set { basePowerupLevel = value; } }
        public float PlanetAlpha { get { return planetAlpha; } set { planetAlpha = value; } }

        /// <summary>
        /// Loads raw pixel bytes into the surface texture and refreshes the collision array from
        /// it, so the bytes must match the texture's size and format.
        /// </summary>
        public void SetPlanetTexture(byte[] data)
        {
            crateredPlanetTexture.SetData(data);
            crateredPlanetTexture.GetData<Color>(planetTextureData);
        }

        /// <summary>
        /// Construct a new instance
        /// </summary>
        public PlanetSprite()
            : base()
        {
            this.craters = new List<PlanetCrater>();
            // Allocated once here; every readback fills this same array rather than replacing it.
            this.planetTextureData = new Color[Constants.PlanetDataSize.X * Constants.PlanetDataSize.Y];
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void LoadContent()
        {
            this.craterTexture1 = Globals.SpriteSheet["Crater2"];
            this.craterTexture2 = Globals.SpriteSheet["Crater3"];
            this.shieldTexture = Globals.SpriteSheet["Shield1"];
            this.baseTexture1 = Globals.SpriteSheet["Base1a"];
            this.baseTexture2 = Globals.SpriteSheet["Base1b"];
            // The render target has the planet data size but takes its format and multisampling
            // from the back buffer.
            var pp = Globals.Game.GraphicsDevice.PresentationParameters;
            this.planetRenderTarget = new RenderTarget2D(Globals.Game.GraphicsDevice, Constants.PlanetDataSize.X,
                Constants.PlanetDataSize.Y, 1, pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality);
            // Reset also builds the first surface texture, so the sprite definitions and the
            // render target must already exist.
            Reset();
        }

        public void Reset()
        {
            Position = Constants.PlanetPosition;
            DieTime = -1.0f;
            shieldHitCount = 0;
            shieldHitTime = -1.0f;
            // A shield hit flash fades out over 2.5 seconds.
            shieldHitTimeMax = 2.5f;
            planetAlpha = 1.0f;
            getTextureDataTime = -1.0f;
            baseFrameTime = 0.0f;
            baseFrame = 0;

            // A level of 1 shows the shield and base at full strength at once; -1 hides them until
            // ShieldsPowerUp or BasePowerup starts their fade-in.
            if (PowerupOnReset)
            {
                shieldPowerupLevel = 1.0f;
                basePowerupLevel = 1.0f;
            }
            else
            {
                shieldPowerupLevel = -1.0f;
                basePowerupLevel = -1.0f;
            }

            craters.Clear();
            // The flag applies to one reset only.
            PowerupOnReset = false;
            ResetTexture();
        }

        /// <summary>
        /// Same as ResetTexture, but the surface is copied from the tutorial texture.
        /// </summary>
        public void ResetTutorialTexture()
        {
            if (TutorialPlanetTexture != null)
            {
                crateredPlanetTexture = new Texture2D(Globals.Game.GraphicsDevice, Constants.PlanetDataSize.X, 
                    Constants.PlanetDataSize.Y, 1, TextureUsage.None, SurfaceFormat.Color);
                var temp = new Color[Constants.PlanetDataSize.X * Constants.PlanetDataSize.Y];
                TutorialPlanetTexture.GetData<Color>(temp);
                crateredPlanetTexture.SetData(temp);
                crateredPlanetTexture.GetData<Color>(planetTextureData);
                temp = null;
            }
            ResetCraters = true;
        }

        public void ResetTexture()
        {
            // Copies the source texture into a new writable texture so craters never change the
            // source, then mirrors it into the collision array. Without a source texture the
            // surface stays as it was, but a forced crater redraw is still requested.
            if (PlanetTexture != null)
            {
                crateredPlanetTexture = new Texture2D(Globals.Game.GraphicsDevice, Constants.PlanetDataSize.X, 
                    Constants.PlanetDataSize.Y, 1, TextureUsage.None, SurfaceFormat.Color);
                var temp = new Color[Constants.PlanetDataSize.X * Constants.PlanetDataSize.Y];
                PlanetTexture.GetData<Color>(temp);
                crateredPlanetTexture.SetData(temp);
                crateredPlanetTexture.GetData<Color>(planetTextureData);
                temp = null;
            }
            ResetCraters = true;
        }

        public void ShieldHit()
        {
            shieldHitTime = 0.0f;
            // Adds one hit and keeps the count at most 3; each hit also restarts the flash timer,
            // so rapid hits extend a single flash.
            shieldHitCount = Math.Min(shieldHitCount += 1, 3);
        }

        public void ShieldsPowerUp()
        {
            // Starts the fade-in at 0 only when the shield is off; calling it again while it fades
            // or is full changes nothing.
            if (shieldPowerupLevel < 0.0f)
                shieldPowerupLevel = 0.0f;
        }

        public void BasePowerup()
        {
            // Same scheme as the shield: only an off base (-1) starts fading in.
            if (basePowerupLevel < 0.0f)
                basePowerupLevel = 0.0f;
        }

        /// <summary>
        /// Update the sprite state
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Handle death
            if (Globals.State.PlanetDieTime >= 0.0f)
            {
                // Once the death timer runs, it climbs to 2 seconds and stops there, and the rest
                // of the update (shield, base, readback) is skipped.
                if (Globals.State.PlanetDieTime >= Constants.PlanetDeathTime)
                {
                    Globals.State.PlanetDieTime = Constants.PlanetDeathTime;
                    return;
                }
                else
                    Globals.State.PlanetDieTime += Globals.ElapsedTime;
                return;
            }

            // Shield recharge
            if (Globals.State.GameOver)
                Globals.State.ShieldCharge = 0.0f;
            else
            {
                // Charge grows linearly with frame time and is clamped to the maximum; during game
                // over it is held at zero.
                Globals.State.ShieldCharge += Globals.State.ShieldChargeRate * Globals.ElapsedTime;
                if (Globals.State.ShieldCharge > Globals.State.ShieldChargeMax)
                    Globals.State.ShieldCharge = Globals.State.ShieldChargeMax;
            }

            // Shield hit
            if (shieldHitTime >= 0.0f)
            {
                shieldHitTime += Globals.ElapsedTime;
                {
                    // Once 2.5 seconds have passed, the flash ends and the hit count returns to
                    // zero.
                    if (shieldHitTime >= shieldHitTimeMax)
                    {
                        shieldHitTime = -1.0f;
                        shieldHitCount = 0;
                    }
                }
            }

            // Base
            baseFrameTime += Globals.ElapsedTime;
            if (baseFrameTime >= 1.0f)
            {
                // Alternates between the two base frames once per second.
                baseFrame = (baseFrame + 1) % 2;
                baseFrameTime = 0.0f;
            }

            // Texture data
            if (getTextureDataTime >= 0.0f)
            {
                getTextureDataTime += Globals.ElapsedTime;
                // The pixel readback waits 0.2 seconds after a crater redraw. During game over the
                // readback is skipped, but the timer still clears.
                if (getTextureDataTime >= 0.2f)
                {
                    if (!Globals.State.GameOver)
                        crateredPlanetTexture.GetData<Color>(planetTextureData);
                    getTextureDataTime = -1.0f;
                }
            }
        }

        /// <summary>
        /// Convert a point from screen space to a coordinate relative to the planet render target.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private Vector2 PointToTexture(Vector2 point)
        {
            // Moves the origin to the top-left of the 200-pixel square around Position, then
            // scales 200 screen pixels to the texture size. For example, a point 50 pixels right
            // of Position on its row gives X = 150, which becomes 0.75 × PlanetDataSize.X.
            var position = point - (this.Position - new Vector2(100));

            position.X = position.X / Constants.PlanetSize;
            position.Y = position.Y / Constants.PlanetSize;

            position.X *= Constants.PlanetDataSize.X;
            position.Y *= Constants.PlanetDataSize.Y;

            return position;
        }

        public void AddCrater(Vector2 craterPosition, CraterSize craterSize)
        {
            // Craters are queued only when Tools.ShouldUpdateCraters() allows it.
            if (Tools.ShouldUpdateCraters())
                this.craters.Add(new PlanetCrater(PointToTexture(craterPosition), craterSize));
        }

        public void UpdateCraters(SpriteBatch spriteBatch, bool force)
        {
            if (crateredPlanetTexture == null)
                return;

            // A pending reset forces a redraw, so the fresh surface passes through the render
            // target and is read back.
            if (this.ResetCraters)
            {
                force = true;
                this.ResetCraters = false;
            }

            if ((craters.Count == 0) && !force)
                return;

            // Each call ages every queued crater by the frame time. Nothing is drawn until at
            // least one crater is a second old or a redraw is forced.
            var agedCraters = 0;
            foreach (var crater in craters)
            {
                crater.Age += Globals.ElapsedTime;
                if (crater.Age >= 1.0f)
                    agedCraters++;
            }

            if ((agedCraters == 0) && !force)
                return;

            // While a readback is pending, no redraw happens; queued craters keep aging and are
            // baked in by a later call.
            if (this.getTextureDataTime < 0.0f)
            {
                var textureRect = new Rectangle(0, 0, Constants.PlanetDataSize.X, Constants.PlanetDataSize.Y);

                // Rebuilds the whole surface in the render target: the current surface goes down
                // first, then the craters on top.
                Globals.Game.GraphicsDevice.SetRenderTarget(0, planetRenderTarget);

                Globals.Game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                // Blending is off, so the surface's alpha is copied unchanged, including holes
                // left by earlier craters.
                spriteBatch.Begin(SpriteBlendMode.None);
                spriteBatch.Draw(crateredPlanetTexture, textureRect, Color.White);
                spriteBatch.End();

                spriteBatch.Begin(SpriteBlendMode.None);
                // With blending off and alpha testing on, crater pixels that pass the test replace
                // the planet's pixels outright, alpha included, instead of mixing with them.
                Globals.Game.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.LessEqual;
                Globals.Game.GraphicsDevice.RenderState.AlphaTestEnable = true;
                foreach (var crater in craters)
                {
                    // Every crater at least half a second old is baked in and marked for removal;
                    // younger ones stay queued for a later pass.
                    if (crater.Age >= 0.5f)
                    {
                        crater.Free = true;

                        int craterSize;

                        switch (crater.CraterSize)
                        {
                            case CraterSize.Small:
                                craterSize = 50;
                                break;

                            case CraterSize.Normal:
                                craterSize = 80;
                                break;

                            case CraterSize.Large:
                                craterSize = 110;
                                break;

                            case CraterSize.Nuclear:
                                craterSize = 200;
                                break;

                            default:
                                craterSize = 80;
                                break;
                        }
                        // Sizes grow by 20 percent, truncated: Normal goes from 80 to 80 + 16 = 96
                        // texture pixels, and Large from 110 to 132.
                        craterSize += (int)(craterSize * 0.2f);

                        SpriteDefinition craterTexture = craterTexture2;
                        // Next(1, 3) yields 1 or 2, so one of the two crater images is chosen at
                        // random; it also gets a random rotation.
                        switch (Globals.RandomNumber.Next(1, 3))
                        {
                            case 1:
                                craterTexture = craterTexture1;
                                break;

                            case 2:
                                craterTexture = craterTexture2;
                                break;
                        }

                        // With the origin at the image centre and the rectangle placed at the
                        // crater position, the crater is centred on the impact point.
                        Vector2 origin = new Vector2(craterTexture.Bounds.Width / 2, craterTexture.Bounds.Height / 2);
                        float rotation = (float)(Globals.RandomNumber.NextDouble() * (Math.PI * 2.0));
                        var rectangle = new Rectangle((int)crater.Position.X, (int)crater.Position.Y, craterSize, craterSize);
                        spriteBatch.Draw(Globals.SpriteSheet.Texture, rectangle, craterTexture.Bounds, Color.White, rotation, origin, SpriteEffects.None, 1.0f);
                    }
                }
                spriteBatch.End();

                Globals.Game.GraphicsDevice.SetRenderTarget(0, null);
                // From here on, the surface is the render target's output.
                this.crateredPlanetTexture = this.planetRenderTarget.GetTexture();

                // The alpha test state is restored after the batch so that later drawing is
                // unaffected.
                Globals.Game.GraphicsDevice.RenderState.AlphaTestEnable = false;
                Globals.Game.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Always;

                // Walks backwards so that removing an entry leaves the indices of entries not yet
                // visited unchanged.
                for (int craterIndex = craters.Count - 1; craterIndex >= 0; craterIndex--)
                {
                    if (craters[craterIndex].Free)
                        craters.RemoveAt(craterIndex);
                }

                // If force = true, we're calling this within the create planet method when the 
                // id planet sprite doesn't exist.  If we don't get the data within the constraints
                // of this method, the data won't be available properly.
                if (force)
                {
                    // Forced redraws read back at once and leave no readback pending; other
                    // redraws start the 0.2-second delay that Update completes.
                    this.crateredPlanetTexture.GetData<Color>(planetTextureData);
                    this.getTextureDataTime = -1.0f;
                }
                else
                    this.getTextureDataTime = 0.0f;
            }
        }

        public void KillPlanet()
        {
            // Makes one pixel of the collision array fully transparent at the texture position of
            // Constants.PlanetPosition; the texture itself is untouched.
            var position = this.PointToTexture(Constants.PlanetPosition);

            planetTextureData[((int)position.Y * Constants.PlanetDataSize.Y) + (int)position.X] = new Color(0, 0, 0, 0);
        }

        public bool PointEmpty(Vector2 point)
        {
            // Without a surface, or while a reset redraw is pending, every point is reported as
            // not empty.
            if ((crateredPlanetTexture == null) || this.ResetCraters)
                return false;

            point = PointToTexture(point);

            // Points outside the texture hold no ground, as PointCollision finds.
            if ((point.X < 0) || (point.X >= Constants.PlanetDataSize.X) || (point.Y < 0) || (point.Y >= Constants.PlanetDataSize.Y))
                return true;

            var color = planetTextureData[((int)point.Y * Constants.PlanetDataSize.Y) + (int)point.X];

            return (color.A == 0);
        }

        public bool PointCollision(Vector2 point)
        {
            point = PointToTexture(point);

            // Points outside the texture never collide; inside it, any pixel with non-zero alpha
            // counts as ground.
            if ((point.X < 0) || (point.X >= Constants.PlanetDataSize.X) || (point.Y < 0) || (point.Y >= Constants.PlanetDataSize.Y))
                return false;

            var color = planetTextureData[((int)point.Y * Constants.PlanetDataSize.Y) + (int)point.X];

            return (color.A > 0);
        }

        private Color GetShieldColor(float power)
        {
            // Scales the input by 0.4 and passes it as the first HSV component, with saturation
            // and value fixed at 0.9. The dim pass sends alpha × 0.9 × 360, so full alpha gives
            // 324 × 0.4 = 129.6.
            var value = power * 0.4f;
            var saturation = 0.9f;
            var luminance = 0.9f;
            return Tools.HSVtoRGB(value, saturation, luminance);
        }

        public void DrawShield(SpriteBatch spriteBatch)
        {
            int shieldSize = 220;
            var shieldRect = new Rectangle((int)(Constants.ScreenCenter.X) - (shieldSize / 2), (int)(Constants.ScreenCenter.Y) - (shieldSize / 2), shieldSize, shieldSize);
            var shieldOrigin = new Vector2(shieldTexture.Bounds.Width / 2, shieldTexture.Bounds.Height / 2);

            if (shieldPowerupLevel >= 0.0f)
            {
                // The fade-in advances here at 0.5 per second of frame time, so it reaches full
                // strength two seconds after ShieldsPowerUp.
                shieldPowerupLevel += 0.5f * Globals.ElapsedTime;
                if (shieldPowerupLevel > 1.0f)
                    shieldPowerupLevel = 1.0f;
            }

            // Opacity follows the charge fraction times the planet alpha; half charge at full
            // planet alpha and full powerup gives 0.5. A powerup level of 0 or -1 hides the
            // shield.
            var shieldAlpha = (Globals.State.ShieldCharge / Globals.State.ShieldChargeMax) * planetAlpha;

            if (shieldPowerupLevel > 0.0f)
            {
                shieldAlpha *= shieldPowerupLevel;
            }
            else
            {
                shieldAlpha = 0.0f;
            }
            // Nice, dim shield
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            spriteBatch.Draw(Globals.SpriteSheet.Texture, shieldRect, shieldTexture.Bounds,
                new Color(GetShieldColor(shieldAlpha * 0.9f * 360.0f), shieldAlpha * 50.0f));
            spriteBatch.End();

            if (shieldHitTime >= 0.0f)
            {
                // Get the full shield color
                Color shieldColor = GetShieldColor(shieldAlpha * 360.0f);

                // Fade out impact flash
                shieldAlpha = shieldAlpha * (1.0f - (shieldHitTime / shieldHitTimeMax));

                // The flash is drawn additively shieldHitCount × 3 times, up to nine stacked
                // layers. Its alpha falls linearly, to half at 1.25 seconds into a 2.5-second
                // flash.
                spriteBatch.Begin(SpriteBlendMode.Additive);
                for (int i = 0; i < (shieldHitCount * 3); i++)
                    spriteBatch.Draw(Globals.SpriteSheet.Texture, shieldRect, shieldTexture.Bounds,
                        new Color(shieldColor, shieldAlpha));
                spriteBatch.End();
            }
        }

        public void DrawBase(SpriteBatch spriteBatch)
        {
            float baseAlpha = planetAlpha;

            // Same fade-in scheme as the shield: -1 hides the base; otherwise the level climbs at
            // 0.5 per second up to 1 while the base is being drawn.
            if (basePowerupLevel >= 0.0f)
            {
                basePowerupLevel += 0.5f * Globals.ElapsedTime;
                if (basePowerupLevel > 1.0f)
                    basePowerupLevel = 1.0f;
                baseAlpha *= basePowerupLevel;
            }
            else
            {
                baseAlpha = 0.0f;
            }

            var baseSize = 32;
            // A 32-pixel square centred on Position, showing whichever of the two frames Update
            // last selected; the caller must already have begun the sprite batch.
            var baseRect = new Rectangle((int)(this.Position.X) - (baseSize / 2), (int)(this.Position.Y) - (baseSize / 2), baseSize, baseSize);

            if (baseFrame == 0)
                spriteBatch.Draw(Globals.SpriteSheet.Texture, baseRect, baseTexture1.Bounds, new Color(1.0f, 1.0f, 1.0f, baseAlpha));
            else
                spriteBatch.Draw(Globals.SpriteSheet.Texture, baseRect, baseTexture2.Bounds, new Color(1.0f, 1.0f, 1.0f, baseAlpha));
        }

        /// <summary>
        /// Draw the sprite
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="texture"></param>
        public void Draw(SpriteBatch spriteBatch, Texture2D texture)
        {
            // Nothing is drawn until a surface texture exists.
            if (crateredPlanetTexture == null)
                return;

            // The planet is a 200-pixel square at screen centre, the same span PointToTexture
            // scales from.
            int size = 200;
            var planetRect = new Rectangle((int)(Constants.ScreenCenter.X) - (size / 2), (int)(Constants.ScreenCenter.Y) - (size / 2), size, size);
            var planetOrigin = new Vector2(crateredPlanetTexture.Width / 2, crateredPlanetTexture.Height / 2);

            if (Globals.State.DeathSequenceOver)
            {
                // After the death sequence, the planet fades with the death timer: alpha is 1 at 0
                // seconds, 0.5 at 1 second and 0 at 2 seconds, clamped to the range 0 to 1.
                var alpha = 1f - (Globals.State.PlanetDieTime / Constants.PlanetDeathTime);
                alpha = Math.Max(Math.Min(alpha, 1.0f), 0.0f);
                var color = new Color(1, 1, 1, alpha);
                spriteBatch.Draw(crateredPlanetTexture, planetRect, null, color, 0, Vector2.Zero, SpriteEffects.None, 0);
            }
            else
                spriteBatch.Draw(crateredPlanetTexture, planetRect, Color.White);
        }
    }
}
