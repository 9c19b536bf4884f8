using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using System.Collections.Generic;
using AlvaVio.Sprites;

namespace Guardian
{
    /// <summary>
    /// Tools contains some utility functions for things that aren't specific enough to the
    /// game to be added as extension methods to some built-in class, but it's general enough
    /// to be used in several classes.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Determines whether the current game state is one in which the logo is an
        /// acceptable state.
        /// </summary>
        /// <returns>True if we're in a logo state; false otherwise.</returns>
        public static bool IsLogoState()
        {
            bool isLogo = (Globals.State.State == GameState.StartLogoScreen) ||
                (Globals.State.State == GameState.LogoScreen) ||
                (Globals.State.State == GameState.LogoTransition);

            return isLogo;
        }

        /// <summary>
        /// Determines whether the current game state is one in which the star planet
        /// is rotating.
        /// </summary>
        /// <returns>True if the star planet is rotating; false otherwise.</returns>
        public static bool RotatePlanetState()
        {
            // Rotate while in the tutorial, but not in the "finishing the wave" states
            if ((Globals.State.State == GameState.Tutorial ||
                Globals.State.State == GameState.TutorialWait ||
                Globals.State.State == GameState.TutorialTransitionDelay) &&
                (Globals.TutorialState.TutorialState == TutorialGameState.Final4 ||
                Globals.TutorialState.TutorialState == TutorialGameState.Menu))
            {
                return true;
            }

            if (Globals.State.State == GameState.MainMenu)
            {
                return true;
            }

            if (Globals.TutorialState.TutorialMode)
            {
                return Globals.TutorialState.TutorialState == TutorialGameState.Welcome;
            }

            return !Tools.IsPlayingState();
        }

        /// <summary>
        /// Returns true if the current game state should be drawn already-crumbling in such
        /// a way that it can be updated with no visual disturbance.
        /// </summary>
        /// <returns>True if the planet is crumbling; false otherwise.</returns>
        public static bool ShouldUpdateCraters()
        {
            bool shouldUpdate = false;

            if (Tools.IsPlayingState())
            {
                shouldUpdate = true;
            }
            else if (Globals.State.State == GameState.Tutorial ||
                Globals.State.State == GameState.TutorialWait)
            {
                if (Globals.TutorialState.TutorialState == TutorialGameState.AsteroidDamage ||
                    Globals.TutorialState.TutorialState == TutorialGameState.DestroyPlanet)
                {
                    shouldUpdate = true;
                }
            }

            return shouldUpdate;
        }

        /// <summary>
        /// Determines whether the current state has the game paused or in the process
        /// of unpausing.
        /// </summary>
        /// <returns>True if the game is (or is close to being) paused; false otherwise.</returns>
        public static bool IsPausedState()
        {
            return Globals.State.State == GameState.Paused || Globals.State.State == GameState.PauseOptionsMenu;
        }

        public static bool IsGameUpdateState()
        {
            return Globals.State.State == GameState.Playing ||
                Globals.State.State == GameState.NextWaveWait ||
                Globals.State.State == GameState.NextWaveStart ||
                Globals.State.State == GameState.NextWaveStart2 ||
                Globals.State.State == GameState.WaveTransitionWait ||
                Globals.State.State == GameState.Tutorial ||
                Globals.State.State == GameState.TutorialTransition ||
                Globals.State.State == GameState.TutorialTransitionDelay ||
                Globals.State.State == GameState.TutorialWait;
        }

        public static bool IsTutorialState()
        {
            if (!Globals.TutorialState.TutorialMode)
            {
                return false;
            }

            return Globals.State.State == GameState.Tutorial ||
                Globals.State.State == GameState.TutorialTransition ||
                Globals.State.State == GameState.TutorialTransitionDelay ||
                Globals.State.State == GameState.TutorialWait ||
                Globals.State.State == GameState.Resume ||
                Globals.State.State == GameState.Wait ||
                Globals.State.State == GameState.Paused ||
                Globals.State.State == GameState.PauseOptionsMenu ||
                Globals.State.State == GameState.Disconnect ||
                Globals.State.State == GameState.ControlsDisplay ||
                Globals.State.State == GameState.SetHudPosition ||
                Globals.State.State == GameState.QuitPrompt;
        }

