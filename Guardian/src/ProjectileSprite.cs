/*
 * Represents a fired projectile. Initialize aims it from a spawn point toward a target point,
 * using a speed from the firing player's inventory, or a fixed laser-cannon speed when there is no
 * player. Draw renders it according to its PowerupType. Rail-gun shots begin dying at once, and
 * the alpha Draw derives from DieTime and DeathTime makes them fade. Save data carries the base
 * sprite state plus the PowerupType.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    public class ProjectileSprite : Sprite
    {
        public PowerupType PowerupType;

        public ProjectileSprite()
            : base()
        {
            
        }

        public ProjectileSprite(ProjectileSaveData saveData)
            : base(saveData.SpriteData)
        {
            this.PowerupType = saveData.PowerupType;
        }

        public ProjectileSaveData GetSaveData()
        {
            ProjectileSaveData psd = new ProjectileSaveData();
            psd.SpriteData = base.GetSaveData();
            psd.PowerupType = this.PowerupType;
            return psd;
        }

        /// <summary>
        /// Uses Constants.SatelliteFireOffset as the distance from position at which the shot
        /// appears.
        /// </summary>
        public void Initialize(Player player, Vector2 position, Vector2 target, float forwardSpeed, PowerupType powerupType)
        {
            Initialize(player, position, target, forwardSpeed, Constants.SatelliteFireOffset, powerupType);
        }

        /// <summary>
        /// The projectile starts offset along the firing direction from position, not at it; with
        /// MaxPlayers of 4 or more the offset is multiplied by 1.9. Example: offset 10 and
        /// direction (1,0) place it 10 units ahead, or 19 units.
        /// </summary>
        public void Initialize(Player player, Vector2 position, Vector2 target, float forwardSpeed, float offset, PowerupType powerupType)
        {
            base.Initialize();

            OwningPlayer = player;
            PowerupType = powerupType;

            // Laser moves towards target
            Vector2 direction = target - position;
            direction.Normalize();

            if (Globals.MaxPlayers < 4)
            {
                Position = position + (direction * offset);
            }
            else
            {
                Position = position + (direction * (offset * 1.9f));
            }

            if (player == null)
            {
                Velocity = direction * Constants.LaserCanonProjectileSpeed;
            }
            else
            {
                Velocity = direction * player.InventoryManager.GetPrimarySpeed(PowerupType);
            }

            // Rotation is set to face the target so the drawn sprite lines up with its travel.
            PointAt(target, 0.0f);

            // Rail-gun shots are dying from the start: DieTime 0 against a 1 s DeathTime, which
            // Draw turns into a fade from opaque to transparent.
            if (powerupType == PowerupType.RailGun)
            {
                DeathTime = 1.0f;
                DieTime = 0.0f;
            }
        }

        public override void Update(GameTime gameTime)
        {
            Age += Globals.ElapsedTime;

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            int width = texture.Bounds.Width;
            int height = texture.Bounds.Height;

            // Origin is the texture centre in source pixels, so laser and plasma shots rotate
            // about their position; integer division rounds odd sizes down.
            Vector2 origin = new Vector2(width / 2, height / 2);
            Rectangle rect;

            Color color;
            if (DieTime >= 0.0f)
            {
                // Alpha falls linearly over DeathTime: DieTime 0.25 of 1.0 gives 0.75, and it
                // stays at 0 once DieTime exceeds DeathTime.
                float alpha = (1.0f - Math.Min(DieTime / DeathTime, 1.0f));
                color = new Color(1.0f, 1.0f, 1.0f, alpha);
            }
            else
            {
                color = Color.White;
            }

            // Only LaserCanon, PlasmaCanon and RailGun have cases, so any other PowerupType draws
            // nothing.
            switch (PowerupType)
            {
                case PowerupType.LaserCanon:
                    rect = new Rectangle((int)Position.X, (int)Position.Y, 8, 4);

                    spriteBatch.Draw(Globals.SpriteSheet.Texture,
                        rect,
                        texture.Bounds,
                        color,
                        Rotation,
                        origin,
                        SpriteEffects.None,
                        0.0f);
                    break;
                case PowerupType.PlasmaCanon:
                    rect = new Rectangle((int)Position.X, (int)Position.Y, 8, 8);

                    spriteBatch.Draw(Globals.SpriteSheet.Texture,
                        rect,
                        texture.Bounds,
                        color,
                        Rotation,
                        origin,
                        SpriteEffects.None,
                        0.0f);
                    break;
                case PowerupType.RailGun:
                    // The rail beam is stretched to 740 by 4 with its origin at the left end, so
                    // it extends from Position along Rotation.
                    width = 740;
                    height = 4;

                    rect = new Rectangle((int)Position.X, (int)Position.Y, width, height);

                    origin = new Vector2(0, 0.5f);

                    spriteBatch.Draw(Globals.SpriteSheet.Texture,
                        rect,
                        texture.Bounds,
                        color,
                        Rotation,
                        origin,
                        SpriteEffects.None,
                        0.0f);
                    break;
            }
        }
    }
}
