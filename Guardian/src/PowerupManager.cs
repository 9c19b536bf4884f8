/*
 * Keeps every powerup sprite in one list that starts empty and grows on demand. Spawning reuses
 * the first free sprite or appends a new one, and restored powerups are always appended. Reset
 * marks all sprites free rather than removing them. Update advances only active sprites and counts
 * them into PowerupCount; DrawSprites, not the component's Draw, renders them into
 * ExternalSpriteBatch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

namespace Guardian
{
    /// <summary>
    /// Handles the creation and usage of "Powerups" or index items
    /// </summary>
    public class PowerupManager : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region Fields
        List<PowerupSprite> powerupSprites;

		/// <summary>
		/// Number of active powerups as of the last Update, and 0 before the first one. For
		/// example, 5 sprites in the list with 2 free gives 3.
		/// </summary>
		public int PowerupCount;
        #endregion

		#region Properties
		public SpriteBatch ExternalSpriteBatch { get; set; }
        public List<PowerupSprite> PowerupSprites { get { return powerupSprites; } }
        #endregion

        #region Constructor
        public PowerupManager(Game game)
            : base(game)
        {
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Overridden.  Allocates arrays for sprites
        /// </summary>
        public override void Initialize()
        {
            powerupSprites = new List<PowerupSprite>();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }
        #endregion

		#region Resset
        public void Reset()
        {
            foreach (Sprite spr in powerupSprites)
            {
                spr.Free = true;
            }
        }
        #endregion

        #region Spawning
        public void AddSavedPowerup(PowerupSaveData saveData)
        {
            // Appended without reusing a free slot, so each restored powerup makes the list
            // longer.
            PowerupSprite spr = new PowerupSprite(saveData);
            powerupSprites.Add(spr);
        }

        /// <summary>
        /// Linear search over all sprites, free ones included. Returns the first sprite with a
        /// matching ID, or null when none matches.
        /// </summary>
        public Sprite FindByID(long ID)
        {
            Sprite spr = null;
            foreach (Sprite s in powerupSprites)
            {
                if (s.ID == ID)
                {
                    spr = s;
                    break;
                }
            }

            return spr;
        }

        public PowerupSprite SpawnPowerup(Vector2 position)
        {
            return SpawnPowerup(position, PowerupClass.Random, PowerupType.Random);
        }

        public PowerupSprite SpawnPowerup(Vector2 position, PowerupClass powerupClass, PowerupType powerupType)
        {
            PowerupSprite newSprite = null;
            foreach (PowerupSprite powerup in powerupSprites)
            {
                if (powerup.Free)
                {
                    newSprite = powerup;
                    break;
                }
            }

            if (newSprite == null)
            {
                newSprite = new PowerupSprite();
                powerupSprites.Add(newSprite);
            }

            // Position is assigned after Initialize, so the requested position replaces any
            // position Initialize sets.
            newSprite.Initialize(powerupClass, powerupType);
            newSprite.Position = position;

            return newSprite;
        }

		/// <summary>
		/// Spawns an escape pod at a specific location
		/// </summary>
		/// <param name="position">The position in which to spawn the escape pod</param>
		/// <returns>The sprite that was spawned</returns>
		public PowerupSprite SpawnEscapePod(Vector2 position)
        {
            // Spawned through the random path first; MakeEscapePod is then applied to that same
            // pooled sprite.
            PowerupSprite pod = SpawnPowerup(position);
			pod.MakeEscapePod();
            return pod;
        }

		#endregion

		#region Update and Draw

		/// <summary>
        /// Overridden.  Calls update for all sprites in our array
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
			// Reset every Update so the count reflects only the sprites active now.
			PowerupCount = 0;
            foreach (PowerupSprite spr in powerupSprites)
            {
                if (!spr.Free)
                {
                    spr.Update(gameTime);
					++PowerupCount;
                }
            }
        }

        /// <summary>
        /// Draws only those sprites in our list that aren't labeled as free
        /// </summary>
        /// <param name="gameTime"></param>
        public void DrawSprites(GameTime gameTime)
        {
            // There is no Begin or End here, so the caller must call this between Begin and End on
            // ExternalSpriteBatch. The component's own Draw renders no powerups.
            foreach (PowerupSprite spr in powerupSprites)
            {
                if (!spr.Free)
                    spr.Draw(ExternalSpriteBatch, null);
            }
           
        }

        #endregion
    }
}
