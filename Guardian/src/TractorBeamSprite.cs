/*
 * Drags one target sprite toward the beam's own position each frame and draws the beam as a
 * 4-pixel-tall strip reaching from the beam to that target. SetTarget starts a pull: it resets the
 * beam and freezes the target's own movement and planet collision. Update frees the beam once the
 * target is freed or dying. A target close enough to the planet is consumed: a powerup is split by
 * PlayerManager, and anything else explodes.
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
    public class TractorBeamSprite : Sprite
    {
        public TractorBeamSprite()
        { }

        public TractorBeamSprite(SpriteSaveData saveData) : base(saveData)
        { }

        public override void Initialize()
        {
            base.Initialize();
            FreeWhenOffScreen = false;
            Reset();
        }

        public void RestoreState()
        { }

        public void Reset()
        {
            Position = Constants.ScreenCenter;
            Target = null;
            HasTarget = false;
        }

        public void SetTarget(Player player, Sprite target)
        {
            if (target != null)
            {
                // Initialize ends in Reset, which clears Target and HasTarget and returns the beam
                // to Constants.ScreenCenter, so it has to run before the new target is stored.
                Initialize();
                OwningPlayer = player;
                Target = target;
                Target.DisableMovement = true;
                Target.CollidablePlanet = false;
                Target.Targeted = true;
                HasTarget = true;
                PointAt(Target.Position, 0f);
            }
            else
            {
                // A null target only drops the link; Free is left unchanged and no flags are
                // restored on any earlier target.
                HasTarget = false;
                Target = null;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Free)
                return;

            if (Target == null)
                return;

            // A target freed elsewhere or already dying (DieTime >= 0) ends the beam; Free and the
            // cleared Target make Update and Draw return early from then on.
            if (Target.Free || Target.DieTime >= 0)
            {
                Free = true;
                Target = null;
                HasTarget = false;
                OwningPlayer = null;
                return;
            }

            if (Target.Free == false && Target.DieTime < 0)
            {
                // diff points from the target to the beam, so the target moves toward the beam at
                // a fixed speed; for example, a target at (100, 0) with the beam at (0, 0) gives
                // (-1, 0) after Normalize and steps TractorBeamPullSpeed × ElapsedTime to the
                // left.
                Vector2 diff = Position - Target.Position;
                diff.Normalize();
                float speed = Constants.TractorBeamPullSpeed;
                Target.Position += diff * speed * Globals.ElapsedTime;
                PointAt(Target.Position, 0f);

                float distanceToPlanet = (Target.Position - Globals.Planet.Position).Length();
                // Powerups are taken at TractorBeamPickupRadius from the planet's centre, while
                // every other target must come within 5 units.
                if ((Target is PowerupSprite && distanceToPlanet <= Constants.TractorBeamPickupRadius) ||
                    (distanceToPlanet <= 5f))
                {
                    // Freeing the target makes the next Update free the beam through the check
                    // above.
                    Target.Free = true;
                    if (Target is PowerupSprite)
                    {
                        Globals.PlayerManager.SplitPowerup(OwningPlayer, (PowerupSprite)Target);
                    }
                    else
                    {
                        Globals.Game.SpawnExplosion(Target.Position, true);
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            if (Free)
                return;

            if (Target == null)
                return;

            int width = texture.Bounds.Width;
            int height = texture.Bounds.Height;

            // The strip is as long as the beam-to-target distance and 4 pixels tall, so a target
            // 120 units away gives a 120 × 4 rectangle.
            width = (int)(Target.Position - Position).Length();
            height = 4;

            Rectangle destination = new Rectangle((int)Position.X,
                                                  (int)Position.Y,
                                                  width,
                                                  height);

            // The origin sits on the left edge of the source, so the strip rotates about the
            // beam's Position and reaches out toward the target.
            Vector2 axis = new Vector2(0f, 0.5f);

            spriteBatch.Draw(Globals.SpriteSheet.Texture,
                             destination,
                             texture.Bounds,
                             Color.White,
                             Rotation,
                             axis,
                             SpriteEffects.None,
                             0f);
        }
    }
}
