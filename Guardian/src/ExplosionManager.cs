/*
 * Manages pooled explosions. Initialize allocates fixed sets of ExplosionSprite objects and
 * ScheduledExplosionData slots, and each spawn reuses the first entry whose Free flag is set; when
 * a pool is full the request does nothing or returns null. Scheduled explosions are timers aged in
 * Update. When a timer reaches its wait time it plays a sound, spawns the explosion and frees its
 * slot. Live sprites are updated each frame and drawn additively through an externally supplied
 * SpriteBatch, and LoadContent supplies the shared sheet that every spawn hands to its sprite.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Guardian
{
    /// <summary>
    /// A delayed explosion that goes off once Age reaches WaitTime. Scalar fields are XML
    /// attributes, while Position stays an element because Vector2 is a composite type.
    /// </summary>
    [Serializable]
    public class ScheduledExplosionData
    {
        public Vector2 Position;
        [XmlAttribute]
        public ExplosionSize Size;
        [XmlAttribute]
        public float WaitTime;
        [XmlAttribute]
        public float Age;
        /// <summary>
        /// Marks an unused slot; pooled slots start free and ScheduleExplosion claims them.
        /// </summary>
        [XmlAttribute]
        public bool Free;

        public ScheduledExplosionData()
        {
        }
    }

    public class ExplosionManager : DrawableGameComponent
    {
        private Texture2D explosionSheet;
        private List<ExplosionSprite> explosions;
        private List<ScheduledExplosionData> scheduledExplosions;

        /// <summary>
        /// Returns the whole pool, free entries included, so each entry's Free flag must be
        /// checked.
        /// </summary>
        public List<ExplosionSprite> Sprites
        {
            get { return explosions; }
        }

        /// <summary>
        /// Must be assigned before Draw runs; Draw calls Begin and End on it itself.
        /// </summary>
        public SpriteBatch ExternalSpriteBatch { get; set; }

        public List<ScheduledExplosionData> ScheduledExplosions
        {
            get
            {
                return scheduledExplosions;
            }
        }

        public ExplosionManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Both pools are filled to their fixed capacity here; afterwards entries are only reused
        /// or replaced, never added.
        /// </summary>
        public override void Initialize()
        {
            explosions = new List<ExplosionSprite>(Constants.MaxExplosions);
            scheduledExplosions = new List<ScheduledExplosionData>(Constants.MaxScheduledExplosions);

            for (int i = 0; i < Constants.MaxExplosions; i++)
            {
                explosions.Add(new ExplosionSprite());
            }

            for (int i = 0; i < Constants.MaxScheduledExplosions; i++)
            {
                ScheduledExplosionData scheduled = new ScheduledExplosionData();
                scheduled.Free = true;
                scheduledExplosions.Add(scheduled);
            }

            base.Initialize();
        }

        protected override void LoadContent()
        {
            explosionSheet = base.Game.Content.Load<Texture2D>("Textures\\Explosions");

            base.LoadContent();
        }

        /// <summary>
        /// Frees every explosion and scheduled slot without clearing their other data; the next
        /// spawn overwrites it.
        /// </summary>
        public void Reset()
        {
            foreach (ExplosionSprite sprite in explosions)
            {
                sprite.Free = true;
            }

            for (int i = 0; i < scheduledExplosions.Count; i++)
            {
                ScheduledExplosionData scheduled = scheduledExplosions[i];
                scheduled.Free = true;
                scheduledExplosions[i] = scheduled;
            }
        }

        /// <summary>
        /// Restores a saved explosion into a free pooled sprite and re-binds the shared sheet; the
        /// restore is dropped when the pool is full.
        /// </summary>
        public void AddSavedExplosion(ExplosionSaveData explosionData)
        {
            ExplosionSprite explosion = FindFree();

            if (explosion != null)
            {
                explosion.SetSaveData(explosionData);
                explosion.SetAnimation(explosionSheet);
            }
        }

        /// <summary>
        /// Puts the saved object itself into the first free slot, replacing the pooled instance
        /// there, so its own Free, Age and WaitTime decide whether and when it goes off.
        /// </summary>
        public void AddSavedScheduledExplosion(ScheduledExplosionData explosionData)
        {
            int free = FindFreeScheduledIndex();

            if (free >= 0)
            {
                scheduledExplosions[free] = explosionData;
            }
        }

        /// <summary>
        /// Claims the first free slot and restarts its Age at zero; when every slot is busy the
        /// request is dropped. A waitTime of 0 fires on the next Update.
        /// </summary>
        public void ScheduleExplosion(Vector2 position, ExplosionSize explosionSize, float waitTime)
        {
            int free = FindFreeScheduledIndex();

            if (free < 0)
            {
                return;
            }

            ScheduledExplosionData scheduled = scheduledExplosions[free];
            scheduled.Free = false;
            scheduled.Position = position;
            scheduled.Size = explosionSize;
            scheduled.WaitTime = waitTime;
            scheduled.Age = 0.0f;
            scheduledExplosions[free] = scheduled;
        }

        /// <summary>
        /// Linear scan that returns the first free index, or -1 when every slot is in use.
        /// </summary>
        public int FindFreeScheduledIndex()
        {
            for (int i = 0; i < scheduledExplosions.Count; i++)
            {
                ScheduledExplosionData scheduled = scheduledExplosions[i];
                if (scheduled.Free)
                {
                    return i;
                }
            }

            return -1;
        }

        public ExplosionSprite FindFree()
        {
            foreach (ExplosionSprite sprite in explosions)
            {
                if (sprite.Free)
                {
                    return sprite;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets up the first free sprite with the shared sheet, size and position, plus one of five
        /// animations (Next(5) gives 0 to 4). It returns the sprite, or null when the pool is full.
        /// </summary>
        public ExplosionSprite SpawnExplosion(Vector2 position, ExplosionSize explosionSize)
        {
            ExplosionSprite explosion = FindFree();

            if (explosion != null)
            {
                explosion.Free = false;
                explosion.explosionTexture = explosionSheet;
                explosion.ExplosionSize = explosionSize;
                explosion.Position = position;
                explosion.Initialize();
                explosion.SetAnimation(explosionSheet);
                explosion.SetExplosionAnimation(Globals.RandomNumber.Next(5));

                // Nuclear explosions always start a shockwave; other sizes do so when Next(100)
                // yields 81 to 99, which is 19 times in 100.
                if (explosionSize == ExplosionSize.Nuclear || Globals.RandomNumber.Next(100) > 80)
                {
                    Globals.ShockwaveShader.Start(position);
                }
            }

            return explosion;
        }

        public void SpawnExplosion(Vector2 position)
        {
            SpawnExplosion(position, ExplosionSize.Normal);
        }
        
        /// <summary>
        /// Twenty large explosions scattered around the screen centre; Next(-60, 60) excludes 60,
        /// so offsets run from -60 to 59 on each axis, and each sprite obtained is made
        /// non-collidable.
        /// </summary>
        public void SpawnFinalExplosion()
        {
            for (int i = 0; i < 20; i++)
            {
                int x = Globals.RandomNumber.Next(-60, 60);
                int y = Globals.RandomNumber.Next(-60, 60);

                ExplosionSprite ex = SpawnExplosion(Constants.ScreenCenter + new Vector2(x, y), ExplosionSize.Large);
                if (ex != null)
                {
                    ex.Collidable = false;
                }
            }
        }

        public ExplosionSprite SpawnSmallExplosion(Vector2 position)
        {
            return SpawnExplosion(position, ExplosionSize.Small);
        }

        public void SpawnLargeExplosion(Vector2 position)
        {
            SpawnExplosion(position, ExplosionSize.Large);
        }

        public void SpawnNuclearExplosion(Vector2 position)
        {
            SpawnExplosion(position, ExplosionSize.Nuclear);
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Scheduled timers run before the sprite loop, so an explosion triggered this frame
            // also gets its first update in the loop below.
            for (int i = 0; i < scheduledExplosions.Count; i++)
            {
                ScheduledExplosionData scheduled = scheduledExplosions[i];

                if (!scheduled.Free)
                {
                    scheduled.Age += Globals.ElapsedTime;

                    if (scheduled.Age >= scheduled.WaitTime)
                    {
                        Globals.SoundManager.PlaySound("explosion1");
                        SpawnExplosion(scheduled.Position, scheduled.Size);
                        scheduled.Free = true;
                    }

                    scheduledExplosions[i] = scheduled;
                }
            }

            foreach (ExplosionSprite sprite in explosions)
            {
                if (!sprite.Free)
                {
                    sprite.Update(gameTime);
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the game component.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            // Additive blending adds overlapping explosions' colours together; deferred sorting
            // draws them in call order.
            ExternalSpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            foreach (ExplosionSprite sprite in explosions)
            {
                if (!sprite.Free)
                {
                    sprite.Draw(ExternalSpriteBatch, gameTime);
                }
            }

            ExternalSpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
