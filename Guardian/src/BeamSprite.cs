/*
 * Moves a beam end toward Target and draws it as a stretched strip. Update steps Position 9 units
 * toward Target and turns Rotation to face it. Draw runs only while Visible and fills the
 * remaining distance with a 4-pixel-high strip through ExternalSpriteBatch, which must be set
 * before Draw is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
	public class BeamSprite
	{
		public Vector2 Position;
		public Vector2 Target;
		public float Rotation;
		public bool Free, Visible;
		
		public SpriteBatch ExternalSpriteBatch{get; set;}
		
		public void Initialize(Vector2 position)
		{
			this.Position = position;
			this.Free = false;
			this.Visible = false;
		}

		public void Update(GameTime gameTime)
		{
			Vector2 difference = Target - Position;
			difference.Normalize();
			Position += difference * 9;
			// Atan only covers -90 to 90 degrees, so the half turn below points the beam left
			// whenever Position lies to the right of Target.
			Rotation = (float)Math.Atan(difference.Y / difference.X);
			if (Position.X > Target.X)
				Rotation += MathHelper.ToRadians(180);
		}

		public void Draw(SpriteDefinition projectileTexture)
		{
			if (!Visible)
				return;
				
			int width = projectileTexture.Bounds.Width;
			int height = projectileTexture.Bounds.Height;
			width = (int)(Target - Position).Length();
			height = 4;
			
			Rectangle destRect = new Rectangle((int)Position.X, (int)Position.Y, width, height);
			
			Vector2 center = new Vector2(0, 50);
			
			ExternalSpriteBatch.Draw(Globals.SpriteSheet.Texture, destRect, projectileTexture.Bounds, Color.White, Rotation, center, SpriteEffects.None, 0);
		}
	}
}
