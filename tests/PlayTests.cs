/*
 * Tests play through GameDriver runs and direct calls. Game subclasses hook Update after the base
 * frame: one drops an asteroid on the planet, the other a powerup near the cursor, each once play
 * is under way. The static Dropped carries the powerup out of the run and must be reset first.
 * Other tests call Globals, Tools and sprite save data without running the game, and the one that
 * swaps the random generator puts it back afterwards.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Guardian.Tests
{
    public class PlayTests
    {
        // Title, pad 1 takes over, New Game, Single Player, Easy (the menu opens on Normal), Quick
        // Start: play begins and the satellite launches.
        const string StartEasyGame = "Start\nwait 2\nA\nwait 3\nA\nwait 1\nA\nwait 1\nDPadUp\nwait 0.5\nA\nwait 1\nA\n";

        [Fact]
        public void ShootingScoresAndTheWaveEndsWithItsBonusWindow()
        {
            // The satellite fires toward the cursor; with the cursor held just outside the orbit
            // the shots fan out over that side of the screen, so the cursor is moved round the
            // planet while firing. Then the wave's 22 asteroids run out and the bonus window shows.
            StringBuilder commands = new StringBuilder(StartEasyGame + "wait 6\nLeftThumbstickUp 0.35\n");
            string[] moves = { "LeftThumbstickRight+LeftThumbstickDown", "LeftThumbstickLeft+LeftThumbstickDown",
                "LeftThumbstickLeft+LeftThumbstickUp", "LeftThumbstickRight+LeftThumbstickUp" };
            // Twelve rounds of firing for 6 s, then a 0.35 s diagonal move, take the cursor round
            // the planet three times.
            for (int i = 0; i < 12; i++)
                commands.Append("A 6\n" + moves[i % 4] + " 0.35\n");
            commands.Append("look\n");
            // Forty looks 3 s apart give the wave 120 s to run out.
            for (int i = 0; i < 40; i++)
                commands.Append("wait 3\nlook\n");

            string screen = GameDriver.Play(commands.ToString());

            // The first score line is from the look right after firing; commas such as "4,321" are
            // stripped before parsing.
            int firstScore = int.Parse(Regex.Match(screen, @"Wave: 1   Score: ([\d,]+) @").Groups[1].Value.Replace(",", ""));
            Assert.True(firstScore > 0, "no asteroid was shot down");
            Assert.Contains("WAVE 1 COMPLETE", screen);
            Assert.Contains("Shots Fired Bonus", screen);
        }

        /// <summary>
        /// Drops an asteroid just inside the planet's rim once play starts, with the shield down.
        /// </summary>
        class AsteroidStrikeGame : GuardianGame
        {
            /// <summary>
            /// The drop point lies 80 px above the planet's centre.
            /// </summary>
            public static readonly Vector2 Start = Constants.PlanetPosition + new Vector2(0f, -80f);
            /// <summary>
            /// Set on the first playing frame, so only one asteroid is dropped.
            /// </summary>
            bool struck;

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (!struck && Globals.State.State == GameState.Playing)
                {
                    struck = true;
                    // With no shield charge, the asteroid reaches the surface.
                    Globals.State.ShieldCharge = 0f;
                    Globals.AsteroidManager.SpawnAsteroid(Start);
                }
            }
        }

        static byte PlanetAlpha(Vector2 screenPoint)
        {
            Texture2D surface = Globals.Planet.crateredPlanetTexture;
            Color[] pixels = new Color[surface.Width * surface.Height];
            surface.GetData(pixels);
            // The texture covers a 200 × 200 px square centred on the planet, and its width scales
            // both axes. For a point 72 px above the centre: (0, -72) + 100 = (100, 28), then ÷
            // 200 × Width.
            Vector2 p = (screenPoint - Constants.PlanetPosition + new Vector2(100f)) / 200f * surface.Width;
            return pixels[(int)p.Y * surface.Width + (int)p.X].A;
        }

        [Fact]
        public void AnAsteroidThatHitsThePlanetLeavesACraterWhereItHit()
        {
            GameDriver.Play(StartEasyGame + "wait 3\n", null, new AsteroidStrikeGame());

            // The asteroid's front (10 px ahead at scale 0.8) struck 72 px above the centre.
            Vector2 hit = Constants.PlanetPosition + new Vector2(0f, -72f);
            // Where the strike landed the texture is transparent and has no collision, while the
            // opposite side is whole.
            Assert.Equal(0, PlanetAlpha(hit));
            Assert.False(Globals.Planet.PointCollision(hit));
            Assert.NotEqual(0, PlanetAlpha(Constants.PlanetPosition + new Vector2(0f, 72f)));
            Assert.True(Globals.Planet.PointCollision(Constants.PlanetPosition + new Vector2(0f, 72f)));
            // One strike does not end the game.
            Assert.False(Globals.State.GameOver);
        }

        /// <summary>
        /// Drops a plasma cannon powerup beside the cursor once play is under way; it shows 2.5 s
        /// later and starts to drift round the planet.
        /// </summary>
        class PowerupDropGame : GuardianGame
        {
            public static PowerupSprite Dropped;

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                // Fires once, after 6 s of play time.
                if (Dropped == null && Globals.State.State == GameState.Playing && Globals.State.TotalGameTime > 6f)
                {
                    Dropped = Globals.PowerupManager.SpawnPowerup(
                        Globals.PlayerManager.Players[0].Target.Position + new Vector2(120f, 0f),
                        PowerupClass.Primary, PowerupType.PlasmaCanon);
                }
            }
        }

        [Fact]
        public void TheTractorBeamPullsAPowerupInAndRBSelectsIt()
        {
            PowerupDropGame.Dropped = null;
            GameDriver.Play(StartEasyGame + "wait 10\nX\nwait 6\nRightShoulder\nwait 0.5\n", null, new PowerupDropGame());

            Assert.True(PowerupDropGame.Dropped.Free);
            InventoryManager inventory = Globals.PlayerManager.Players[0].InventoryManager;
            Assert.Equal(PowerupType.PlasmaCanon, inventory.ActivePrimary.PowerupType);
            Assert.True(inventory.FindByPowerupType(PowerupType.PlasmaCanon).Quantity > 0);
        }

        [Fact]
        public void SavedSpritesRestoreTheShieldPassAndTheShipsOwnPath()
        {
            // A fresh PlayerManager on a bare Game is in Globals before any sprite is built.
            Globals.PlayerManager = new PlayerManager(new Game());
            Sprite past = new Sprite { PassedShield = true };
            // PassedShield survives a round trip through save data.
            Assert.True(new Sprite(past.GetSaveData()).PassedShield);

            ShipSprite first = new ShipSprite();
            ShipSaveData firstData = first.GetSaveData();
            firstData.Waypoints.Add(Vector2SaveData.FromVector2(new Vector2(1f, 2f)));
            firstData.Waypoints.Add(Vector2SaveData.FromVector2(new Vector2(3f, 4f)));
            // Waypoints added to the first data do not show in this one, so each GetSaveData call
            // returns its own list.
            ShipSaveData secondData = first.GetSaveData();
            secondData.Waypoints.Add(Vector2SaveData.FromVector2(new Vector2(5f, 6f)));

            ShipSprite ship = new ShipSprite();
            ship.SetSaveData(firstData);
            // The second SetSaveData replaces the path from the first rather than adding to it,
            // leaving only (5, 6).
            ship.SetSaveData(secondData);
            List<Vector2SaveData> path = ship.GetSaveData().Waypoints;
            Assert.Single(path);
            Assert.Equal(new Vector2(5f, 6f), path[0].AsVector2());
        }

        [Fact]
        public void StartingPositionsReachTheWholeEdgeInsideTheMargin()
        {
            Random oldRandom = Globals.RandomNumber;
            Globals.RandomNumber = new Random(7);
            try
            {
                const int margin = 132;
                float maxAlongTop = 0f, maxAlongSide = 0f;
                for (int i = 0; i < 4000; i++)
                {
                    Vector2 p = Tools.GetRandomStartingPosition(margin);
                    // Positions on the left (x 0) or right (x ScreenSize.X - 4) edge must keep Y
                    // inside the margin; all others keep X inside it.
                    if (p.X == 0f || p.X == Constants.ScreenSize.X - 4)
                    {
                        Assert.InRange(p.Y, margin, Constants.ScreenSize.Y - margin - 1);
                        maxAlongSide = Math.Max(maxAlongSide, p.Y);
                    }
                    else
                    {
                        Assert.InRange(p.X, margin, Constants.ScreenSize.X - margin - 1);
                        maxAlongTop = Math.Max(maxAlongTop, p.X);
                    }
                }
                // The largest coordinate seen must pass ScreenSize - 2 × margin, so positions
                // reach the far part of each edge.
                Assert.True(maxAlongTop > Constants.ScreenSize.X - 2 * margin);
                Assert.True(maxAlongSide > Constants.ScreenSize.Y - 2 * margin);
            }
            finally
            {
                Globals.RandomNumber = oldRandom;
            }
        }

        [Fact]
        public void TheAIsSegmentAndCircleTestFindsOnlyRealIntersections()
        {
            Vector2 first, second;
            // A crossing: both points lie on the segment.
            Assert.True(Tools.LineCircleIntersect(new Vector2(20f, 0f), 10f, new Vector2(-5f, 0f), new Vector2(50f, 0f), out first, out second));
            // The circle at (20, 0), radius 10, meets the line y = 0 at x 10 and 30, both between
            // -5 and 50.
            Assert.Equal((new Vector2(10f, 0f), new Vector2(30f, 0f)), (first, second));
            // A miss, and a tangent beyond the segment's end, over a segment around the origin.
            Assert.False(Tools.LineCircleIntersect(new Vector2(100f, 100f), 10f, new Vector2(-5f, -5f), new Vector2(50f, 5f), out first, out second));
            // The circle at (20, 10) touches y = 0 at x 20, past the segment's end at 5: the
            // result is false, but the touch point is still written to first.
            Assert.False(Tools.LineCircleIntersect(new Vector2(20f, 10f), 10f, new Vector2(-5f, 0f), new Vector2(5f, 0f), out first, out second));
            Assert.Equal((new Vector2(20f, 0f), Vector2.Zero), (first, second));
        }

        [Fact]
        public void AMissileLockedOnTheEnemyShipFindsItByTheShipsID()
        {
            using (GuardianGame game = new GuardianGame())
            {
                // Fresh managers mean the ship with ID 42 is the only thing there to match.
                Globals.Ship = new ShipSprite { ID = 42, TargetID = 7 };
                Globals.PowerupManager = new PowerupManager(game);
                Globals.AsteroidManager = new AsteroidManager(game);

                Assert.Same(Globals.Ship, game.FindTargetByID(42));
            }
        }
    }
}