        public static bool IsPlayingState()
        {
            if (Globals.TutorialState.TutorialMode)
            {
                return false;
            }

            return Globals.State.State == GameState.Playing ||
                Globals.State.State == GameState.NextWaveStart ||
                Globals.State.State == GameState.NextWaveStart2 ||
                Globals.State.State == GameState.NextWaveWait ||
                Globals.State.State == GameState.WaveTransitionWait ||
                Globals.State.State == GameState.WaveTransition ||
                Globals.State.State == GameState.HighScoreEntry2 ||
                Globals.State.State == GameState.Resume ||
                Globals.State.State == GameState.Wait ||
                Globals.State.State == GameState.Paused ||
                Globals.State.State == GameState.PauseOptionsMenu ||
                Globals.State.State == GameState.Disconnect ||
                Globals.State.State == GameState.ControlsDisplay ||
                Globals.State.State == GameState.SetHudPosition ||
                Globals.State.State == GameState.QuitPrompt ||
                (Globals.State.State == GameState.NoPurchaseAllowed && Globals.State.LastState == GameState.Paused);
        }

        public static bool IsMenuState()
        {
            return Globals.State.State == GameState.MainMenu ||
                Globals.State.State == GameState.OptionsMenu ||
                Globals.State.State == GameState.HowToPlayMenu ||
                Globals.State.State == GameState.Paused ||
                Globals.State.State == GameState.PauseOptionsMenu ||
                Globals.State.State == GameState.StartDifficulty ||
                Globals.State.State == GameState.QuickStartHelp ||
                Globals.State.State == GameState.SelectGameMode ||
                Globals.State.State == GameState.SelectContinueMode;
        }

        public static bool IsMainMenuState()
        {
            return Globals.State.State == GameState.MainMenu ||
                Globals.State.State == GameState.OptionsMenu ||
#if !XBOX
                Globals.State.State == GameState.HelpDisplay ||
#endif
                Globals.State.State == GameState.HighScoreDisplay ||
                Globals.State.State == GameState.HowToPlayMenu;
        }

        public static Vector2 GetRandomScreenPosition()
        {
            return new Vector2(
                        (float)Globals.RandomNumber.Next(
                            Globals.TitleSafeArea.Left + 16,
                            Globals.TitleSafeArea.Right - 16),
                        (float)Globals.RandomNumber.Next(
                            Globals.TitleSafeArea.Top + 16,
                            Globals.TitleSafeArea.Bottom - 16));
        }

        /// <summary>
        /// Provides a random location on one of the four screen edges to use as a starting
        /// position for enemies.
        /// </summary>
        /// <returns>Starting position for an object.</returns>
        public static Vector2 GetRandomStartingPosition()
        {
            return GetRandomStartingPosition(0);
        }

        public static Vector2 GetRandomStartingPosition(int margin)
        {
            // Pick a random edge for the enemy to come from.
            ScreenSide edge = (ScreenSide)Globals.RandomNumber.Next(0, 4);

            Vector2 position;
            switch (edge)
            {
                case ScreenSide.Top:
                    // Choose a random spot on the top edge of the screen.
                    position = new Vector2(
                        (float)Globals.RandomNumber.Next(margin, (int)Constants.ScreenSize.X - margin),
                        0);
                    break;

                case ScreenSide.Bottom:
                    // Choose a random spot on the bottom edge of the screen.
                    position = new Vector2(
                        (float)Globals.RandomNumber.Next(margin, (int)Constants.ScreenSize.X - margin),
                        Constants.ScreenSize.Y - 1);
                    break;

                case ScreenSide.Left:
                    // Choose a random spot on the left edge of the screen.
                    position = new Vector2(
                        0,
                        (float)Globals.RandomNumber.Next(margin, (int)Constants.ScreenSize.Y - margin));
                    break;

                case ScreenSide.Right:
                    // Choose a random spot on the right edge of the screen.
                    position = new Vector2(
                        Constants.ScreenSize.X - 1,
                        (float)Globals.RandomNumber.Next(margin, (int)Constants.ScreenSize.Y - margin));
                    break;

                default:
                    // Fall back to a random spot on the left edge of the screen.
                    position = new Vector2(
                        0,
                        (float)Globals.RandomNumber.Next(margin, (int)Constants.ScreenSize.Y - margin));
                    break;
            }

            position.X = Math.Min(Math.Max(position.X, 0), Constants.ScreenSize.X - 4);
            position.Y = Math.Min(Math.Max(position.Y, 0), Constants.ScreenSize.Y - 4);

            return position;
        }

