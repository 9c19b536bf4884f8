/*
 * Keeps pooled sprites for player shots, enemy shots, homing missiles, nuclear missiles and the
 * smoke trails missiles carry, and updates and draws them each frame as a game component. A
 * sprite's Free flag marks it reusable. Spawning takes the first free entry of a list or appends a
 * new one, Reset frees everything, and Update and the draw methods skip free entries; no entry is
 * ever removed here. Missile launches are capped by active counts and paid for from the player's
 * inventory. The owner must assign ExternalSpriteBatch. DrawProjectiles expects that batch already
 * begun, while DrawSmokeTrails begins and ends it itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{

    public class ProjectileManager : DrawableGameComponent
    {
        /// <summary>
        /// Each list is a pool: entries stay after use and are flagged Free instead of being
        /// removed.
        /// </summary>
        private List<ProjectileSprite> projectileSprites;
        private List<ProjectileSprite> enemyProjectileSprites;
        private List<MissileSprite> missileSprites;
        private List<NuclearMissileSprite> nuclearMissileSprites;
        private List<SmokeTrailSprite> smokeTrailSprites;

        /// <summary>
        /// Sprite sheet regions looked up by name in LoadContent; the one a sprite draws with
        /// depends on its list and, for player shots, on its PowerupType.
        /// </summary>
        SpriteDefinition projectileTexture;
        SpriteDefinition railgunTexture;
        SpriteDefinition plasmaTexture;
        SpriteDefinition enemyProjectileTexture;
        SpriteDefinition missileTexture;
        SpriteDefinition nuclearMissileTexture;
        SpriteDefinition smokeTexture;
        SpriteDefinition flameTexture;
        /// <summary>
        /// Lock-on markers indexed by the owning player's position in the player list: 0 green, 1
        /// blue, 2 yellow, 3 red, in the order LoadContent adds them.
        /// </summary>
        List<SpriteDefinition> targetTexture = new List<SpriteDefinition>();

        /// <summary>
        /// Batch used by DrawProjectiles and DrawSmokeTrails; it is not created here and must be
        /// assigned before either is called.
        /// </summary>
        public SpriteBatch ExternalSpriteBatch { get; set; }

        public SpriteDefinition MissileTexture
        {
            get { return missileTexture; }
        }

        public SpriteDefinition NuclearMissileTexture
        {
            get { return nuclearMissileTexture; }
        }

        public List<ProjectileSprite> ProjectileSprites
        {
            get { return projectileSprites; }
        }

        public List<ProjectileSprite> EnemyProjectileSprites
        {
            get { return enemyProjectileSprites; }
        }

        public List<MissileSprite> MissileSprites
        {
            get { return missileSprites; }
        }

        public List<NuclearMissileSprite> NuclearMissileSprites
        {
            get { return nuclearMissileSprites; }
        }

        public List<SmokeTrailSprite> SmokeTrailSprites
        {
            get { return smokeTrailSprites; }
        }

        public ProjectileManager(Game game)
            : base(game)
        {
            
        }

        /// <summary>
        /// Creates the pools here rather than in the constructor, so every list property returns
        /// null until the component has been initialized.
        /// </summary>
        public override void Initialize()
        {
            projectileSprites = new List<ProjectileSprite>();
            enemyProjectileSprites = new List<ProjectileSprite>();
            missileSprites = new List<MissileSprite>();
            nuclearMissileSprites = new List<NuclearMissileSprite>();

            // Twenty-five smoke trails are created up front and marked Free so early missile
            // launches find one ready; AssignSmokeTrail appends more if all are busy.
            smokeTrailSprites = new List<SmokeTrailSprite>(25);
            for (int i = 0; i < 25; i++)
            {
                SmokeTrailSprite sprite = new SmokeTrailSprite();
                sprite.Free = true;
                smokeTrailSprites.Add(sprite);
            }

            base.Initialize();
        }

        protected override void LoadContent()
        {
            projectileTexture = Globals.SpriteSheet["Projectile2"];
            railgunTexture = Globals.SpriteSheet["RailGun1"];
            enemyProjectileTexture = Globals.SpriteSheet["Projectile3"];
            plasmaTexture = Globals.SpriteSheet["Plasma"];
            missileTexture = Globals.SpriteSheet["Missile1"];
            nuclearMissileTexture = Globals.SpriteSheet["NuclearMissile"];
            smokeTexture = Globals.SpriteSheet["SmokeParticle"];
            flameTexture = Globals.SpriteSheet["ExplosionParticle3"];
            targetTexture.Add(Globals.SpriteSheet["MissileTargetGreen"]);
            targetTexture.Add(Globals.SpriteSheet["MissileTargetBlue"]);
            targetTexture.Add(Globals.SpriteSheet["MissileTargetYellow"]);
            targetTexture.Add(Globals.SpriteSheet["MissileTargetRed"]);
            // A negative Inflate trims 6 pixels from each edge, so a 32 by 32 region at (0,0)
            // would become 20 by 20 at (6,6).
            flameTexture.Bounds.Inflate(-6, -6);

            base.LoadContent();
        }

        /// <summary>
        /// Returns every sprite to its pool without removing any, so later spawns reuse these
        /// objects; nothing is updated or drawn until it is spawned again.
        /// </summary>
        public void Reset()
        {
            foreach (ProjectileSprite sprite in projectileSprites)
            {
                sprite.Free = true;
            }
            
            foreach (ProjectileSprite sprite in enemyProjectileSprites)
            {
                sprite.Free = true;
            }

            foreach (MissileSprite sprite in missileSprites)
            {
                sprite.Free = true;
            }

            foreach (NuclearMissileSprite sprite in nuclearMissileSprites)
            {
                sprite.Free = true;
            }

            foreach (SmokeTrailSprite sprite in smokeTrailSprites)
            {
                sprite.Free = true;
            }
        }

        /// <summary>
        /// Restored sprites are appended directly rather than taken from the pool, so loading a
        /// save adds to whatever the lists already hold.
        /// </summary>
        public void AddSavedProjectile(ProjectileSaveData saveData)
        {
            ProjectileSprite sprite = new ProjectileSprite(saveData);
            ProjectileSprites.Add(sprite);
        }

        public void AddSavedEnemyProjectile(ProjectileSaveData saveData)
        {
            ProjectileSprite sprite = new ProjectileSprite(saveData);
            EnemyProjectileSprites.Add(sprite);
        }

        public void AddSavedMissile(MissileSaveData saveData)
        {
            MissileSprite sprite = new MissileSprite(saveData);
            MissileSprites.Add(sprite);

            // A TargetID of zero or less means the missile was saved without a target, and then
            // neither the target lookup nor RestoreState runs.
            if (sprite.TargetID > 0)
            {
                sprite.Target = Globals.Game.FindTargetByID(sprite.TargetID);
                sprite.RestoreState();
            }
        }

        public void AddSavedNuclearMissile(MissileSaveData saveData)
        {
            NuclearMissileSprite sprite = new NuclearMissileSprite(saveData);
            NuclearMissileSprites.Add(sprite);
            // Unlike homing missiles, nuclear missiles always run RestoreState, whether or not
            // they had a target.
            sprite.RestoreState();
        }

        public bool SpawnNuclearMissile(Player player, Vector2 position)
        {
            // The cap is checked before the inventory, so a launch refused for being over the
            // limit does not use up a nuclear missile.
            if (NuclearMissileCount() >= Constants.MaxActiveNuclearMissiles)
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }

            if (!player.InventoryManager.UseInventory(PowerupType.NuclearMissile))
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }

            // Reuse the first free pooled missile; only when all are active is a new one made and
            // kept in the pool.
            NuclearMissileSprite missile = null;
            for (int i = 0; i < nuclearMissileSprites.Count; i++)
            {
                if (nuclearMissileSprites[i].Free)
                {
                    missile = nuclearMissileSprites[i];
                    break;
                }
            }

            if (missile == null)
            {
                missile = new NuclearMissileSprite();
                nuclearMissileSprites.Add(missile);
            }

            // The owner is set before Initialize here, whereas SpawnMissile sets its target and
            // owner after Initialize.
            missile.OwningPlayer = player;
            missile.Initialize();
            Globals.State.ShotsFired++;
            // Each launch advances the shared launch angle by 45 degrees (about 0.785 radians), so
            // eight launches turn it a full circle.
            Globals.State.MissileLaunchAngle += MathHelper.ToRadians(45.0f);

            return true;
        }

        /// <summary>
        /// Same flow as SpawnNuclearMissile, with its own cap and inventory item; the given sprite
        /// becomes the homing target.
        /// </summary>
        public bool SpawnMissile(Player player, Sprite asteroid)
        {
            if (MissileCount() >= Constants.MaxActiveMissiles)
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }

            if (!player.InventoryManager.UseInventory(PowerupType.Missile))
            {
                Globals.SoundManager.PlayDeniedSound();
                return false;
            }

            MissileSprite missile = null;
            for (int i = 0; i < missileSprites.Count; i++)
            {
                if (missileSprites[i].Free)
                {
                    missile = missileSprites[i];
                    break;
                }
            }

            if (missile == null)
            {
                missile = new MissileSprite();
                missileSprites.Add(missile);
            }

            // Target and owner are assigned after Initialize, so these values replace anything
            // Initialize leaves in them.
            missile.Initialize();
            missile.Target = asteroid;
            missile.OwningPlayer = player;

            Globals.State.ShotsFired++;
            Globals.State.MissileLaunchAngle += MathHelper.ToRadians(45.0f);

            return true;
        }

        /// <summary>
        /// Hands a free smoke trail from the shared pool to the missile and grows the pool past its
        /// first 25 when none is free; the nuclear overload below does the same.
        /// </summary>
        public void AssignSmokeTrail(MissileSprite missile)
        {
            SmokeTrailSprite smoke = null;
            for (int i = 0; i < smokeTrailSprites.Count; i++)
            {
                if (smokeTrailSprites[i].Free)
                {
                    smoke = smokeTrailSprites[i];
                    break;
                }
            }
            if (smoke == null)
            {
                smoke = new SmokeTrailSprite();
                smokeTrailSprites.Add(smoke);
            }

            smoke.Initialize();
            missile.smokeTrail = smoke;
        }

        public void AssignSmokeTrail(NuclearMissileSprite missile)
        {
            SmokeTrailSprite smoke = null;
            for (int i = 0; i < smokeTrailSprites.Count; i++)
            {
                if (smokeTrailSprites[i].Free)
                {
                    smoke = smokeTrailSprites[i];
                    break;
                }
            }
            if (smoke == null)
            {
                smoke = new SmokeTrailSprite();
                smokeTrailSprites.Add(smoke);
            }

            smoke.Initialize();
            missile.smokeTrail = smoke;
        }

        /// <summary>
        /// Counts active sprites by scanning the whole pool, so the cost grows with the most
        /// sprites ever spawned, not with how many are live.
        /// </summary>
        public int ProjectileCount()
        {
            int count = 0;
            foreach (Sprite sprite in projectileSprites)
            {
                if (!sprite.Free)
                    count++;
            }

            return count;
        }

        public int MissileCount()
        {
            int count = 0;
            foreach (Sprite sprite in missileSprites)
            {
                if (!sprite.Free)
                    count++;
            }

            return count;
        }

        public int NuclearMissileCount()
        {
            int count = 0;
            foreach (Sprite sprite in nuclearMissileSprites)
            {
                if (!sprite.Free)
                    count++;
            }

            return count;
        }


        /// <summary>
        /// Always returns true: a free enemy shot is reused, or else one is appended. Enemy shots
        /// have no owning player and always use the LaserCanon type, with 20.0f where player shots
        /// pass Constants.SatelliteFireOffset.
        /// </summary>
        public bool SpawnEnemyProjectile(Vector2 position, Vector2 target, float forwardSpeed)
        {
            foreach (ProjectileSprite sprite in enemyProjectileSprites)
            {
                if (sprite.Free)
                {
                    sprite.Initialize(null, position, target, forwardSpeed, 
                        20.0f, PowerupType.LaserCanon);
                    return true;
                }
            }

            ProjectileSprite projectileSprite = new ProjectileSprite();
            projectileSprite.Initialize(null, position, target, forwardSpeed,
                20.0f, PowerupType.LaserCanon);

            enemyProjectileSprites.Add(projectileSprite);

            return true;
        }

        /// <summary>
        /// Returns the first free player projectile or appends a new one. It does not change Free,
        /// so the caller must Initialize the sprite before asking again, or the same entry may be
        /// handed back.
        /// </summary>
        public ProjectileSprite GetProjectileSprite()
        {
            foreach (ProjectileSprite sprite in projectileSprites)
            {
                if (sprite.Free)
                {
                    return sprite;
                }
            }

            ProjectileSprite newSprite = new ProjectileSprite();
            projectileSprites.Add(newSprite);
            return newSprite;
        }

        /// <summary>
        /// Always returns true, and unlike missile launches it spends no inventory and counts no
        /// shot.
        /// </summary>
        public bool SpawnProjectile(Player player, Vector2 position, Vector2 target, float forwardSpeed, PowerupType powerupType)
        {
            // Dual fire spreads three shots: one straight at the target and two turned by plus and
            // minus 0.05 radians (about 2.9 degrees).
            if (player.InventoryManager.DualFire)
            {
                Vector2 direction = target - position;
                direction.Normalize();
                // Atan of Y over X only covers -90 to 90 degrees, so half a turn is added when the
                // shot points left; for a target straight left, direction (-1,0) gives 0 plus pi,
                // aiming along negative X.
                float angle = (float)Math.Atan(direction.Y / direction.X);
                if (direction.X < 0)
                    angle += MathHelper.Pi;

                // The unit X vector rotated by the angle and scaled to 100 gives each spread shot
                // an aim point 100 units out along its own angle instead of the original target.
                Vector2 v = Vector2.Transform(new Vector2(1.0f, 0.0f), Matrix.CreateRotationZ(angle));
                v *= 100.0f;

                // Each sprite is initialized before the next GetProjectileSprite call, and the
                // pool hands out a different entry only once the previous one is no longer Free.
                ProjectileSprite projectile = GetProjectileSprite();
                projectile.Initialize(player, position, position+v, forwardSpeed, Constants.SatelliteFireOffset, powerupType);

                v = Vector2.Transform(new Vector2(1.0f, 0.0f), Matrix.CreateRotationZ(angle + 0.05f));
                v *= 100.0f;
                projectile = GetProjectileSprite();
                projectile.Initialize(player, position, position + v, forwardSpeed, Constants.SatelliteFireOffset, powerupType);
                
                v = Vector2.Transform(new Vector2(1.0f, 0.0f), Matrix.CreateRotationZ(angle - 0.05f));
                v *= 100.0f;
                projectile = GetProjectileSprite();
                projectile.Initialize(player, position, position + v, forwardSpeed, Constants.SatelliteFireOffset, powerupType);
            }
            else
            {
                // A single shot aims at the target itself and uses the Initialize overload without
                // the offset argument.
                ProjectileSprite projectile = GetProjectileSprite();
                projectile.Initialize(player, position, target, forwardSpeed, powerupType);
            }

            return true;
        }

        /// <summary>
        /// Only active sprites are updated, in the order player shots, enemy shots, missiles,
        /// nuclear missiles, smoke trails. The loops use foreach, so a sprite's Update must not add
        /// to the list being walked, or List enumeration throws.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (ProjectileSprite sprite in projectileSprites)
            {
                if (!sprite.Free)
                    sprite.Update(gameTime);
            }

            foreach (ProjectileSprite sprite in enemyProjectileSprites)
            {
                if (!sprite.Free)
                    sprite.Update(gameTime);
            }

            foreach (MissileSprite sprite in missileSprites)
            {
               if (!sprite.Free)
                    sprite.Update(gameTime);
            }

            foreach (NuclearMissileSprite sprite in nuclearMissileSprites)
            {
               if (!sprite.Free)
                    sprite.Update(gameTime);
            }

            foreach (SmokeTrailSprite sprite in smokeTrailSprites)
            {
                if (!sprite.Free)
                    sprite.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws an owner-coloured lock-on marker on each live homing missile's still-active
        /// target, and on each nuclear missile's intercept point once it has one. It takes the
        /// batch as an argument instead of using ExternalSpriteBatch.
        /// </summary>
        public void DrawMissileTargets(SpriteBatch spriteBatch)
        {
            foreach (MissileSprite missile in missileSprites)
            {
                if (!missile.Free && missile.Target != null && !missile.Target.Free)
                {
                    // Origin 8,8 centres the marker when its region is 16 by 16; rotation Atan(0)
                    // is 0, scale is 1.5 and layer depth is 1.0.
                    Vector2 origin = new Vector2(8.0f, 8.0f);

                    // An owner that is not in the player list falls back to index 0, the green
                    // marker.
                    int index = Globals.PlayerManager.Players.IndexOf(missile.OwningPlayer);
                    if (index < 0)
                        index = 0;
                    SpriteDefinition texture = targetTexture[index];

                    spriteBatch.Draw(
                        Globals.SpriteSheet.Texture,
                        missile.Target.Position,
                        texture.Bounds,
                        Color.White,
                        (float)Math.Atan(0.0f),
                        origin,
                        1.5f,
                        SpriteEffects.None,
                        1.0f);
                }
            }

            foreach (NuclearMissileSprite missile in nuclearMissileSprites)
            {
                if (!missile.Free && missile.HasTarget)
                {
                    Vector2 origin = new Vector2(8.0f, 8.0f);

                    int index = Globals.PlayerManager.Players.IndexOf(missile.OwningPlayer);
                    if (index < 0)
                        index = 0;
                    SpriteDefinition texture = targetTexture[index];

                    spriteBatch.Draw(
                        Globals.SpriteSheet.Texture,
                        missile.interceptPosition,
                        texture.Bounds,
                        Color.White,
                        (float)Math.Atan(0.0f),
                        origin,
                        1.5f,
                        SpriteEffects.None,
                        1.0f);
                }
            }
        }

        /// <summary>
        /// Does not call Begin or End, so the caller must already have begun ExternalSpriteBatch.
        /// Player shots with a PowerupType other than the three below are not drawn.
        /// </summary>
        public void DrawProjectiles(GameTime gameTime)
        {
            foreach (ProjectileSprite sprite in projectileSprites)
            {
                if (!sprite.Free)
                {
                    switch (sprite.PowerupType)
                    {
                        // draw a character laser beam
                        case PowerupType.LaserCanon:
                            sprite.Draw(ExternalSpriteBatch, projectileTexture);
                            break;

                        case PowerupType.PlasmaCanon:
                            sprite.Draw(ExternalSpriteBatch, plasmaTexture);
                            break;

                        case PowerupType.RailGun:
                            sprite.Draw(ExternalSpriteBatch, railgunTexture);
                            break;
                    }
                }
            }

            foreach (ProjectileSprite sprite in enemyProjectileSprites)
            {
                if (!sprite.Free)
                {
                    sprite.Draw(ExternalSpriteBatch, enemyProjectileTexture);
                }
            }

            foreach (MissileSprite sprite in missileSprites)
            {
                if (!sprite.Free)
                {
                    sprite.Draw(ExternalSpriteBatch, missileTexture);
                }
            }

            foreach (NuclearMissileSprite sprite in nuclearMissileSprites)
            {
                if (!sprite.Free)
                {
                    sprite.Draw(ExternalSpriteBatch, nuclearMissileTexture);
                }
            }
        }

        /// <summary>
        /// Opens its own additive-blend batch on ExternalSpriteBatch, so it must be called while
        /// that batch is not already begun; each trail draws with both the smoke and flame regions.
        /// </summary>
        public void DrawSmokeTrails()
        {
            ExternalSpriteBatch.Begin(SpriteBlendMode.Additive);

            foreach (SmokeTrailSprite sprite in smokeTrailSprites)
            {
                if (!sprite.Free)
                    sprite.Draw(ExternalSpriteBatch, smokeTexture, flameTexture);
            }

            ExternalSpriteBatch.End();
        }
    }
}
