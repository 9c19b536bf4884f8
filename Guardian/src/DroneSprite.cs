/*
 * Keeps a fixed pool of drone particles tied to one root node placed at the planet; Reset rewinds
 * the node and restarts every particle on a staggered spawn time, and Draw shows only active,
 * non-free particles while the sprite is not free.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio;
using AlvaVio.Sprites;
namespace Guardian
{
	public class DroneSprite : Sprite
	{
		private const float ParticleCount = 1000.0f;
		private float rootMoveTime = 0.0f;
		private DroneNode root;
		private List<DroneParticle> particles;
		public int ChildCount;
		public bool FirstKill;
		public DroneSprite()
			: base()
		{
			particles = new List<DroneParticle>();
			// Comparing the int counter with the float constant runs this loop 1000 times.
			for (int i = 0; i < ParticleCount; i++)
			{
				DroneParticle particle = new DroneParticle();
				particle.Initialize();
				particles.Add(particle);
			}
		}
		public override void Initialize()
		{
			base.Initialize();
			Reset();
		}
		public void Reset()
		{
			Age = 0.0f;
			ChildCount = 0;
			rootMoveTime = 0.0f;
			FirstKill = false;
			// The root node is created only on the first reset; later resets reuse it.
			if (root != null)
			{
				root.Reset();
			}
			else
			{
				root = new DroneNode();
				root.Initialize();
				root.Position = Constants.PlanetPosition;
			}
			root.SpawnChild();
			float start = 0.0f;
			for (int i = 0; i < particles.Count; i++)
			{
				DroneParticle particle = particles[i];
				particle.Reset(root);
				particle.SpawnTime = start;
				// Spawn times step by 0.0668, so particle 0 starts at 0, particle 10 at 0.668 and
				// particle 999 near 66.73.
				start += 0.0668f;
			}
			// Marked free, the sprite draws nothing until other code clears the flag.
			Free = true;
		}
		public override void Update(GameTime gameTime)
		{
		}
		public override void Draw(SpriteBatch spriteBatch, SpriteDefinition projectileTexture)
		{
			if (Free)
			{
				return;
			}
			for (int i = 0; i < particles.Count; i++)
			{
				if (particles[i].Active && !particles[i].Free)
					particles[i].Draw(spriteBatch, projectileTexture);
			}
		}
	}
}