        /// <summary>
        /// Finds the closest edge to an arbitrary point.
        /// </summary>
        /// <param name="p">Point</param>
        /// <returns>Coordinates on the closest edge.</returns>
        public static Vector2 FindClosestEdge(Vector2 p)
        {
            // Set up the top edge of the screen, then check the others
            Vector2 closestPosition = new Vector2(p.X, -65f);
            float length = (p - closestPosition).Length();

            Vector2 position = new Vector2(p.X, Constants.ScreenSize.Y + 65f);
            float position_length = (p - position).Length();
            if (position_length < length)
            {
                closestPosition = position;
                length = position_length;
            }

            position = new Vector2(-65f, p.Y);
            position_length = (p - position).Length();
            if (position_length < length)
            {
                closestPosition = position;
                length = position_length;
            }

            position = new Vector2(Constants.ScreenSize.X + 65f, p.Y);
            position_length = (p - position).Length();
            if (position_length < length)
            {
                closestPosition = position;
                length = position_length;
            }

            return closestPosition;
        }

        /// <summary>
        /// Provides a random location that moves on to another waypoint.
        /// </summary>
        /// <returns>Position for an object.</returns>
        public static Vector2 GetRandomWaypointPosition(Vector2 previousWaypoint, Vector2 lastWaypoint, int distance, int distanceVariance)
        {
            // Store this as a random bool to tell us which rotation direction to go in.
            float direction;
            if (Globals.RandomNumber.Next(100) > 50)
            {
                direction = 1f;
            }
            else
            {
                direction = -1f;
            }

            // Get a positional delta from the two waypoints to get an initial direction.
            // If the previous waypoint is zero, then we represent an edge point instead.
            if (previousWaypoint == Vector2.Zero)
            {
                previousWaypoint = Tools.FindClosestEdge(lastWaypoint);
            }
            Vector2 position = lastWaypoint - previousWaypoint;
            distance += Globals.RandomNumber.Next(-distanceVariance / 2, distanceVariance / 2);
            position.Normalize();
            position *= (float)distance;

            // Initial setup for rotation amount.
            float rotation = (float)(Globals.RandomNumber.NextDouble() * MathHelper.ToRadians(25.0f) * direction);
            Vector2 fromPlanet;
            do
            {
                // Invert our direction.
                direction = -direction;

                // Randomly rotate a wide amount.
                position = Vector2.Transform(position, Matrix.CreateRotationZ(rotation));
                rotation += MathHelper.ToRadians(25.0f) * direction;
                fromPlanet = lastWaypoint + position - Constants.PlanetPosition;
            }
            while (fromPlanet.Length() < 250f);
            return lastWaypoint + position;
        }

        public static Vector2 GetRandomEndingPosition(Vector2 lastWaypoint)
        {
            return FindClosestEdge(lastWaypoint);
        }

        /// <summary>
        /// Normalizes an angle to be between -180 and 180 degrees
        /// </summary>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>
        /// The angle normalized between -180 and 180 degress.
        /// </returns>
        public static float WrapAngleDegrees(float degrees)
        {
            while (degrees < -180)
                degrees += 360;
            while (degrees > 180)
                degrees -= 360;
            return degrees;
        }

        /// <summary>
        /// Roughly lerps between two angle values. Angle values should be in radians.
        /// </summary>
        public static float LerpAngle(float start, float end, float scale)
        {
            float angle = end - start;

            // If the rotation is out of bounds, use our inverted lerp calculation.
            if (angle > MathHelper.Pi)
            {
                return MathHelper.WrapAngle(start - (MathHelper.TwoPi - angle) * scale);
            }
            else if (angle < -MathHelper.Pi)
            {
                return MathHelper.WrapAngle(start - (-MathHelper.TwoPi - angle) * scale);
            }
            else
            {
                return start + (angle * scale);
            }

        }

