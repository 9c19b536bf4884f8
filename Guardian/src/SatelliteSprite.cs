/*
 * The defence satellite that orbits the planet and fires every player's primary shots. Launch
 * raises it from the planet to its full orbit, it circles the planet at the difficulty's orbit
 * speed unless Stop holds it, and each player's gun turns toward that player's cursor as it draws.
 * Struck (DeadTime set to 0), it waits and relaunches invulnerable for a while. Once the game is
 * over, or when the tutorial calls Crash, it falls to the surface and explodes, which starts the
 * planet's death; outside the tutorial the game moves on to high-score entry when that has run.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    public class SatelliteSprite : DrawableGameComponent
    {
        #region Fields

        public Vector2 Position;
        public float Rotation, Scale;
        /// <summary>
        /// Place on the orbit in degrees: 0 is right of the planet, 90 below it, 270 above it.
        /// </summary>
        public float Angle;
        public float OrbitDistance;
        /// <summary>
        /// Seconds since the satellite was destroyed, or below 0 while it is alive.
        /// </summary>
        public float DeadTime;
        /// <summary>
        /// Seconds since a relaunch while invulnerable, or below 0 otherwise.
        /// </summary>
        public float InvulnerableTime;
        public bool Launching;
        public bool Crashing;
        public bool Stop;
        public bool Free;

        // The players' cursors, in the order of Globals.TargetTexture
        public Vector2 TargetPositionGreen;
        public Vector2 TargetPositionBlue;
        public Vector2 TargetPositionYellow;
        public Vector2 TargetPositionRed;

        SpriteDefinition satelliteTexture;
        List<SpriteDefinition> gunTexture = new List<SpriteDefinition>();

        public SpriteBatch ExternalSpriteBatch { get; set; }

        /// <summary>
        /// Speed along the orbit, in pixels a second.
        /// </summary>
        public float ForwardSpeed
        {
            get
            {
                if (Stop || DeadTime >= 0f)
                {
                    return 0f;
                }
                return MathHelper.ToRadians(Constants.SatelliteOrbitSpeed) * OrbitDistance;
            }
        }

        #endregion

        #region Construction

        public SatelliteSprite(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            Reset();
        }

        protected override void LoadContent()
        {
            satelliteTexture = Globals.SpriteSheet["Satellite"];
            gunTexture.Add(Globals.SpriteSheet["SatelliteGunGreen"]);
            gunTexture.Add(Globals.SpriteSheet["SatelliteGunBlue"]);
            gunTexture.Add(Globals.SpriteSheet["SatelliteGunYellow"]);
            gunTexture.Add(Globals.SpriteSheet["SatelliteGunRed"]);

            base.LoadContent();
        }

        public void Reset()
        {
            Free = false;
            Stop = false;
            Launching = false;
            Crashing = false;
            DeadTime = -1f;
            InvulnerableTime = -1f;
            Angle = 0f;
            Scale = 1f;
            OrbitDistance = Constants.SatelliteOrbitDistanceLaunch;
            UpdatePosition();
        }

        #endregion

        #region Save data

        public SatelliteSaveData GetSaveData()
        {
            SatelliteSaveData saveData = new SatelliteSaveData();

            saveData.Position = Vector2SaveData.FromVector2(Position);
            saveData.Rotation = Rotation;
            saveData.Scale = Scale;
            saveData.Angle = Angle;
            saveData.OrbitDistance = OrbitDistance;
            saveData.DeadTime = DeadTime;
            saveData.InvulnerableTime = InvulnerableTime;
            saveData.Launching = Launching;
            saveData.Crashing = Crashing;

            return saveData;
        }

        public void SetSaveData(SatelliteSaveData saveData)
        {
            Position = saveData.Position.AsVector2();
            Rotation = saveData.Rotation;
            Scale = saveData.Scale;
            Angle = saveData.Angle;
            OrbitDistance = saveData.OrbitDistance;
            DeadTime = saveData.DeadTime;
            InvulnerableTime = saveData.InvulnerableTime;
            Launching = saveData.Launching;
            Crashing = saveData.Crashing;

            Free = false;
            Stop = false;
        }

        #endregion

        #region Orbit

        /// <summary>
        /// Starts the satellite's rise from the planet to its full orbit.
        /// </summary>
        public void Launch()
        {
            OrbitDistance = Constants.SatelliteOrbitDistanceLaunch;
            Launching = true;
            Crashing = false;
            DeadTime = -1f;

            // A new satellite ends any planet death left by the last crash
            Globals.State.PlanetDieTime = -1f;
            Globals.State.DeathSequenceOver = false;

            Globals.SoundManager.PlayLaunchSound();
            UpdatePosition();
        }

        /// <summary>
        /// Puts the satellite at its full orbit at once.
        /// </summary>
        public void LaunchMax()
        {
            OrbitDistance = Constants.SatelliteOrbitDistanceMax;
            Launching = false;
            UpdatePosition();
        }

        /// <summary>
        /// Brings the satellite down to the surface, where it explodes and the planet dies.
        /// </summary>
        public void Crash()
        {
            Crashing = true;
            Launching = false;
            Stop = false;

            // A satellite that is already destroyed has no way left to fall
            if (DeadTime >= 0f)
            {
                OrbitDistance = Constants.SatelliteOrbitDistanceCrash;
            }
        }

        private void Explode()
        {
            Crashing = false;
            DeadTime = 0f;

            Globals.Game.SpawnFinalExplosion();

            // Start the planet's death sequence
            Globals.State.PlanetDieTime = 0f;
            Globals.State.DeathSequenceOver = true;
        }

        private void UpdatePosition()
        {
            float radians = MathHelper.ToRadians(Angle);

            Position = Constants.PlanetPosition +
                new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians)) * OrbitDistance;

            // Face along the orbit
            Rotation = radians + MathHelper.PiOver2;
        }

        #endregion

        #region Update and draw

        public override void Update(GameTime gameTime)
        {
            if (Free)
            {
                return;
            }

            // Once the game is lost the satellite comes down, and when the planet has died the
            // game goes on to the high scores
            if (Globals.State.GameOver && !Tools.IsTutorialState())
            {
                if (!Crashing && !Globals.State.DeathSequenceOver)
                {
                    Crash();
                }
                else if (Globals.State.DeathSequenceOver && Globals.State.PlanetDieTime >= Constants.PlanetDeathTime)
                {
                    Globals.Game.SetGameState(GameState.HighScoreEntry);
                    return;
                }
            }

            if (InvulnerableTime >= 0f)
            {
                InvulnerableTime += Globals.ElapsedTime;
                if (InvulnerableTime >= Constants.SatelliteInvulnerableWait)
                {
                    InvulnerableTime = -1f;
                }
            }

            // Relaunch after a death, unless the satellite is coming down or the planet is dying
            if (DeadTime >= 0f)
            {
                DeadTime += Globals.ElapsedTime;
                if (DeadTime >= Constants.SatelliteDeathWait && !Crashing && !Globals.State.DeathSequenceOver)
                {
                    Launch();
                    InvulnerableTime = 0f;
                }
            }

            if (Launching)
            {
                OrbitDistance += Constants.SatelliteLaunchSpeed * Globals.ElapsedTime;
                if (OrbitDistance >= Constants.SatelliteOrbitDistanceMax)
                {
                    OrbitDistance = Constants.SatelliteOrbitDistanceMax;
                    Launching = false;
                }
            }
            else if (Crashing)
            {
                OrbitDistance -= Constants.SatelliteCrashSpeed * Globals.ElapsedTime;
                if (OrbitDistance <= Constants.SatelliteOrbitDistanceCrash)
                {
                    OrbitDistance = Constants.SatelliteOrbitDistanceCrash;
                    Explode();
                }
            }

            if (!Stop)
            {
                Angle += Constants.SatelliteOrbitSpeed * Globals.ElapsedTime;
                if (Angle >= 360f)
                {
                    Angle -= 360f;
                }
            }

            UpdatePosition();

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws into ExternalSpriteBatch, inside the caller's Begin and End.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Free || DeadTime >= 0f)
            {
                return;
            }

            Color color = Color.White;

            // Blink while invulnerable
            if (InvulnerableTime >= 0f && ((int)(InvulnerableTime * 8f) % 2) == 1)
            {
                color = new Color(1f, 1f, 1f, 0.35f);
            }

            // Each player's gun turns toward that player's cursor
            Vector2[] targets = new Vector2[] { TargetPositionGreen, TargetPositionBlue,
                TargetPositionYellow, TargetPositionRed };
            int count = Math.Min(Globals.PlayerManager.Players.Count, gunTexture.Count);

            for (int i = 0; i < count; i++)
            {
                Vector2 diff = targets[i] - Position;
                float rotation = (float)Math.Atan2(diff.Y, diff.X);
                SpriteDefinition gun = gunTexture[i];

                ExternalSpriteBatch.Draw(Globals.SpriteSheet.Texture, Position, gun.Bounds, color,
                    rotation, new Vector2(0, gun.Bounds.Height / 2), Scale, SpriteEffects.None, 0);
            }

            Vector2 origin = new Vector2(satelliteTexture.Bounds.Width / 2, satelliteTexture.Bounds.Height / 2);

            ExternalSpriteBatch.Draw(Globals.SpriteSheet.Texture, Position, satelliteTexture.Bounds, color,
                Rotation, origin, Scale, SpriteEffects.None, 0);

            base.Draw(gameTime);
        }

        #endregion
    }
}
