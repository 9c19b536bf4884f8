/*
 * A comet that starts on a random screen edge and flies at CometSpeed on a heading 45 degrees off
 * the line to the screen center, leaving a trail of fading particles. The particles come from a
 * fixed pool of 200 entries that is reused in ring order, and each entry is read, changed and
 * written back to the list. Update adds a particle every 0.01 ElapsedTime units while the comet is
 * not dying, then ages the pool and sets Free once the last live particle expires. Draw renders
 * only the particles, not a comet body.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
	// fake comet
	public class CometSprite : Sprite
	{
		private const int MaxParticles = 200;
		
		private List<ParticleData> particleList;
		private float lastParticleSpawn;
		/// <summary>
		/// Ring cursor into particleList; Initialize sets it to -1 so the first spawn lands in slot
		/// 0.
		/// </summary>
		private int nextParticleIndex;
		
		public CometSprite()
		{
			particleList = new List<ParticleData>();
			
			InitializeData();
		}
		
		public CometSprite(SpriteSaveData saveData) : base(saveData)
		{
			particleList = new List<ParticleData>();
			
			InitializeData();
		}
		
		/// <summary>
		/// Both constructors fill the pool here because Reset and AddCometParticle index slots 0 to
		/// 199 directly.
		/// </summary>
		private void InitializeData()
		{
			ParticleData p;
			for (int i = 0; i < MaxParticles; i++)
			{
				p = new ParticleData();
				p.Free = true;
				particleList.Add(p);
			}
		}
		
		/// <summary>
		/// Marks every slot free without reallocating, so a reused comet starts with no trail.
		/// </summary>
		private void Reset()
		{
			ParticleData p;
			for (int i = 0; i < CometSprite.MaxParticles; i++)
			{
				p = particleList[i];
				p.Free = true;
				particleList[i] = p;
			}
		}
		
		public override void Initialize()
		{
			base.Initialize();
			
			this.lastParticleSpawn = 0;
			nextParticleIndex = -1;
			
			// Next(0, 4) returns 0 to 3, and the switch handles Top, Bottom, Left and Right.
			ScreenSide side = (ScreenSide)Globals.RandomNumber.Next(0, 4);
			
			switch (side)
			{
				case ScreenSide.Top:
					this.Position = new Vector2((float)Globals.RandomNumber.Next(0, (int)Constants.ScreenSize.X), 0);
					break;
				case ScreenSide.Bottom:
					this.Position = new Vector2((float)Globals.RandomNumber.Next(0, (int)Constants.ScreenSize.X), (int)Constants.ScreenSize.Y);
					break;
				case ScreenSide.Left:
					this.Position = new Vector2(0, (float)Globals.RandomNumber.Next(0, (int)Constants.ScreenSize.Y));
					break;
				case ScreenSide.Right:
					this.Position = new Vector2((int)Constants.ScreenSize.X, (float)Globals.RandomNumber.Next(0, (int)Constants.ScreenSize.Y));
					break;
			}
			
			this.Velocity = Constants.ScreenCenter - this.Position;
			// Example: from the middle of the left edge, the vector to the center is (cx, 0), so
			// slope 0 gives 0 degrees, plus 45 gives 45 degrees, and the comet moves right and
			// down. Atan only spans -90 to 90 degrees, so the 180 below is added when the comet
			// must head left.
			float slope = this.Velocity.Y / this.Velocity.X;
			double radians = Math.Atan(slope);
			float degrees = MathHelper.ToDegrees((float)radians);
			if (this.Velocity.X < 0)
			{
				degrees += 180;
			}
			degrees += 45;
			radians = MathHelper.ToRadians(degrees);
			this.Velocity = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
			this.Velocity.Normalize();
			this.Velocity *= Constants.CometSpeed;
			this.DeathTime = Constants.CometDeathTime;
			this.Life = Constants.CometLife;
			this.Gravity = true;
			
			Reset();
		}
		
		private void AddCometParticle(Vector2 explosionPos, float explosionSize, float maxAge)
		{
			// Wraps from 199 back to 0 and overwrites that slot even when its particle is still
			// live.
			nextParticleIndex = (nextParticleIndex + 1) % MaxParticles;
			ParticleData p = particleList[nextParticleIndex];
			
			p.Free = false;
			
			p.Position = Vector2.Zero;
			p.Age = 0f;
			p.MaxAge = maxAge;
			p.Scaling = 0.25f;
			p.ModColor = Color.White;
			
			// The offset has a random length up to explosionSize and is turned by Next(20) - 45,
			// that is -45 to -26 degrees, a direction fixed on screen and not tied to the comet's
			// heading.
			float distanceScaler = (float)Globals.RandomNumber.NextDouble() * explosionSize;
			Vector2 direction = new Vector2(distanceScaler, 0f);
			float offsetAngle = MathHelper.ToRadians(Globals.RandomNumber.Next(20) - 45);
			direction = Vector2.Transform(direction, Matrix.CreateRotationZ(offsetAngle));
			p.Direction = direction * 1f;
			
			p.Velocity = p.Direction * 1f;
			
			p.Rotation = (float)Globals.RandomNumber.NextDouble() * 360f;
			
			particleList[nextParticleIndex] = p;
		}
		
		private void UpdateParticles(GameTime gameTime)
		{
			bool particleDied = false;
			int activeCount = 0;
			
			for (int currentIndex = 0; currentIndex < CometSprite.MaxParticles; currentIndex++)
			{
				ParticleData p = particleList[currentIndex];
				
				if (!p.Free)
				{
					// Age grows by 1000 per ElapsedTime unit, so the 3000 passed from Update lasts
					// three units.
					p.Age += (Globals.ElapsedTime * 1000f);
					if (p.Age >= p.MaxAge)
					{
						particleDied = true;
						p.Free = true;
						particleList[currentIndex] = p;
					}
					else
					{
						activeCount++;
						
						p.Position = p.Position + (p.Velocity * Globals.ElapsedTime);
						
						// The fade is linear over the whole life; for example, age 1500 of 3000
						// gives alpha 0.5.
						float alpha = 1f - (p.Age / p.MaxAge);
						p.ModColor = new Color(new Vector4(alpha, alpha, alpha, alpha));
						
						particleList[currentIndex] = p;
					}
				}
			}
			
			// The comet frees itself only in a frame where a particle expired and none are left,
			// so its trail finishes fading before it goes.
			if (particleDied && activeCount == 0)
			{
				this.Free = true;
			}
		}
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			
			// spawn new smoke particle
			lastParticleSpawn += Globals.ElapsedTime;
			// New particles stop once DieTime is set, and the comet then lasts until the existing
			// ones expire.
			if (lastParticleSpawn >= 0.01f && this.DieTime < 0f)
			{
				AddCometParticle(Vector2.Zero, 40f, 3000f);
				lastParticleSpawn = 0f;
			}
			
			UpdateParticles(gameTime);
		}

		public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
		{
			Vector2 center = new Vector2(texture.Bounds.Width / 2, texture.Bounds.Height / 2);
			
			for (int i = 0; i < particleList.Count; i++)
			{
				ParticleData p = particleList[i];
				
				if (!p.Free)
				{
					// Particle positions are offsets from the comet, and the scale is 0.25 times
					// 2.5, that is 0.625.
					spriteBatch.Draw(Globals.SpriteSheet.Texture, this.Position + p.Position, texture.Bounds, p.ModColor,
					                 p.Rotation, center, p.Scaling * 2.5f, SpriteEffects.None, 1f);
				}
			}
		}
	}

}
