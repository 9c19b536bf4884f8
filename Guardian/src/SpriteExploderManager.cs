/*
 * Keeps a fixed pool of MaxExploders SpriteExploder objects, each created and initialized once.
 * Spawning claims the first free one and sets up its pieces from a position and texture, while
 * Update and Draw touch only exploders in use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using AlvaVio.Sprites;

namespace Guardian
{
    public class SpriteExploderManager : DrawableGameComponent
    {
        public SpriteBatch ExternalSpriteBatch { get; set; }

        /// <summary>
        /// Pool capacity; when all twenty are busy, SpawnSpriteExploder returns null.
        /// </summary>
        public const int MaxExploders = 20;

        private List<SpriteExploder> sprites;
        public int PowerupCount = 0;

        public List<SpriteExploder> Sprites
        {
            get
            {
                return sprites;
            }
        }

        public SpriteExploderManager(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            sprites = new List<SpriteExploder>();

            for (int i = 0; i < SpriteExploderManager.MaxExploders; i++)
            {
                SpriteExploder sprite = new SpriteExploder();
                sprite.Initialize();
                sprites.Add(sprite);
            }

            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Kill all sprites
        /// </summary>
        public void Reset()
        {
            foreach (Sprite s in sprites)
            {
                s.Free = true;
            }
        }

        /// <summary>
        /// Returns null when every exploder is busy, so callers must handle a missing result;
        /// otherwise the claimed exploder is marked in use before its pieces are set up.
        /// </summary>
        public SpriteExploder SpawnSpriteExploder(Vector2 position, SpriteDefinition texture)
        {
            SpriteExploder newSprite = null;
            foreach (SpriteExploder sprite in sprites)
            {
                if (sprite.Free)
                {
                    newSprite = sprite;
                    break;
                }
            }
            if (newSprite == null)
            {
                return null;
            }
            newSprite.Free = false;
            newSprite.InitializePieces(position, texture);
            return newSprite;
        }

        public override void Update(GameTime gameTime)
        {
            foreach (SpriteExploder sprite in sprites)
            {
                if (!sprite.Free)
                {
                    sprite.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Draws the game component.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            foreach (SpriteExploder sprite in sprites)
            {
                if (!sprite.Free)
                {
                    sprite.Draw(ExternalSpriteBatch);
                }
            }
        }
    }
}
