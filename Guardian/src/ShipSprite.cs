using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AlvaVio.Sprites;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Guardian
{
    public class ShipSprite : Sprite
    {
        // Attributes
        List<Vector2> waypoints;
        int currentWaypoint;
        ShipState state;
        Cue effect;
        float lastFireTime;

        // Construction
        public ShipSprite()
        {
            // Create a list of waypoints
            waypoints = new List<Vector2>();
        }

        // Load and save from serialized form
        public void SetSaveData(ShipSaveData saveData)
        {
            SetSaveData(saveData.SpriteData);

            // Convert waypoints
            waypoints.Clear();
            foreach (Vector2SaveData v in saveData.Waypoints)
            {
                waypoints.Add(v.AsVector2());
            }

            currentWaypoint = saveData.CurrentWaypoint;
            state = saveData.State;

            // Make sure waypoint list was properly restored
            if (waypoints == null)
            {
                waypoints = new List<Vector2>();
            }
        }

        public ShipSaveData GetSaveData()
        {
            ShipSaveData shipData = new ShipSaveData();

            shipData.SpriteData = base.GetSaveData();

            // Convert waypoints
            shipData.Waypoints = new List<Vector2SaveData>();
            foreach (Vector2 v in waypoints)
            {
                shipData.Waypoints.Add(Vector2SaveData.FromVector2(v));
            }

            shipData.CurrentWaypoint = currentWaypoint;
            shipData.State = state;

            return shipData;
        }

        // Initialization
        public override void Initialize()
        {
            // Call base class version
            base.Initialize();

            // Generate the ship's waypoints
            GenerateWaypoints();

            // Place the ship at its starting position
            Position = waypoints[0];
            currentWaypoint = 1;

            // Initialize the ship's state
            state = ShipState.Attack;
            lastFireTime = 0.0f;

            // Set the ship's death time
            DeathTime = Constants.ShipDeathTime;

            // Stop any playing ship sound
            StopShipSound();
            PlayShipSound();
        }

        // Causes a ship to free itself up
        public void Reset()
        {
            Free = true;
        }

        public void PlayShipSound()
        {
            effect = Globals.SoundManager.GetCue("ship3");
            Globals.SoundManager.PlaySound(effect);
        }

        public void StopShipSound()
        {
            if (effect != null)
            {
                Globals.SoundManager.StopSound(effect);
            }
            effect = null;
        }

        // Generates the ship's waypoints
        private void GenerateWaypoints()
        {
            // Initialize the list
            waypoints.Clear();

            // Generate the location where the ship enters the screen.
            Vector2 pt1 = Tools.GetRandomStartingPosition(132);
            waypoints.Add(pt1);

            // See where they want the ship to go
            Vector2 pt0 = Vector2.Zero;

            for (int i = 0; i < Constants.ShipWaypointCount; i++)
            {
                Vector2 pt2 = Tools.GetRandomWaypointPosition(pt0, pt1, 175, 25);
                waypoints.Add(pt2);
                pt0 = pt1;
                pt1 = pt2;
            }

            pt1 = Tools.GetRandomEndingPosition(pt1);
            waypoints.Add(pt1);
        }

        // Updates the ship's state
        public override void Update(GameTime gameTime)
        {
            // Point at the center of the planet
            PointAt(Constants.ScreenCenter, (float)Math.PI / 2.0f);

            base.Update(gameTime);

            // If the sprite is not in use, don't update
            if (Free || DieTime >= 0.0f)
            {
                // Stop the ship sound
                StopShipSound();

                return;
            }

            // Add the time to the ship's age
            Age += Globals.ElapsedTime;

            // Check the waypoint to be sure it's valid
            if (currentWaypoint >= 0 && currentWaypoint < waypoints.Count)
            {
                // Get the current waypoint
                Vector2 ptWaypoint = waypoints[currentWaypoint];

                // Generate the ship's movement direction
                Velocity = ptWaypoint - Position;

                // Normalize it
                Velocity.Normalize();

                // Apply the ship's movement speed
                Velocity *= Globals.State.ShipMoveSpeed;

                // Check the distance remaining in this trip
                if ((ptWaypoint - Position).Length() < 2.0f)
                {
                    // Move on to the next waypoint
                    currentWaypoint++;
                }
            }

            // Update the ship's position
            Position += Velocity * Globals.ElapsedTime;

            // Generate new projectiles based on the ship's state
            switch (state)
            {
                case ShipState.Attack:
                    // Make sure the firing delay has passed and that the ship is on screen and the game hasn't ended
                    if (Age >= Constants.ShipInitialFireTime && Globals.State.GameOver == false)
                    {
                        // Add time to the last fire time
                        lastFireTime += Globals.ElapsedTime;

                        // If it is time to fire
                        if (lastFireTime >= Globals.State.ShipFireInterval)
                        {
                            // If the ship is off-screen, don't fire
                            if (Position.X <= Globals.TitleSafeArea.Left || Position.X >= Globals.TitleSafeArea.Right ||
                                Position.Y <= Globals.TitleSafeArea.Top || Position.Y >= Globals.TitleSafeArea.Bottom)
                            {
                                lastFireTime = 0.0f;
                                break;
                            }

                            // Make the ship fire at the planet
                            Globals.Game.SpawnEnemyProjectile(Position, Constants.PlanetPosition, 100.0f);

                            // Reset the time
                            lastFireTime = 0.0f;
                        }
                    }

                    break;

                case ShipState.Evade:

                    break;
            }
        }

        // Draws the sprite
        public void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            // If the sprite is not in use, don't draw
            if (Free)
            {
                return;
            }

            // Call base class version
            base.Draw(spriteBatch, texture);
        }
    }
}
