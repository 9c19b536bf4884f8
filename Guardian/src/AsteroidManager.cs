/*
 * Owns a pool of asteroid and comet sprites and runs them as a game component. Spawning reuses a
 * free sprite of the wanted kind before allocating a new one, and Reset only marks sprites free,
 * so the list never shrinks. Update advances the shared spawn timer and updates active sprites,
 * counting those still active afterwards. Draw renders asteroids with normal blending and comets
 * additively through ExternalSpriteBatch, which must be set beforehand, and LoadContent must run
 * first so that the images exist.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AlvaVio.Sprites;

namespace Guardian
{
    public class AsteroidManager : DrawableGameComponent
    {
        private List<Sprite> sprites;
        public List<SpriteDefinition> AsteroidTextures;
        public int AsteroidCount;
        SpriteDefinition cometTexture;

        public SpriteBatch ExternalSpriteBatch { get; set; }
        public List<Sprite> Sprites { get { return sprites; } }

        public AsteroidManager(Game game)
            : base(game)
        {
            sprites = new List<Sprite>();
            AsteroidTextures = new List<SpriteDefinition>();
        }

        protected override void LoadContent()
        {
            // Loads sixteen asteroid images; an asteroid's TextureIndex picks among them when it
            // is drawn.
            for (int i = 1; i <= Constants.AsteroidTextureCount; i++)
                AsteroidTextures.Add(Globals.SpriteSheet["AsteroidSprite" + i.ToString()]);

            cometTexture = Globals.SpriteSheet["CometParticle3"];

            base.LoadContent();
        }

        public void Reset()
        {
            foreach (var sprite in sprites)
                sprite.Free = true;
        }

        public void GameOver()
        {
            foreach (var sprite in sprites)
            {
                if (!sprite.Free)
                {
                    // Keeps each active sprite's direction but sets its speed to 120.
                    sprite.Velocity.Normalize();
                    sprite.Velocity *= Constants.GameOverAsteroidSpeed;
                }
            }
        }

        public void AddSavedAsteroid(SpriteSaveData saveData)
        {
            Sprite sprite;

            // Rebuilds a sprite from saved data and always appends it, without reusing free pool
            // entries.
            if (saveData.IsComet)
                sprite = new CometSprite(saveData);
            else
                sprite = new AsteroidSprite(saveData);

            Sprites.Add(sprite);
        }

        public Sprite FindAsteroidByID(long ID)
        {
            Sprite result = null;

            // Linear search that returns the first sprite with this ID, or null when none matches.
            foreach (var sprite in Sprites)
                if (sprite.ID == ID)
                {
                    result = sprite;
                    break;
                }

            return result;
        }

        public AsteroidSprite FindFreeAsteroid()
        {
            foreach (var sprite in sprites)
                if (sprite.Free && sprite is AsteroidSprite)
                    return (AsteroidSprite)sprite;
            return null;
        }

        public Sprite SpawnAsteroid(Vector2 position)
        {
            // Only asteroids are reused for positioned spawns; a new one is added when none is
            // free.
            AsteroidSprite sprite = FindFreeAsteroid();

            if (sprite != null)
            {
                sprite.Initialize(position);
                return sprite;
            }

            sprite = new AsteroidSprite();
            sprite.Initialize(position);
            sprites.Add(sprite);

            return sprite;
        }

        public void SpawnAsteroid()
        {
            bool comet;

            // Comets appear only after AsteroidEarliestBonusTime. From then on, Next(100) >= 92
            // holds for the values 92 to 99, an 8 percent chance per spawn.
            if (Globals.State.TotalGameTime >= Constants.AsteroidEarliestBonusTime)
                comet = (Globals.RandomNumber.Next(100) >= 92);
            else
                comet = false;

            // The first free sprite of the chosen kind is reinitialised; free sprites of the other
            // kind are passed over.
            foreach (Sprite sprite in sprites)
                if (sprite.Free)
                {
                    if (comet && (sprite is CometSprite))
                    {
                        sprite.Initialize();
                        return;
                    }
                    else if (!comet && (sprite is AsteroidSprite))
                    {
                        sprite.Initialize();
                        return;
                    }
                }

            if (comet)
            {
                var sprite = new CometSprite();
                sprite.Initialize();
                sprites.Add(sprite);
            }
            else
            {
                var sprite = new AsteroidSprite();
                sprite.Initialize();
                sprites.Add(sprite);
            }
        }

        public override void Update(GameTime gameTime)
        {
            Globals.State.AsteroidSpawnTime += Globals.ElapsedTime;

            // A 1-in-1000 chance per update, or 10 percent per update during game over, pushes the
            // spawn timer 3 seconds ahead.
            if ((Globals.RandomNumber.Next(0, 1000) == 999) || (Globals.State.GameOver && (Globals.RandomNumber.Next(0, 100) >= 90)))
                Globals.State.AsteroidSpawnTime += 3.0f;

            // Counts only sprites still active after their own update, so one that frees itself
            // this frame is left out.
            AsteroidCount = 0;
            foreach (Sprite sprite in sprites)
                if (!sprite.Free)
                {
                    sprite.Update(gameTime);
                    if (!sprite.Free)
                        AsteroidCount++;
                }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            ExternalSpriteBatch.Begin();
            foreach (Sprite sprite in sprites)
                if (!sprite.Free && sprite is AsteroidSprite)
                    sprite.Draw(ExternalSpriteBatch, AsteroidTextures[((AsteroidSprite)sprite).TextureIndex]);
            ExternalSpriteBatch.End();

            ExternalSpriteBatch.Begin(SpriteBlendMode.Additive);
            foreach (Sprite sprite in sprites)
                if (!sprite.Free && sprite is CometSprite)
                    ((CometSprite)sprite).Draw(ExternalSpriteBatch, cometTexture);
            ExternalSpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
