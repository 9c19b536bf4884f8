/*
 * Pools floating score labels. Initialize fills a list with 50 free ScoreSprite objects, and each
 * spawn takes the first free one or, when all are in use, appends a new one, so the list grows but
 * never shrinks. Update and Draw touch only sprites that are not free, and Reset frees them all at
 * once. Drawing uses a SpriteBatch supplied through ExternalSpriteBatch and the font loaded in
 * LoadContent.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
    public class ScoreSpriteManager : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region Fields

        private List<ScoreSprite> sprites;

        private SpriteFont scoreSpriteFont;
        
        #endregion

        #region Properties

        /// <summary>
        /// Must be set before the first Draw. Draw calls Begin and End on it itself, so at that
        /// point the batch must not already be inside a Begin block.
        /// </summary>
        public SpriteBatch ExternalSpriteBatch { get; set; }

        public List<ScoreSprite> ScoreSprites { get { return sprites; } }

        #endregion

        #region Constructor

        public ScoreSpriteManager(Game game)
            : base(game)
        {
        }

        #endregion

        #region Initialization

        public override void Initialize()
        {
            sprites = new List<ScoreSprite>();

            // Allocating 50 sprites up front means spawning allocates nothing until more than 50
            // are active at once.
            for (int i = 0; i < 50; ++i)
            {
                ScoreSprite sprite = new ScoreSprite();
                sprite.Free = true;
                sprites.Add(sprite);
            }

            base.Initialize();
        }

        protected override void LoadContent()
        {
            scoreSpriteFont = Game.Content.Load<SpriteFont>("fonts\\scorespritefont");

            base.LoadContent();
        }
        
        #endregion

		#region Reset

        public void Reset()
		{
			foreach (Sprite spr in sprites)
			{
				spr.Free = true;
			}
		}

		#endregion

        #region Spawning

        public void AddSavedScoreSprite(ScoreSpriteSaveData scoreSpriteData)
        {
            // Spawns at Vector2.Zero with empty text and scale 1, then applies SetSaveData to that
            // same pooled sprite.
            ScoreSprite sprite = SpawnScoreSprite(Vector2.Zero, "", Color.White, 1.0f);
            sprite.SetSaveData(scoreSpriteData);
        }

        public void SpawnScoreSprite(Vector2 position, int scoreValue, Color color)
        {
            // Formats with thousands separators and no decimals; for example, 12345 becomes
            // "12,345" and 0 stays "0".
            SpawnScoreSprite(position, scoreValue.ToString("#,##0"), color, 1.0f);
        }

        public void SpawnScoreSprite(Vector2 position, string text, Color color)
        {
            SpawnScoreSprite(position, text, color, 1.0f);
        }

        public ScoreSprite SpawnScoreSprite(Vector2 position, string text, Color color, float scale)
        {
            // First-fit search. The returned object is pooled, so a reference kept after the
            // sprite is freed may later point at a different label.
            foreach (ScoreSprite spr in sprites)
            {
                if (spr.Free)
                {
                    spr.Initialize(position, text, color);
                    spr.Scale = scale;
                    return spr;
                }
            }

            ScoreSprite newSprite = new ScoreSprite();
            newSprite.Initialize(position, text, color);
            newSprite.Scale = scale;
            sprites.Add(newSprite);

            return newSprite;
        }
        
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            float timeSinceLastUpdate = (float)gameTime.ElapsedGameTime.TotalSeconds;

            foreach (ScoreSprite spr in sprites)
            {
                if (!spr.Free)
                    spr.Update(gameTime);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            ExternalSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            foreach (ScoreSprite spr in sprites)
            {
                if (!spr.Free)
                    spr.Draw(ExternalSpriteBatch, scoreSpriteFont);
            }

            ExternalSpriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