        /// <summary>
        /// Wraps an angle in radians to be between -Pi and Pi.
        /// </summary>
        public static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            return radians;
        }

        public static GameDifficulty DifficultyFromGameState(GameState state)
        {
            switch (state)
            {
                case GameState.StartEasy: return GameDifficulty.Easy;
                case GameState.StartNormal: return GameDifficulty.Normal;
                case GameState.StartHard: return GameDifficulty.Hard;
                case GameState.StartLegendary: return GameDifficulty.Legendary;
                default:
                    return GameDifficulty.Normal;
            }
        }

        public static SpriteDefinition GetPowerupTypeTexture(PowerupType powerupType)
        {
            switch (powerupType)
            {
                case PowerupType.Shield:
                    return Globals.IconShield;
                case PowerupType.LaserCanon:
                    return Globals.IconLaserCanon;
                case PowerupType.PlasmaCanon:
                    return Globals.IconPlasmaCanon;
                case PowerupType.RailGun:
                    return Globals.IconRailGun;
                case PowerupType.Missile:
                    return Globals.IconMissile;
                case PowerupType.NuclearMissile:
                    return Globals.IconNuclearMissile;
                case PowerupType.ShockWave:
                    return Globals.IconBigGun;
                case PowerupType.Drones:
                    return null;
                case PowerupType.EscapePod:
                    return Globals.EscapePodTexture;
                case PowerupType.PrimaryEnergy:
                    return Globals.IconPrimaryPower;
                case PowerupType.PrimaryChargeRate:
                    return Globals.IconPrimaryRate;
                case PowerupType.PrimaryMaxEnergy:
                    return Globals.IconPrimaryMax;
                case PowerupType.ShieldEnergy:
                    return Globals.IconShieldPower;
                case PowerupType.ShieldChargeRate:
                    return Globals.IconShieldRate;
                case PowerupType.ShieldMaxEnergy:
                    return Globals.IconShieldMax;
                default:
                    return null;
            }
        }

        public static Color GetPowerupTypeColor(PowerupType powerupType)
        {
            Color color = Color.White;
            color = Color.Magenta;
            return color;
        }

        public static string GetPowerupString(PowerupType powerupType)
        {
            string[] types = new string[]
            {
                "Laser Canon",
                "Missile",
                "Nuclear Missile",
                "BG4143",
                "Flak Canon",
                "Rail Gun",
                "Plasma Canon",
                "Drones",
                "Lightning Gun",
                "Escape Pod",
                "Shield",
                "Shield Energy",
                "Shield Charge Rate",
                "Shield Max Energy",
                "Primary Energy",
                "Primary Charge Rate",
                "Primary Max Energy",
            };

            return types[(int)powerupType];
        }

        /// <summary>
        /// Determines whether or not a line intersects a circle.
        /// </summary>
        /// <param name="circlePosition">Center point of the circle.</param>
        /// <param name="radius">Radius of the circle</param>
        /// <param name="p1">First point of the line.</param>
        /// <param name="p2">Second point of the line.</param>
        /// <returns>True if the line intersects the circle, false otherwise.</returns>
        public static bool LineCircleIntersect(Vector2 circlePosition, float radius, Vector2 p1, Vector2 p2)
        {
            Vector2 distance = p2 - p1;
            Vector2 difference = circlePosition - p1;
            float relation = Vector2.Dot(difference, distance) / distance.LengthSquared();

            // Clamp the relation to keep it between 0 and 1
            relation = MathHelper.Clamp(relation, 0f, 1f);

            Vector2 intersectionVector = p1 + relation * distance;
            Vector2 closestDifference = circlePosition - intersectionVector;

            // Is that a hit?!
            float length = closestDifference.LengthSquared();
            return length <= radius * radius;
        }

        public static bool LineCircleIntersect(Vector2 circlePosition, float radius, Vector2 p1, Vector2 p2, out Vector2 intersection1, out Vector2 intersection2)
        {
            double A = ((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) *
                        (p2.Y - p1.Y));
            double B = 2 * ((p2.X - p1.X) * (p1.X - circlePosition.X) +
                            (p2.Y - p1.Y) * (p1.Y - circlePosition.Y));
            double C = circlePosition.X * circlePosition.X +
                       circlePosition.Y * circlePosition.Y + p1.X * p1.X +
                       p1.Y * p1.Y - 2f *
                       (circlePosition.X * p1.X + circlePosition.Y *
                        p1.Y) - radius * radius;

            double deter = B * B - 4 * A * C;
            double time;
            if (deter == 0d)
            {
                time = -B / (2 * A);
                intersection1 = new Vector2((float)(p1.X + time * (p2.X - p1.X)),
                                   (float)(p1.Y + time * (p2.Y - p1.Y)));
                intersection2 = Vector2.Zero;
            }
            else if (deter > 0)
            {
                time = (-B - Math.Sqrt(B * B - 4 * A * C)) / (2 * A);
                intersection1 = new Vector2((float)(p1.X + time * (p2.X - p1.X)),
                                   (float)(p1.Y + time * (p2.Y - p1.Y)));

                time = (-B + Math.Sqrt(B * B - 4 * A * C)) / (2 * A);
                intersection2 = new Vector2((float)(p1.X + time * (p2.X - p1.X)),
                                   (float)(p1.Y + time * (p2.Y - p1.Y)));
            }
            else
            {
                intersection1 = Vector2.Zero;
                intersection2 = Vector2.Zero;
                return false;
            }

            // A tangent has only the first point; the zero placeholder is no intersection.
            return PointWithinSegment(p1, p2, intersection1)
                || (deter > 0 && PointWithinSegment(p1, p2, intersection2));
        }

        public static bool PointWithinSegment(Vector2 p1, Vector2 p2, Vector2 point)
        {
            if (p1.X <= p2.X)
            {
                if (point.X < p1.X || point.X > p2.X)
                    return false;
            }
            else
            {
                if (point.X < p2.X || point.X > p1.X)
                    return false;
            }
            if (p1.Y <= p2.Y)
            {
                if (point.Y < p1.Y || point.Y > p2.Y)
                    return false;
            }
            else
            {
                if (point.Y < p2.Y || point.Y > p1.Y)
                    return false;
            }

            return true;
        }

        public static int GetDefaultDifficultyIndex()
        {
            // Default to normal in the case of no default signed in user
            if (!Globals.GameOwner.IndexSet)
            {
                return 1;
            }
            SignedInGamer player = Gamer.SignedInGamers[Globals.GameOwner.Index];
            if (player == null)
            {
                return 1;
            }
            switch (player.GameDefaults.GameDifficulty)
            {
                case Microsoft.Xna.Framework.GamerServices.GameDifficulty.Easy: return 0;
                case Microsoft.Xna.Framework.GamerServices.GameDifficulty.Normal: return 1;
                case Microsoft.Xna.Framework.GamerServices.GameDifficulty.Hard: return 2;
            }
            return 1; // Normal
        }


        /// <summary> Run a Game within a Using to ensure its disposed even if an exception occurs. </summary>
        /// <remarks>
        ///     The actual jitting of the generated base Run method will only occur the first time this
        ///     method is executed. That means that any meaningful amout of time measurements should ignore
        ///     the first invokation.
        /// </remarks>
        /// <remarks>
        ///     If the debugger is attached this will not call Run within a Try/Catch, because
        ///     if a game throws an exception during the Run we'll catch it and show you the
        ///     exception screen instead of allowing you to Troubleshoot it.  If you're curious, this is
        ///     because the Xna Framework considers it somehow a 'restartable core exception'.
        /// </remarks>
        /// <typeparam name="T"> Name of the class deriving from base Game class </typeparam>
        public static void Run<T>() where T : Microsoft.Xna.Framework.Game, new()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                using (var game = new T()) 
                {
                    game.Run(); 
                }
            }
            else
            {
                try
                {
                    using (var game = new T())
                    { 
                        game.Run();
                    }
                }
                catch (Exception e)
                {
                    using (var exceptionGame = new ExceptionGame(e))
                    {
                        exceptionGame.Run();
                    }
                }
            }
        }

        #region DeepClone Function
        /// <summary>
        /// Create a deep copy of the object.
        /// </summary>
        /// <returns>Reference to the cloned object</returns>
        public static object DeepClone(object obj)
        {
            // Don't serialize a null object, simply return the default for that object
            if (obj == null)
            {
                return null;
            }

            object objReturn = null;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Serialize the object to get a copy of it
                XmlSerializer serializer = new XmlSerializer(obj.GetType());

                // Serialize
                serializer.Serialize(memoryStream, obj);
                memoryStream.Position = 0;

                // Deserialize to get a new clone
                objReturn = serializer.Deserialize(memoryStream);
            }

            return objReturn;
        }
        #endregion

        #region Difficulty Mapping
        public static int GetHighScoreIndexFromDifficulty(GameDifficulty difficulty)
        {
            return (int)difficulty;
        }

        public static void UpdateControlsFromControllerSet(Player player, ControllerSet value)
        {
            switch (value)
            {
                case ControllerSet.Original:
                    player.Controls = new OriginalControls();
                    break;
                case ControllerSet.Standard:
                    player.Controls = new StandardControls();
                    break;
                case ControllerSet.Set3:
                    player.Controls = new Set3Controls();
                    break;
            }
        }

        public static GameDifficulty GetDifficultyFromString(string difficulty)
        {
            if (difficulty.Equals("Easy"))
                return GameDifficulty.Easy;
            if (difficulty.Equals("Hard"))
                return GameDifficulty.Hard;
            if (difficulty.Equals("Legendary"))
                return GameDifficulty.Legendary;
            else
                return GameDifficulty.Normal;
        }

        public static List<HighScore> GetHighScoresFromDifficulty(GameDifficulty difficulty, GameMode gameMode)
        {
            switch (difficulty)
            {
                case GameDifficulty.Easy:
                    if (gameMode == GameMode.SinglePlayer)
                        return Globals.HighScoresEasy;
                    else
                        return Globals.HighScoresCooperativeEasy;
                case GameDifficulty.Normal:
                    if (gameMode == GameMode.SinglePlayer)
                        return Globals.HighScoresNormal;
                    else
                        return Globals.HighScoresCooperativeNormal;
                case GameDifficulty.Hard:
                    if (gameMode == GameMode.SinglePlayer)
                        return Globals.HighScoresHard;
                    else
                        return Globals.HighScoresCooperativeHard;
                case GameDifficulty.Legendary:
                    if (gameMode == GameMode.SinglePlayer)
                        return Globals.HighScoresLegendary;
                    else
                        return Globals.HighScoresCooperativeLegendary;
            }

            return null;
        }
        #endregion

        #region Text Replacing Function
        /// <summary>
        /// A somewhat dirty solution to replace any markers on intro text with the correct keys
        /// to display to the player.
        /// </summary>
        public static string ReplaceControlText(Player player, string value)
        {
            switch (player.Controls.ControllerSet)
            {
                case ControllerSet.Standard:
                    value = value.Replace("[target_move]", "the Left Thumbstick").
                                 Replace("[fire_primary]", "A or Right Trigger").
                                 Replace("[fire_secondary]", "B or Left Trigger").
                                 Replace("[tractor_beam]", "X").
                                 Replace("[select_primary]", "the Right Shoulder button").
                                 Replace("[select_secondary]", "the Left Shoulder button");
                    break;

                case ControllerSet.Original:
                    value = value.Replace("[target_move]", "the Left Thumbstick").
                                 Replace("[fire_primary]", "A").
                                 Replace("[fire_secondary]", "B or Y Button").
                                 Replace("[tractor_beam]", "X").
                                 Replace("[select_primary]", "the Right Trigger").
                                 Replace("[select_secondary]", "the Left Trigger");
                    break;
                case ControllerSet.Set3:
                    value = value.Replace("[target_move]", "the Right Thumbstick").
                                 Replace("[fire_primary]", "A or Right Trigger").
                                 Replace("[fire_secondary]", "B or Left Trigger").
                                 Replace("[tractor_beam]", "X").
                                 Replace("[select_primary]", "the Right Shoulder button").
                                 Replace("[select_secondary]", "the Left Shoulder button");
                    break;
            }
            return value;
        }
        #endregion

        #region String Trimming Function
        public static string TrimString(string value, int maxWidth)
        {
            bool trimmed = false;

            while (Globals.Arial14.MeasureString(value + "...").X >= maxWidth)
            {
                value = value.Remove(value.Length - 1, 1);
                trimmed = true;
            }

            if (trimmed)
            {
                value += "...";
            }

            return value;
        }
        #endregion

        #region Closest Position Comparison Function
        /// <summary>
        /// Given a position to check against a topleft and a closestOverall parameter,
        /// this will compare the distance between the two points and set the relative
        /// values if the current distance is closer.
        /// </summary>
        /// <param name="position">Position to check.</param>
        /// <param name="topLeft">Our base point to check this against.</param>
        /// <param name="closestPosition">The position which is closest to our base position.</param>
        /// <param name="closestDistance">The distance that is the closest to our base position.</param>
        public static void CheckDistance(Vector2 position, Vector2 topLeft,
            ref Vector2 closestPosition, ref float closestDistance)
        {
            if (closestDistance == -1)
            {
                closestPosition = position;
                closestDistance = (position - topLeft).Length();
            }
            else
            {
                float currentLength = (position - topLeft).Length();
                if (currentLength < closestDistance)
                {
                    closestPosition = position;
                    closestDistance = currentLength;
                }
            }
        }
        #endregion

        #region Projectile Fire Interval
        public static float GetProjectileFireInterval(PowerupType powerupType)
        {
            float interval = 1.0f;

            switch (powerupType)
            {
                case PowerupType.LaserCanon:
                    interval = Constants.LaserCanonFireInterval;
                    break;
                case PowerupType.PlasmaCanon:
                    interval = Constants.PlasmaCanonFireInterval;
                    break;
                case PowerupType.RailGun:
                    interval = Constants.RailGunFireInterval;
                    break;
            }

            return interval;
        }
        #endregion

        /// <summary>
        /// Draws a line around the area specified by a rectangle
        /// </summary>
        public static void DrawWindowBorder(SpriteBatch sprites, Rectangle bounds, Color color)
        {
            // Top line
            sprites.Draw(Globals.WhiteDotTexture, new Rectangle(bounds.Left + 2, bounds.Top, bounds.Width - 4, 2), color);

            // Bottom line
            sprites.Draw(Globals.WhiteDotTexture, new Rectangle(bounds.Left + 2, bounds.Bottom - 2, bounds.Width - 4, 2), color);

            // Left line
            sprites.Draw(Globals.WhiteDotTexture, new Rectangle(bounds.Left, bounds.Top, 2, bounds.Height), color);

            // Right line
            sprites.Draw(Globals.WhiteDotTexture, new Rectangle(bounds.Right - 2, bounds.Top, 2, bounds.Height), color);
        }

        #region Thumbstick Vector Grab Function
        /// <summary>
        /// Generates a vector based on the current directional pad and thumbstick controls of a player.
        /// </summary>
        /// <param name="player">Player whose controls to check.</param>
        /// <returns>Movement vector based on thumbstick controls.</returns>
        public static Vector2 GetThumbstickVector(Player player)
        {
            Vector2 moveVector = Vector2.Zero;
            if (Globals.InputManager.KeyDown(player.Index, Buttons.DPadUp))
            {
                moveVector.Y = -1.0f;
            }
            if (Globals.InputManager.KeyDown(player.Index, Buttons.DPadRight))
            {
                moveVector.X = 1.0f;
            }
            if (Globals.InputManager.KeyDown(player.Index, Buttons.DPadDown))
            {
                moveVector.Y = 1.0f;
            }
            if (Globals.InputManager.KeyDown(player.Index, Buttons.DPadLeft))
            {
                moveVector.X = -1.0f;
            }

            if (moveVector != Vector2.Zero)
            {
                moveVector.Normalize();
            }

            // Thumbstick is always on top control-wise -- so we'll make
            // it so
            Vector2 leftThumb = Globals.InputManager.LeftThumbStickPosition(player.Index);
            if (leftThumb != Vector2.Zero)
            {
                moveVector = leftThumb;
            }

            return moveVector;
        }
        #endregion

        public static Color HSVtoRGB(float h, float s, float v)
        {
            if (s == 0.0f)
            {
                // Value of saturation implies greyscale.
                return new Color(v, v, v, 1f);
            }

            // Begin creating RGB from HSV values.
            h /= 60.0f;

            int i = (int)Math.Floor(h);
            float f = h - i;
            float p = v * (1.0f - s);
            float q = v * (1.0f - s * f);
            float t = v * (1.0f - s * (1.0f - f));

            // Assign the fractional colors to the returned result.
            switch (i)
            {
                case 0:
                    return new Color(v, t, p, 1f);
                case 1:
                    return new Color(q, v, p, 1f);
                case 2:
                    return new Color(p, v, t, 1f);
                case 3:
                    return new Color(p, q, v, 1f);
                case 4:
                    return new Color(t, p, v, 1f);
                default:
                    return new Color(v, p, q, 1f);
            }
        }
    }
}
