using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using AlvaVio;
using AlvaVio.Sprites;

namespace Guardian
{
    /// <summary>
    /// A translucent overlay window.
    /// </summary>
    public class WindowSprite : Sprite
    {
        public Rectangle Bounds;

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public void Initialize(Rectangle bounds)
        {
            Bounds = bounds;
        }

        // Update
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the window.
        /// </summary>
        /// <param name="spriteBatch">The instance of SpriteBatch to use for drawing.</param>
        /// <param name="texture">The texture to use for drawing.</param>
        public void Draw(SpriteBatch spriteBatch, Texture2D texture)
        {
            // Determine the origin of the rotation and scaling.
            Vector2 origin = new Vector2(Bounds.Width / 2, Bounds.Height / 2);

            spriteBatch.Draw(texture,
                             Bounds,
                             new Color(1.0f, 1.0f, 1.0f, 0.8f));
        }
    }

    /// <summary>
    /// A powerup that can be collected by the player. Bounces around
    /// randomly.
    /// </summary>
    public class PowerupSprite : Sprite
    {
        public PowerupType PowerupType;
        public PowerupClass PowerupClass;
        public int Quantity;
        public bool Immortal;

        public PowerupSprite() : base()
        {
        }

        public PowerupSprite(PowerupSaveData saveData)
            : base(saveData.SpriteData)
        {
            PowerupType = saveData.PowerupType;
            PowerupClass = saveData.PowerupClass;
            Quantity = saveData.Quantity;
        }

        public PowerupSaveData GetSaveData()
        {
            PowerupSaveData saveData = new PowerupSaveData();

            saveData.SpriteData = base.GetSaveData();
            saveData.PowerupType = this.PowerupType;
            saveData.PowerupClass = this.PowerupClass;
            saveData.Quantity = Quantity;

            return saveData;
        }

