/*
 * Tests high scores end to end and in parts. A game subclass ends play with a fixed score, and a
 * second run on the same storage root must show that score on the Global page. Highscore's encode
 * and decode are checked directly. One HighscoreComponent saves scores that a second component
 * reloads, with Follow pumping Update until the event counts show the work is done. Trial mode
 * lives in Guide for the whole process, so the test that turns it off puts it back in a finally
 * block.
 */
using Guardian;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using GameDifficulty = Guardian.GameDifficulty;

namespace Guardian.Tests
{
    public class HighscoreTests
    {
        /// <summary>The game as the program runs it, ended with a score once play has lasted 3 s.</summary>
        class GameOverWithScore : GuardianGame
        {
            /// <summary>
            /// The normal frame runs first, then the score is set and GameOver called; the GameOver
            /// check stops this from repeating on every later frame.
            /// </summary>
            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                if (Globals.State.State == GameState.Playing && Globals.State.TotalGameTime >= 3 && !Globals.State.GameOver)
                {
                    Globals.State.Score = 4321;
                    GameOver();
                }
            }
        }

        [Fact]
        public void SignedInScoreAtGameOverIsOnTheGlobalPageAfterARestart()
        {
            // Both runs get the same root, so the second run reads the score file the first run
            // wrote.
            string root = GameDriver.NewStorageRoot();
            Guide.IsTrialMode = false;
            try
            {
                // New Game, Single Player, Normal, Quick Start; game over; the high-score display
                GameDriver.Play("wait 12\nsignin p1 Pat\nStart\nwait 3\nA\nwait 1\nA\nwait 1\nA\nwait 1\nA\nwait 30\n", root, new GameOverWithScore());
                // The new score is first on the global table.
                Assert.Equal(0, Globals.LastGlobalHighScoreIndex);

                // Restarted: High Scores, X for the Global page
                string screen = GameDriver.Play("wait 12\nsignin p1 Pat\nStart\nwait 3\nDPadDown\nwait 1\nA\nwait 2\nX\nwait 1\nlook\n", root);
                // Look output prints each text followed by " @ " and its screen position; name and
                // score share row y 183.
                Assert.Contains("G L O B A L   H I G H   S C O R E S   -   N o r m a l @", screen);
                Assert.Contains("Pat @ (310, 183)", screen);
                Assert.Contains("4,321 @ (974, 183)", screen);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void EncodedScoreDecodesToTheSameScore()
        {
            // The name holds spaces and a '|', the character that separates fields in the line at
            // 346, so the round trip shows such a name survives.
            Highscore score = new Highscore { Gamer = "Ace R. | 2", Score = 12345, Wave = 7, Difficulty = GameDifficulty.Legendary };
            Highscore read = new Highscore();

            Assert.True(read.Decode(score.Encode()));
            Assert.Equal(("Ace R. | 2", 12345, 7, GameDifficulty.Legendary), (read.Gamer, read.Score, read.Wave, read.Difficulty));
        }

        [Fact]
        public void UnreadableLineIsRejected()
        {
            // Decode reports a line it cannot read by returning false rather than throwing.
            Assert.False(new Highscore().Decode("12345|7|Impossible|Ace"));
        }

        [Fact]
        public void SavedScoresAreReloadedBestFirst()
        {
            // A fresh root keeps scores from other tests out of this table.
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", GameDriver.NewStorageRoot());
            using (GuardianGame game = new GuardianGame())
            {
                // No Run happens here, so Globals.Game is set by hand.
                Globals.Game = game;
                Gamer.SignIn(PlayerIndex.One, "Pat");
                StorageDevice device = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null));

                HighscoreComponent first = new HighscoreComponent(game, null, "Guardian");
                int changes = 0;
                // Follow waits for this count to reach 1 after the load and 3 after the saves.
                first.HighscoresChanged += (sender, best) => changes++;
                first.SetStorage(device);
                first.ReloadData();
                Follow(first, () => changes == 1);
                Highscore low = first.SetNewScore(PlayerIndex.One, 300, GameDifficulty.Normal, 4);
                Highscore high = first.SetNewScore(PlayerIndex.One, 500, GameDifficulty.Normal, 6);
                Highscore easy = first.SetNewScore(PlayerIndex.One, 100, GameDifficulty.Easy, 2);
                Follow(first, () => changes == 3);
                // Indices are per difficulty: among Normal, 500 ranks 0 and 300 ranks 1, and 100
                // ranks 0 among Easy.
                Assert.Equal(new[] { 0, 1, 0 }, new[] { first.GetGlobalScoreIndex(high), first.GetGlobalScoreIndex(low), first.GetGlobalScoreIndex(easy) });

                // As StorageManager does on loading: ReloadData, then the device on the next frame.
                HighscoreComponent second = new HighscoreComponent(game, null, "Guardian");
                Highscore reloadedBest = null;
                second.HighscoresChanged += (sender, best) => reloadedBest = best;
                second.ReloadData();
                // Reload is requested before any device is set, so the load has to wait for the
                // device.
                second.SetStorage(device);
                Follow(second, () => reloadedBest != null);
                // GetHighscores fills the array from the front; TakeWhile stops at the first
                // unused null slot.
                Highscore[] scores = new Highscore[200];
                second.GetHighscores(scores);
                Assert.Equal(new[] { "Pat 500 6 Normal", "Pat 300 4 Normal", "Pat 100 2 Easy" },
                    scores.TakeWhile(s => s != null).Select(s => s.Gamer + " " + s.Score + " " + s.Wave + " " + s.Difficulty));
            }
        }

        static void Follow(HighscoreComponent component, Func<bool> done)
        {
            // At most 500 rounds of 10 ms, about 5 s, each calling Update so the component can
            // move on; the final assert fails the test on timeout.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Thread.Sleep(10);
                component.Update(new GameTime());
            }
            Assert.True(done());
        }
    }
}
