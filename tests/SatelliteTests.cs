/*
 * Drives the real game through GameDriver scripts and checks three satellite behaviours: its first
 * launch to full orbit, its relaunch after being struck, and its crash at game over. SatelliteGame
 * runs the normal Update, then fires a single action once play time reaches ActAt and records a
 * Frame on every update where play has begun. Each test searches that frame list for the first
 * frame of a transition and compares time gaps and orbit distances with Constants.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Guardian.Tests
{
    public class SatelliteTests
    {
        // Title, then New Game, Single Player, Easy, Quick Start
        const string NewEasyGame = "wait 12\nStart\nwait 3\nA\nwait 1\nA\nwait 1\nA\nwait 1\nA\n";

        /// <summary>
        /// The game as the program runs it, with a hook that acts once play has lasted a given
        /// time and a record of the satellite on every frame of play.
        /// </summary>
        class SatelliteGame : GuardianGame
        {
            /// <summary>
            /// The play time, in game seconds, at which Act runs.
            /// </summary>
            public float ActAt;
            public System.Action Act;
            public List<Frame> Frames = new List<Frame>();

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);

                // Frames are only recorded once a satellite exists and play time is above zero, so
                // menu frames before play leave no records.
                if (Globals.Satellite == null || Globals.State.TotalGameTime <= 0d)
                {
                    return;
                }
                // A >= test is used because time advances in frame steps. With ActAt 6, the action
                // runs on the first frame whose time reaches 6, not on an exact match.
                if (Act != null && Globals.State.TotalGameTime >= ActAt)
                {
                    Act();
                    // Clearing the action makes it run only once.
                    Act = null;
                }
                Frames.Add(new Frame
                {
                    Time = (float)Globals.State.TotalGameTime,
                    State = Globals.State.State,
                    DeadTime = Globals.Satellite.DeadTime,
                    InvulnerableTime = Globals.Satellite.InvulnerableTime,
                    OrbitDistance = Globals.Satellite.OrbitDistance,
                    Launching = Globals.Satellite.Launching,
                    Crashing = Globals.Satellite.Crashing,
                    DeathSequenceOver = Globals.State.DeathSequenceOver,
                    PlanetDieTime = Globals.State.PlanetDieTime,
                });
            }
        }

        /// <summary>
        /// Each Frame is a struct, so every record holds that frame's values and later updates do
        /// not change it.
        /// </summary>
        struct Frame
        {
            public float Time, DeadTime, InvulnerableTime, OrbitDistance, PlanetDieTime;
            public GameState State;
            public bool Launching, Crashing, DeathSequenceOver;
        }

        [Fact]
        public void NewGameLaunchesSatelliteToFullOrbit()
        {
            // The 1-second wait and look capture the launching label, and the 6 more seconds let
            // the launch finish before quitting.
            string screen = GameDriver.Play(NewEasyGame + "wait 1\nlook\nwait 6\nquit\n");

            Assert.Contains("L a u n c h i n g @", screen);
            Assert.False(Globals.Satellite.Launching);
            Assert.Equal(Constants.SatelliteOrbitDistanceMax, Globals.Satellite.OrbitDistance);
            Assert.Equal(Constants.SatelliteOrbitDistanceMax,
                (Globals.Satellite.Position - Constants.PlanetPosition).Length(), 2);
        }

        [Fact]
        public void StruckSatelliteRelaunchesInvulnerable()
        {
            // Struck as GuardianGame.KillSatellite does, once the first launch is over
            SatelliteGame game = new SatelliteGame();
            game.ActAt = 6f;
            game.Act = () => Globals.Satellite.DeadTime = 0f;
            GameDriver.Play(NewEasyGame + "wait 25\nquit\n", null, game);

            // List.Find returns a default Frame (time 0) when nothing matches. The struck frame is
            // the first one whose dead timer has started.
            Frame struck = game.Frames.Find(f => f.DeadTime >= 0f);
            Frame relaunched = game.Frames.Find(f => f.Time > struck.Time && f.DeadTime < 0f);
            Frame vulnerable = game.Frames.Find(f => f.Time > relaunched.Time && f.InvulnerableTime < 0f);

            // The ±0.05 s tolerance absorbs frame-step timing.
            Assert.InRange(relaunched.Time - struck.Time, Constants.SatelliteDeathWait - 0.05f, Constants.SatelliteDeathWait + 0.05f);
            Assert.True(relaunched.Launching);
            // The upper bound of launch distance + 1 allows for a frame of climbing before the
            // record.
            Assert.InRange(relaunched.OrbitDistance, Constants.SatelliteOrbitDistanceLaunch, Constants.SatelliteOrbitDistanceLaunch + 1f);
            Assert.True(relaunched.InvulnerableTime >= 0f);
            Assert.InRange(vulnerable.Time - relaunched.Time, Constants.SatelliteInvulnerableWait - 0.05f, Constants.SatelliteInvulnerableWait + 0.05f);
            Assert.Equal(Constants.SatelliteOrbitDistanceMax, vulnerable.OrbitDistance);
        }

        [Fact]
        public void GameOverCrashesSatelliteThenGoesToHighScoreEntry()
        {
            SatelliteGame game = new SatelliteGame();
            game.ActAt = 6f;
            game.Act = () => Globals.Game.GameOver();
            string screen = GameDriver.Play(NewEasyGame + "wait 20\nlook\nquit\n", null, game);

            Frame crashing = game.Frames.Find(f => f.Crashing);
            Frame exploded = game.Frames.Find(f => f.DeathSequenceOver);
            int entry = game.Frames.FindIndex(f => f.State == GameState.HighScoreEntry);

            Assert.True(crashing.Time >= 6f);
            // The expected fall time is the gap between the full and crash orbits divided by the
            // crash speed. The explosion must come within 0.1 s of that after crashing starts.
            float fall = (Constants.SatelliteOrbitDistanceMax - Constants.SatelliteOrbitDistanceCrash) / Constants.SatelliteCrashSpeed;
            Assert.InRange(exploded.Time - crashing.Time, fall - 0.1f, fall + 0.1f);
            Assert.Equal(Constants.SatelliteOrbitDistanceCrash, exploded.OrbitDistance);
            Assert.True(exploded.DeadTime >= 0f);
            // The entry index must be above 0 so that the frame before it exists. That frame shows
            // the switch from Playing happening on the first frame where the planet's die time
            // reaches 2.
            Assert.True(entry > 0);
            Assert.True(game.Frames[entry].PlanetDieTime >= 2f);
            Assert.True(game.Frames[entry - 1].PlanetDieTime < 2f);
            Assert.Equal(GameState.Playing, game.Frames[entry - 1].State);
            // In trial the entry records nothing and says so
            Assert.Contains("Purchase the full game to enable high score tracking. @", screen);
        }
    }
}