        /// <summary>
        /// Initializes the PowerupSprite.
        /// </summary>
        /// <param name="powerupClass">The class of the powerup, or Random.</param>
        /// <param name="powerupType">The type of the powerup, or Random.</param>
        public void Initialize(PowerupClass powerupClass, PowerupType powerupType)
        {
            int number = 0;

            base.Initialize();

            // Initialize the quantity to 1
            Quantity = 1;

            // Set the power up class
            if (powerupClass == PowerupClass.Random)
            {
                // Class is random, pick from one of the available 
                // power up classes
                number = Globals.RandomNumber.Next(100);

                // One third Primary types
                if (number < 33)
                {
                    PowerupClass = PowerupClass.Primary;
                }
                else if (number < 75)
                {
                    // Secondary type
                    PowerupClass = PowerupClass.Secondary;
                }
                else
                {
                    // Remaining are Energy types
                    PowerupClass = PowerupClass.Energy;
                }

                // Change the power up type to random
                powerupType = PowerupType.Random;
            }
            else
            {
                // Power up class is provided, use it instead
                PowerupClass = powerupClass;
            }

            // Check the power up class
            switch (PowerupClass)
            {
                case PowerupClass.Primary:
                    // Determine the type of power up
                    if (powerupType == PowerupType.Random)
                    {
                        number = Globals.RandomNumber.Next(100);
                    }
                    else
                    {
                        number = -1;
                    }

                    // See if it's time to use a Plasma Cannon
                    if (number >= 50 || powerupType == PowerupType.PlasmaCanon)
                    {
                        // Random number says Plasma Cannon
                        PowerupType = PowerupType.PlasmaCanon;

                        // It's worth more, so make quantity smaller
                        Quantity = Globals.RandomNumber.Next(40, 76);
                    }
                    else
                    {
                        // Random number says Rail Gun
                        PowerupType = PowerupType.RailGun;

                        // It's worth less so increase quantity
                        Quantity = Globals.RandomNumber.Next(4, 12);
                    }
                    break;

                case PowerupClass.Secondary:
                    // Determine the type of powerup
                    if (powerupType == PowerupType.Random)
                    {
                        number = Globals.RandomNumber.Next(100);
                    }
                    else
                    {
                        number = -1;
                    }

                    // See if it's time to use a ShockWave
                    if (number >= 80 || powerupType == PowerupType.ShockWave)
                    {
                        // Random number says ShockWave
                        PowerupType = PowerupType.ShockWave;
                        Quantity = 1;
                    }
                    // See if it's time to use a Nuclear Missile
                    else if (number >= 50 || powerupType == PowerupType.NuclearMissile)
                    {
                        // Random number says Nuclear Missile
                        PowerupType = PowerupType.NuclearMissile;
                        Quantity = Globals.RandomNumber.Next(1, 4);
                    }
                    else
                    {
                        // Random number says Missile
                        PowerupType = PowerupType.Missile;
                        Quantity = Globals.RandomNumber.Next(1, 6);
                    }
                    break;

                case PowerupClass.Energy:
                    // Random number says Energy
                    number = Globals.RandomNumber.Next(100);

                    // See if it's for the primary weapon
                    if (number >= 40)
                    {
                        number = Globals.RandomNumber.Next(3);

                        // See what type of powerup it is
                        switch (number)
                        {
                            case 0:
                                PowerupType = PowerupType.PrimaryChargeRate;
                                PowerupClass = PowerupClass.Energy;
                                break;

                            case 1:
                                PowerupType = PowerupType.PrimaryEnergy;
                                PowerupClass = PowerupClass.Energy;
                                break;

                            case 2:
                                PowerupType = PowerupType.PrimaryMaxEnergy;
                                PowerupClass = PowerupClass.Energy;
                                break;
                        }
                    }
                    else
                    {
                        // Make this a powerup for the shield
                        number = Globals.RandomNumber.Next(3);

                        // See what type of powerup it is
                        switch (number)
                        {
                            case 0:
                                PowerupType = PowerupType.ShieldChargeRate;
                                PowerupClass = PowerupClass.Energy;
                                break;

                            case 1:
                                PowerupType = PowerupType.ShieldEnergy;
                                PowerupClass = PowerupClass.Energy;
                                break;

                            case 2:
                                PowerupType = PowerupType.ShieldMaxEnergy;
                                PowerupClass = PowerupClass.Energy;
                                break;
                        }
                    }
                    break;
            }

            // Powerups float toward the center, just away from the planet

            // Get the direction vector
            Velocity = (Constants.ScreenCenter - Position);

            // Determine the tangent line
            float slope = Velocity.Y / Velocity.X;

            // Determine the angle in degrees
            float theta = MathHelper.ToDegrees((float)Math.Atan(slope));

            if (Velocity.X < 0)
            {
                theta += 180;
            }

            theta += 45;

            float radians = MathHelper.ToRadians(theta);

            Velocity = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
            Velocity.Normalize();

            // Set The velocity
            Velocity *= 70.0f;

            Gravity = true;

            // determine the rotation
            Rotation = MathHelper.ToRadians(Globals.RandomNumber.Next(0, 360));
            RotationRate = MathHelper.ToRadians(Globals.RandomNumber.Next(0, 30));

            if (Globals.RandomNumber.Next(0, 100) >= 50)
            {
                RotationRate = -RotationRate;
            }
            
            DelayTime = 2.5f;
        }

        public void MakeEscapePod()
        {
            PowerupType = PowerupType.EscapePod;
            PowerupClass = PowerupClass.Bonus;
            Quantity = 1;
            DelayTime = 0.0f;
            RotationRate = (float)Globals.RandomNumber.NextDouble() * 1.25f;
            Vector2 escapePodVelocityVector;
            escapePodVelocityVector = Position - Constants.PlanetPosition;
            escapePodVelocityVector.Normalize();
            Velocity = escapePodVelocityVector * (float)(Globals.RandomNumber.NextDouble() + .5) * 60.0f;
            Gravity = false;
        }

