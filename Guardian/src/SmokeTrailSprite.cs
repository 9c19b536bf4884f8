/*
 * A particle trail that follows a missile. The owner writes Position, Rotation, Age, FuelTime,
 * EnginesOn and IgnitionTime into it each frame, and the trail keeps two fixed pools of 512
 * particles, one for flame and one for smoke. While the engines run and the trail is not dying,
 * each Update emits one flame particle; each flame particle that reaches half its life spawns one
 * smoke particle, so smoke is only made through the flame pool and stops when ShowFlame is off.
 * Flame positions are offsets that turn with the trail, while smoke positions are absolute. Both
 * kinds live a shorter time as FuelTime goes from 3 to 6.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
	public class SmokeTrailSprite : Sprite
	{
		public const int MaxParticles = 512;
		
		public bool ShowFlame;
		/// <summary>
		/// Written by the owning missile; past 3 it shortens the life of new particles.
		/// </summary>
		public float FuelTime;
		
		// invisible to saving
		public bool EnginesOn;
		public float IgnitionTime;
		
		private List<ParticleData> smokeParticles;
		private List<ParticleData> flameParticles;
		
		public SmokeTrailSprite()
		{
			ShowFlame = true;
			
			// The pools are filled once here; Initialize only clears their flags, so an instance
			// can be reused without reallocating.
			smokeParticles = new List<ParticleData>(MaxParticles);
			flameParticles = new List<ParticleData>(MaxParticles);
			
			ParticleData p;
			for (int i = 0; i < MaxParticles; i++)
			{
				p = new ParticleData();
				p.Free = true;
				smokeParticles.Add(p);
				
				p = new ParticleData();
				p.Free = true;
				flameParticles.Add(p);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			
			// override default free behavior
			this.FreeWhenOffScreen = false;
			
			for (int i = 0; i < smokeParticles.Count; i++)
			{
				ParticleData smoke = smokeParticles[i];
				smoke.Free = true;
				smokeParticles[i] = smoke;
			}
			for (int i = 0; i < flameParticles.Count; i++)
			{
				ParticleData flame = flameParticles[i];
				flame.Free = true;
				flameParticles[i] = flame;
			}
			
			this.DeathTime = 16f;
		}
		
		/// <summary>
		/// Takes the first free slot in a linear scan; when all 512 are live, the new particle is
		/// dropped.
		/// </summary>
		private void AddFlameParticle(Vector2 position, float size, float maxAge)
		{
			// look for an inactive particle
			int particleIndex = -1;
			ParticleData foundParticle = new ParticleData();
			for (int currentIndex = 0; currentIndex < flameParticles.Count; currentIndex++)
			{
				foundParticle = flameParticles[currentIndex];
				if (foundParticle.Free)
				{
					particleIndex = currentIndex;
					break;
				}
			}
			
			// no particle available, give up
			if (particleIndex < 0)
				return;
			
			ParticleData p;
			p = foundParticle;
			
			p.Free = false;
			
			p.Position = Vector2.Zero;
			p.Age = 0f;
			p.MaxAge = maxAge;
			p.Scaling = 0.025f;
			p.ModColor = Color.White;
			
			// Starts 11 units behind the nozzle along local -X and drifts further back at 35 per
			// ElapsedTime unit; Draw turns it by the trail's Rotation.
			p.Position = new Vector2(-1, 0f) * 11f;
			p.Direction = new Vector2(-1f, 0f);
			
			float percentDone;
			// The life factor drops linearly past FuelTime 3; for example, FuelTime 4.5 gives
			// percentDone 0.5, so a 500 MaxAge becomes 250, and at 6 it reaches 0.
			if (this.FuelTime < 3f)
				percentDone = 0f;
			else
				percentDone = (FuelTime - 3f) / 3f;
			p.MaxAge = p.MaxAge * (1f - percentDone);
			
			p.Velocity = p.Direction * 35f;
			
			p.Rotation = (float)Globals.RandomNumber.NextDouble() * 360f;
			
			flameParticles[particleIndex] = p;
		}
		
		private void AddSmokeParticle(Vector2 position, float size, float maxAge)
		{
			// look for an inactive particle
			int particleIndex = -1;
			ParticleData foundParticle = new ParticleData();
			for (int currentIndex = 0; currentIndex < smokeParticles.Count; currentIndex++)
			{
				foundParticle = smokeParticles[currentIndex];
				if (foundParticle.Free)
				{
					particleIndex = currentIndex;
					break;
				}
			}
			
			// no particle available, give up
			if (particleIndex < 0)
				return;
			
			ParticleData p;
			p = foundParticle;
			
			p.Free = false;
			
			p.Position = position;
			p.Age = 0f;
			p.MaxAge = maxAge;
			p.Scaling = 0.175f;
			p.ModColor = Color.White;
			
			// A unit vector opposite the heading; for example, Rotation 0 gives (-1, 0).
			Vector2 initialPosition = new Vector2(1f, 0f);
			initialPosition = Vector2.Transform(initialPosition, Matrix.CreateRotationZ(this.Rotation));
			initialPosition.Normalize();
			initialPosition = -initialPosition;
			
			float percentDone;
			if (this.FuelTime < 3f)
				percentDone = 0f;
			else
				percentDone = (FuelTime - 3f) / 3f;
			percentDone = 1f - percentDone;

			p.MaxAge = p.MaxAge * percentDone;
			
			// The offset behind the trail grows with IgnitionTime and shrinks as fuel runs down,
			// but is clamped between 15 and 30 units. For example, IgnitionTime 1.2 with FuelTime
			// under 3 gives 0.7, so the smoke starts 21 units back.
			float scaler = MathHelper.Clamp(this.IgnitionTime - 0.5f, 0.5f, 1f);
			scaler = MathHelper.Clamp(scaler * percentDone, 0.5f, 1f);
			p.Position += initialPosition * (30f * scaler);
			
			p.Direction = initialPosition * 1f;
			
			p.Velocity = p.Direction * 20f;
			
			p.Rotation = (float)Globals.RandomNumber.NextDouble() * 360f;
			
			smokeParticles[particleIndex] = p;
		}
		
		private void UpdateFlameParticles()
		{
			int activeCount = 0;
			
			for (int currentIndex = 0; currentIndex < flameParticles.Count; currentIndex++)
			{
				ParticleData p = flameParticles[currentIndex];
				
				if (!p.Free)
				{
					float oldAge = p.Age;
					// Ages at 1000 per ElapsedTime unit, so the 500 from Update is half a unit.
					p.Age += (Globals.ElapsedTime * 1000f);
					if (p.Age >= p.MaxAge)
					{
						p.Free = true;
						flameParticles[currentIndex] = p;
					}
					else
					{
						activeCount++;
						
						p.Position = p.Position + (p.Velocity * Globals.ElapsedTime);
						
						// Grows by ElapsedTime plus a tiny constant each update and is capped at
						// 0.18.
						p.Scaling += 0.000005f + (Globals.ElapsedTime);
						if (p.Scaling > 0.18f)
							p.Scaling = 0.18f;
						
						// A flame spawns smoke only in the one update where its age crosses half
						// its life, and only while the trail is not dying, so it makes at most one
						// smoke particle.
						float threshold = p.MaxAge * 0.5f;
						if (oldAge < threshold && p.Age >= threshold && this.DieTime < 0f)
						{
							AddSmokeParticle(this.Position, 40f, 2000f);
						}
						
						float fadeStartTime = p.MaxAge * 0.5f;
						// While dying, flames jump to 90 percent of their life, so they start at
						// alpha 0.2 (0.4 past the fade start, over a 0.5 fade span) and vanish
						// quickly.
						if (this.DieTime >= 0f && p.Age < p.MaxAge * 0.9f)
						{
							p.Age = p.MaxAge * 0.9f;
						}
						
						float alpha;
						// Full alpha for the first half of life, then a linear fade to 0; for
						// example, age 375 of 500 gives 0.5.
						if (p.Age >= fadeStartTime)
						{
							float percentDone = (p.Age - fadeStartTime) / fadeStartTime;
							alpha = 1f - percentDone;
						}
						else
						{
							alpha = 1f;
						}
						
						p.ModColor = new Color(new Vector4(alpha, alpha, alpha, alpha));
						
						flameParticles[currentIndex] = p;
					}
				}
			}
		}
		
		private void UpdateSmokeParticles()
		{
			int activeCount = 0;
			bool particleDied = false;
			
			for (int currentIndex = 0; currentIndex < smokeParticles.Count; currentIndex++)
			{
				ParticleData p = smokeParticles[currentIndex];
				
				if (!p.Free)
				{
					p.Age += (Globals.ElapsedTime * 1000f);
					if (p.Age >= p.MaxAge)
					{
						p.Free = true;
						smokeParticles[currentIndex] = p;
						particleDied = true;
					}
					else
					{
						activeCount++;
						
						p.Position = p.Position + (p.Velocity * Globals.ElapsedTime);
						
						// Smoke grows the same way as flame but to a larger cap of 0.25.
						p.Scaling += 0.0005f + (Globals.ElapsedTime);
						if (p.Scaling > 0.25f)
							p.Scaling = 0.25f;
						
						float fadeStartTime = p.MaxAge * 0.5f;
						float alpha;
						if (p.Age >= fadeStartTime)
						{
							float percentDone = (p.Age - fadeStartTime) / fadeStartTime;
							alpha = 1f - percentDone;
						}
						else
						{
							alpha = 1f;
						}
						p.ModColor = new Color(new Vector4(alpha, alpha, alpha, alpha));
						
						smokeParticles[currentIndex] = p;
					}
				}
			}
			
			// kind of a kludge, this is just so they don't disappear instantly
			// when the missile dies
			if (particleDied && activeCount == 0)
			{
				this.Free = true;
			}
		}
		
		public override void Update(GameTime gameTime)
		{
			// Smoke is updated before flames, so smoke spawned by flames this frame first ages in
			// the next update.
			UpdateSmokeParticles();
			if (this.ShowFlame)
			{
				UpdateFlameParticles();
				
				// One flame particle per update, so the emission rate follows the frame rate.
				if (DieTime < 0 && this.EnginesOn)
				{
					AddFlameParticle(this.Position, 40f, 500f);
				}
			}
			
			base.Update(gameTime);
		}

		public void Draw(SpriteBatch spriteBatch, SpriteDefinition smokeTexture, SpriteDefinition flameTexture)
		{
			// The origin is fixed at (32, 32), the center of a 64 by 64 source region, for both
			// textures.
			Vector2 center = new Vector2(64, 64) / 2f;
			
			if (this.ShowFlame)
			{
				foreach (ParticleData p in flameParticles)
				{
					if (!p.Free)
					{
						// Flame offsets are turned by the trail's rotation and added to its
						// position, so the flame stays behind the nozzle as the missile turns.
						Vector2 flamePos = this.Position + Vector2.Transform(p.Position, Matrix.CreateRotationZ(this.Rotation));
						
						spriteBatch.Draw(Globals.SpriteSheet.Texture, flamePos, flameTexture.Bounds, p.ModColor,
						                 MathHelper.ToRadians(p.Rotation), center, p.Scaling, SpriteEffects.None, 1f);
					}
				}
			}
			
			foreach (ParticleData p in smokeParticles)
			{
				if (!p.Free)
				{
					// Smoke is drawn at its stored position, so it stays where it was emitted as
					// the missile moves on.
					spriteBatch.Draw(Globals.SpriteSheet.Texture, p.Position, smokeTexture.Bounds, p.ModColor,
					                 MathHelper.ToRadians(p.Rotation), center, p.Scaling, SpriteEffects.None, 1f);
				}
			}
		}
	}
}
