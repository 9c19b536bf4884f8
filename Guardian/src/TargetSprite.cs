/*
 * Moves an on-screen target marker. Up, Down, Left and Right each set one axis of acceleration,
 * and Stop zeroes motion. Update integrates the motion with friction, a speed cap and a clamp to
 * the action-safe area. Initialize turns off freeing when off screen and recentres the marker.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    public class TargetSprite : Sprite
    {
        public TargetSprite()
            : base()
        {

        }

        public override void Initialize()
        {
            base.Initialize();
            
            FreeWhenOffScreen = false;

            Reset();
        }

        public void Reset()
        {
            Position = Constants.ScreenCenter;
            Velocity = Vector2.Zero;
            Acceleration = Vector2.Zero;
        }

        public void Stop()
        {
            Velocity = Vector2.Zero;
            Acceleration = Vector2.Zero;
        }

        /// <summary>
        /// Each direction sets only its own axis, so a vertical and a horizontal call combine into
        /// diagonal acceleration; the value persists until Stop or the opposite call.
        /// </summary>
        public void Up()
        {
            Acceleration.Y = -Constants.TargetAcceleration;
        }

        public void Down()
        {
            Acceleration.Y = Constants.TargetAcceleration;
        }

        public void Left()
        {
            Acceleration.X = -Constants.TargetAcceleration;
        }

        public void Right()
        {
            Acceleration.X = Constants.TargetAcceleration;
        }

        public override void Update(GameTime gameTime)
        {
            Velocity += (Acceleration * Globals.ElapsedTime);
            // Friction removes 12 times the velocity per second; at 1/60 s a speed of 100 loses
            // 20. If that would overshoot zero, as on a frame longer than 1/12 s, velocity is set
            // to zero instead of reversing.
            Vector2 slip = (Velocity * 12.0f) * Globals.ElapsedTime;
            if (Velocity.LengthSquared() > slip.LengthSquared())
            {
                Velocity -= slip;
            }
            else
            {
                Velocity = Vector2.Zero;
            }

            if (Velocity.Length() > Constants.TargetSpeed)
            {
                Velocity.Normalize();
                Velocity *= Constants.TargetSpeed;
            }

            Position += Velocity * Globals.ElapsedTime;

            // Keeps the position at least 16 pixels inside each edge of the action-safe area.
            int playAreaOffCenter = 16;

            Position.X = MathHelper.Clamp(Position.X, Globals.ActionSafeArea.Left + playAreaOffCenter, Globals.ActionSafeArea.Right - playAreaOffCenter);
            Position.Y = MathHelper.Clamp(Position.Y, Globals.ActionSafeArea.Top + playAreaOffCenter, Globals.ActionSafeArea.Bottom - playAreaOffCenter);
        }

        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            base.Draw(spriteBatch, texture);
        }
    }
}