        // Update
        public override void Update(GameTime gameTime)
        {
            float lastAge = Age;

            // Age the Sprite
            Age += Globals.ElapsedTime;

            // Check to see if it's time to make a sound.
            if (Age >= DelayTime - 0.5f && lastAge < DelayTime - 0.5f)
            {
                Globals.SoundManager.PlayPowerupSpawnSound();
            }

            if (Age >= 15.0f && !Targeted && DieTime < 0 && !Immortal)
            {
                // Make the object expire
                DeathTime = 1.5f;
                DieTime = 0; // This initiates the death sequence.
                MoveWhileDying = true; // Allows it to continue moving during the expiration process.
            }

            base.Update(gameTime);
        }

        // Draw
        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            // Determine if this sprite is drawn yet.
            if (Age < DelayTime)
            {
                return;
            }

            int width = 32;
            int height = 32;

            Rectangle bounds = new Rectangle((int)Position.X, (int)Position.Y, width, height);

            Vector2 origin;

            float alpha = 1.0f;
            
            if (DieTime >= 0)
            {
                alpha = 1.0f - Math.Min(DieTime / DeathTime, 1.0f);
            }

            SpriteDefinition powerupTexture = Tools.GetPowerupTypeTexture(PowerupType);

            if (powerupTexture != null)
            {
                Color color = new Color(Color.White, alpha);

                origin = new Vector2(powerupTexture.Bounds.Width / 2, powerupTexture.Bounds.Height / 2);

                spriteBatch.Draw(Globals.SpriteSheet.Texture,
                                 bounds,
                                 powerupTexture.Bounds,
                                 color,
                                 Rotation,
                                 origin,
                                 SpriteEffects.None,
                                 0);
            }
            else
            {
                Color color = new Color(Tools.GetPowerupTypeColor(PowerupType), alpha);

                origin = new Vector2(0.5f, 0.5f);

                spriteBatch.Draw(Globals.WhiteDotTexture,
                                 bounds,
                                 null,
                                 color,
                                 Rotation,
                                 origin,
                                 SpriteEffects.None,
                                 0);
            }
        }
    }

    /// <summary>
    /// A missile that tracks and destroys enemies.
    /// </summary>
    public class MissileSprite : Sprite
    {
        Vector2 interceptPosition;
        Vector2 goalVelocity;
        Vector2 acceleration;
        float fuelTime;
        float ignitionTime;
        bool outOfFuel;
        public bool enginesOn;
        public bool EnginesWereOn;
        float lastAge;
        float lastIgnitionTime;
        Cue effect;
        
        public SmokeTrailSprite smokeTrail;

        public MissileSprite(MissileSaveData saveData)
            : base(saveData.SpriteData)
        {
            interceptPosition = saveData.InterceptPosition.AsVector2();
            goalVelocity = saveData.GoalVelocity.AsVector2();
            acceleration = saveData.Acceleration.AsVector2();
            fuelTime = saveData.FuelTime;
            ignitionTime = saveData.IgnitionTime;
            outOfFuel = saveData.OutOfFuel;
            enginesOn = saveData.EnginesOn;
   
        }

        public MissileSaveData GetSaveData()
        {
            MissileSaveData saveData = new MissileSaveData();

            saveData.SpriteData = base.GetSaveData();

            saveData.InterceptPosition = Vector2SaveData.FromVector2(interceptPosition);
            saveData.GoalVelocity = Vector2SaveData.FromVector2(goalVelocity);
            saveData.Acceleration = Vector2SaveData.FromVector2(acceleration);
            saveData.FuelTime = fuelTime;
            saveData.IgnitionTime = ignitionTime;
            saveData.OutOfFuel = outOfFuel;
            saveData.EnginesOn = enginesOn;
            
            return saveData;
        }
        
        /// <summary>
        /// Plays the missile launch sound.
        /// </summary>
        public void PlayRocketLaunchSound()
        {
            // Play the missile launch sound
            effect = Globals.SoundManager.GetCue("rocket_launch");
            Globals.SoundManager.PlaySound(effect); 
        }

        /// <summary>
        /// Stops the missile launch sound, if it's playing.
        /// </summary>
        public void StopRocketLaunchSound()
        {
            Globals.SoundManager.StopSound(effect);
        }

        /// <summary>
        /// Plays the missile tracking sound.
        /// </summary>
        public void PlayTrackingSound()
        {
            Globals.SoundManager.PlaySound("tracking_beep");
        }
        
        /// <summary>
        /// Makes the missile expire.
        /// </summary>
        protected override void SetFree(bool value)
        {
            if (Free == value)
            {
                return;
            }

            base.SetFree (value);

            if (Free)
            {
                ClearTarget(false);
            }
        }

        private void ClearTarget(bool moveWhileDying)
        {
            HasTarget = false;

            if (Target != null)
            {
                Target.Targeted = false;
                Target = null;
            }

            if (smokeTrail != null)
            {
                smokeTrail.DeathTime = 5.0f;
                smokeTrail.DieTime = 0;
                smokeTrail = null;
            }

            DieTime = 0; // This initiates the death sequence.
            DeathTime = 5.0f;
            MoveWhileDying = moveWhileDying; // Allows it to continue moving during the expiration process.

            StopRocketLaunchSound();
        }

        public MissileSprite()
        {
        }

        /// <summary>
        /// Initializes the MissileSprite.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Determine the velocity using the angle and speed
            Vector2 velocity = new Vector2(0, -1);
            velocity = Vector2.Transform(velocity, Matrix.CreateRotationZ(Globals.State.MissileLaunchAngle));

            // Set the position
            Position = Constants.ScreenCenter;
            Position.Y -= 0.01f; // Fixes a bug that puts round off errors into the table.

            // Further alignment
            Velocity = velocity * Constants.MissileLaunchSpeed;

            Rotation = (float)Math.Atan(velocity.Y / velocity.X);

            if (velocity.X < 0)
            {
                Rotation += MathHelper.ToRadians(180);
            }
            
            interceptPosition = Vector2.Zero;

            Gravity = true;

            DeathTime = 16.0f;

            ignitionTime = -1.0f;

            outOfFuel = false;
            enginesOn = false;
            fuelTime = 0.0f;

            HasTarget = false;

            if (effect != null)
            {
                effect.Dispose();
            }
            effect = null;
        }

        public void RestoreState()
        {
            if (enginesOn)
            {
                // Assign a smoke trail sprite
                Globals.ProjectileManager.AssignSmokeTrail(this);

                // Load a sound effect for the rocket sound.
                PlayRocketLaunchSound();
            }
        }

        private void ChaseTarget()
        {
            if (Target == null)
            {
                return;
            }

            // Check to see if the target is gone or dying.
            if (Target.Free || Target.DieTime >= 0)
            {
                enginesOn = false;
                ClearTarget(true);
                return;
            }

            Vector2 targetVelocity = Target.Velocity;
            Vector2 targetPosition = Target.Position;

            // Find the predictive interception point
            Vector2 relativeVelocity = targetVelocity - Velocity;
            Vector2 relativePosition = targetPosition - Position;

            // Approximate the time required to intercept
            float t = relativePosition.Length() / relativeVelocity.Length();

            // Set the final intercept position
            interceptPosition = targetPosition + (targetVelocity * t);

            // Determine the angle of the intercept vector
            Vector2 interceptVelocity = interceptPosition - Position;

            float angle = (float)Math.Atan2(interceptVelocity.Y, interceptVelocity.X);

            // Determine the vector relative to the turning angle
            goalVelocity = new Vector2(
                (float)Math.Cos(angle),
                (float)Math.Sin(angle));

            goalVelocity.Normalize();

            goalVelocity *= 300.0f;



            // Rotate toward the intercept vector
            interceptVelocity = goalVelocity - Velocity;

            angle = (float)Math.Atan2(interceptVelocity.Y, interceptVelocity.X);

            float relativeAngle = Tools.WrapAngle(angle - Rotation);

            // Alter the current angle to face the goal angle
            if (relativeAngle > 0.1f)
            {
                Rotation += (MathHelper.ToRadians(145)) * Globals.ElapsedTime;
            }
            else if (relativeAngle < -0.1f)
            {
                Rotation -= (MathHelper.ToRadians(145)) * Globals.ElapsedTime;
            }

            // Align the final acceleration
            acceleration = new Vector2((float)Math.Cos(Rotation), (float)Math.Sin(Rotation));
            acceleration.Normalize();
            acceleration *= Constants.MissileAcceleration;

            // Accelerate the missile
            Velocity += acceleration * Globals.ElapsedTime;

            // Keep velocity at a certain speed
            if (Velocity.Length() > Constants.MissileMaxSpeed)
            {
                Velocity.Normalize();
                Velocity *= Constants.MissileMaxSpeed;
            }
        }

        // Update
        public override void Update(GameTime gameTime)
        {
            EnginesWereOn = enginesOn;

            // Record the age before updating
            lastAge = Age;
            lastIgnitionTime = ignitionTime;

            // Age the missile
            Age += Globals.ElapsedTime;

            // Age the ignition time of the missile
            ignitionTime += Globals.ElapsedTime;

            if (enginesOn)
            {
                fuelTime += Globals.ElapsedTime;
            }

            if (Age >= 1.0f && Target == null && !outOfFuel)
            {
                // Projectiles are now fired by a player
                Sprite target = Globals.Game.FindClosestEnemyTarget(OwningPlayer.Target.Position, 9999999.0f);

                // If we found a target...
                if (target != null)
                {
                    Target = target;
                    target.Targeted = true;
                    HasTarget = true;

                    // Play a tracking sound
                    PlayTrackingSound();

                    // Determine when to ignite the engines
                    if (lastAge < 1.0f)
                    {
                        // Ignite after a full second
                        ignitionTime = 0;
                    }
                    else
                    {
                        ignitionTime = 0.8f;
                    }
                }
            }

            if (HasTarget && ignitionTime >= 1.0f && !enginesOn)
            {
                // Assign a smoke trail sprite
                Globals.ProjectileManager.AssignSmokeTrail(this);

                // Load a sound effect for the rocket sound.
                PlayRocketLaunchSound();

                enginesOn = true;
            }

            if (enginesOn)
            {
                if (fuelTime >= 4.25f)
                {
                    // Level off the sound and turn it off
                    StopRocketLaunchSound();
                }

                if (fuelTime >= Constants.MissileFuelTime)
                {
                    // Kill the engines
                    outOfFuel = true;
                    enginesOn = false;
                    ClearTarget(true);
                }
                else
                {
                    // Chase Target
                    if (HasTarget && enginesOn)
                    {
                        ChaseTarget();
                    }
                }
            }

            base.Update(gameTime);

            // Now that we have updated the position of the missile see if it is free
            // but still on screen -> in that case self-detonate.
            if (Free && !Offscreen)
            {
                Globals.Game.SpawnExplosion(Position, false);
            }

            // Update the missile's smoke trail if it has one
            if (smokeTrail != null)
            {
                smokeTrail.Age = Age;
                smokeTrail.Position = Position;
                smokeTrail.Rotation = Rotation;
                smokeTrail.FuelTime = fuelTime;
                smokeTrail.EnginesOn = enginesOn;
                smokeTrail.IgnitionTime = ignitionTime;
            }
        }

        // Draw
        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition projectileTexture)
        {
            int width = projectileTexture.Bounds.Width;
            int height = projectileTexture.Bounds.Height;

            Vector2 origin = new Vector2(width/2, height/2);

            width = 20;
            height = 4;

            Rectangle bounds = new Rectangle((int)Math.Round(Position.X, 0),
                                             (int)Math.Round(Position.Y, 0),
                                             width,
                                             height);

            spriteBatch.Draw(Globals.SpriteSheet.Texture,
                             bounds,
                             projectileTexture.Bounds,
                             Color.White,
                             Rotation,
                             origin,
                             SpriteEffects.None,
                             0);
        }
    }
}
