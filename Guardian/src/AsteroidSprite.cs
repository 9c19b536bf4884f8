/*
 * Launches an asteroid from a given or random edge position so that it heads toward the screen
 * center. Its speed shrinks for spawns nearer the center. A random spawn may become a bonus
 * asteroid that curves in with gravity, or a larger, tougher asteroid. Only asteroids without
 * gravity are added to the wave's asteroid count.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;
using AlvaVio.Sprites;

namespace Guardian
{
    public class AsteroidSprite : Sprite
    {
        /// <summary>
        /// Chosen from 0 to AsteroidTextureCount - 1 in each constructor and again on every
        /// Initialize call.
        /// </summary>
        public int TextureIndex;

        public AsteroidSprite()
        {
            TextureIndex = Globals.RandomNumber.Next(0, Constants.AsteroidTextureCount);
        }

        public AsteroidSprite(SpriteSaveData saveData) : base(saveData)
        {
            TextureIndex = Globals.RandomNumber.Next(0, Constants.AsteroidTextureCount);
        }

        /// <summary>
        /// A zero position stands for "pick a random start", and it also enables the random speed
        /// modifier, the bonus chance and the large chance, which fixed positions never get.
        /// </summary>
        public void Initialize(Vector2 position)
        {
            base.Initialize();

            if (position == Vector2.Zero)
            {
                Position = Tools.GetRandomStartingPosition();
            }
            else
            {
                Position = position;
            }

            Velocity = Constants.ScreenCenter - Position;
            // Taken before normalizing, so it measures the distance from the spawn point to the
            // center.
            float distance = Velocity.Length();

            Velocity.Normalize();

            if (Globals.State.GameOver)
            {
                Velocity *= Constants.GameOverAsteroidSpeed;
            }
            else
            {
                float modifier = 1f;

                if (position == Vector2.Zero)
                {
                    // Next(0, 30) yields 0 to 29, so the modifier ranges from 0.90 to 1.19.
                    modifier = (90 + Globals.RandomNumber.Next(0, 30)) * 0.01f;
                }

                Velocity *= Globals.State.AsteroidSpeed * modifier;

            }

            float maxDistance = Constants.ScreenCenter.Length();
            // Simplifies to distance / maxDistance, so a spawn halfway to the corner-distance
            // moves at half speed.
            float speedRate = 1 - ((maxDistance - distance) / maxDistance);
            Velocity *= speedRate;

            // With Next(0, 100), a BonusAsteroidChance of 5 passes only for rolls 95 to 99, five
            // in a hundred.
            if (position == Vector2.Zero &&
                Globals.RandomNumber.Next(0, 100) >= 100f - Constants.BonusAsteroidChance &&
                Globals.State.TotalGameTime >= Constants.AsteroidEarliestBonusTime)
            {
                Velocity = Constants.ScreenCenter - Position;
                // Atan only covers -90 to 90 degrees, so the X < 0 case adds 180 to point into the
                // left half before the 45-degree offset turns the path off the direct line to the
                // center.
                float slope = Velocity.Y / Velocity.X;

                float angle = MathHelper.ToDegrees((float)Math.Atan(slope));
                if (Velocity.X < 0)
                {
                    angle += 180;
                }

                angle += 45;

                angle = MathHelper.ToRadians(angle);

                Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                Velocity.Normalize();
                Velocity *= Constants.BonusAsteroidSpeed;

                Gravity = true;
            }

            Rotation = MathHelper.ToRadians(Globals.RandomNumber.Next(0, 360));
            RotationRate = MathHelper.ToRadians(Globals.RandomNumber.Next(-30, 30));
            TextureIndex = Globals.RandomNumber.Next(0, Constants.AsteroidTextureCount);

            // A bonus asteroid can also pass this roll, and then its bonus velocity is multiplied
            // by 1.25 as well.
            if (position == Vector2.Zero &&
                Globals.RandomNumber.Next(0, 100) >= 100f - Constants.LargeAsteroidChance)
            {
                Life = 3;
                Scale = Constants.AsteroidLargeScale;
                Velocity *= 1.25f;
            }
            else
            {
                Life = Constants.AsteroidLife;
                Scale = Constants.AsteroidSmallScale;
            }

            DeathTime = Constants.AsteroidDeathTime;

            // Gravity asteroids are left out of the wave count.
            if (Gravity == false)
            {
                Globals.State.WaveAsteroids++;
            }
        }

        public override void Initialize()
        {
            Initialize(Vector2.Zero);
        }

        public override void Update(GameTime gameTime)
        {            
            base.Update(gameTime);
        }
       
        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            base.Draw(spriteBatch, texture);
        }
    }
}
