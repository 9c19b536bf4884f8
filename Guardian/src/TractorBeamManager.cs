/*
 * Pools tractor beam sprites for a game component. A spawn reuses the first Free beam or appends a
 * new one, Update advances only active beams, and drawing uses the batch the owner assigns to
 * ExternalSpriteBatch. Reset frees every beam without removing it. When an update ends with no
 * active beam, the tractor beam sound is stopped.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    public class TractorBeamManager : DrawableGameComponent
    {
        private List<TractorBeamSprite> tractorBeamSprites;
        SpriteDefinition tractorBeamTexture;

        public SpriteBatch ExternalSpriteBatch { get; set; }

        public List<TractorBeamSprite> TractorBeamSprites
        {
            get { return tractorBeamSprites; }
        }

        public TractorBeamManager(Game game)
            : base(game)
        {

        }

        public override void Initialize()
        {
            tractorBeamSprites = new List<TractorBeamSprite>();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            tractorBeamTexture = Globals.SpriteSheet["TractorBeam"];

            base.LoadContent();
        }

        public void Reset()
        {
            foreach (Sprite sprite in tractorBeamSprites)
            {
                sprite.Free = true;
            }
        }

        /// <summary>
        /// Restored beams are appended outside the pool; the target lookup and RestoreState run
        /// only for a positive TargetID.
        /// </summary>
        public void AddSavedTractorBeam(SpriteSaveData saveData)
        {
            TractorBeamSprite sprite = new TractorBeamSprite(saveData);
            tractorBeamSprites.Add(sprite);

            if (sprite.TargetID > 0)
            {
                sprite.Target = Globals.Game.FindTargetByID(sprite.TargetID);
                sprite.RestoreState();
            }
        }

        /// <summary>
        /// The beam is initialized before SetTarget ties it to the player and target.
        /// </summary>
        public void SpawnTractorBeam(Player player, Sprite target )
        {
            TractorBeamSprite sprite = null;
            foreach (TractorBeamSprite beam in tractorBeamSprites)
            {
                if (beam.Free)
                {
                    sprite = beam;
                    break;
                }
            }

            if (sprite == null)
            {
                sprite = new TractorBeamSprite();
                tractorBeamSprites.Add(sprite);
            }

            sprite.Initialize();
            sprite.SetTarget(player, target);
        }

        public int TractorBeamCount()
        {
            int count = 0;
            foreach (Sprite sprite in tractorBeamSprites)
            {
                if (!sprite.Free)
                    count++;
            }

            return count;
        }

        public override void Update(GameTime gameTime)
        {
            foreach (TractorBeamSprite sprite in tractorBeamSprites)
            {
                if (!sprite.Free)
                    sprite.Update(gameTime);
            }

            // Checked after the updates, so a beam that frees itself this frame stops the sound at
            // once; after Reset the sound stops on the next Update.
            if (TractorBeamCount() == 0)
            {
                Globals.SoundManager.StopTractorBeamSound();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Like DrawProjectiles in ProjectileManager, it neither begins nor ends the batch, so the
        /// caller must do both.
        /// </summary>
        public void DrawTractorBeams(GameTime gameTime)
        {
            foreach (TractorBeamSprite sprite in tractorBeamSprites)
            {
                if (!sprite.Free)
                {
                    sprite.Draw(ExternalSpriteBatch, tractorBeamTexture);
                }
            }
        }
    }
}
