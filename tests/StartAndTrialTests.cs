/*
 * Drives the whole game through scripted pad input and checks the captured screen text and the
 * shared Globals afterwards. The scenarios cover claiming the game on the title, loading scores,
 * preferences and saves from a storage root, returning to the title, sign-in changes, the
 * trial-only screens, exiting and the crash screen. Each test gets a fresh root from
 * GameDriver.NewStorageRoot and may seed it with XML through Write before it plays a script. The
 * assertions rely on Globals still holding the last game's state once Play returns.
 * Guide.IsTrialMode is process-wide, so the one test that clears it restores it in a finally
 * block.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Guardian.Tests
{
    /// <summary>
    /// Becoming the controlling player, loading, going back to the title, sign-in changes, the trial
    /// screen, unlocking, exiting and the crash screen, each driven as a player drives them.
    /// </summary>
    public class StartAndTrialTests
    {
        // Start skips the logo; a profile signs in on the title, before anyone owns the game (a
        // sign-in before the logo would meet the owner that the last test's game left in Globals).
        const string TitleToMenu = "Start\nwait 2\n";
        const string NoPurchase = "You must sign in with a profile that has permission to purchase content.";
        const string ReturnedToStart = "You are being returned to the start screen because the active gamer profile sign-in status has changed.";

        /// <summary>
        /// Serializes value as XML into root/container/file so storage can be laid out before the
        /// game starts; the container folder is created first, and File.Create replaces any
        /// existing file of that name.
        /// </summary>
        static void Write<T>(string root, string container, string file, T value)
        {
            string folder = Path.Combine(root, container);
            Directory.CreateDirectory(folder);
            using (FileStream stream = File.Create(Path.Combine(folder, file)))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }

        [Fact]
        public void AnyPadOnTheTitleBecomesTheOwnerAndLoadsSampleScoresWritingNothing()
        {
            string root = GameDriver.NewStorageRoot();
            // Pad 3 claims the game with a 0.01-second A press. The later B has no pad prefix, and
            // the comment below treats it as pad 1's, so the menu must stay open.
            string screen = GameDriver.Play(TitleToMenu + "p3 A 0.01\nlook\nwait 2\nB\nwait 1\nlook\n", root);

            Assert.Equal(2, GameDriver.Count(screen, "Loading..."));
            Assert.Equal(2, GameDriver.Count(screen, "New Game"));   // B on pad 1 is not the owner's: still the menu
            Assert.Equal((PlayerIndex.Three, GameState.MainMenu), (Globals.GameOwner.Index, Globals.State.State));
            Assert.Equal(DeviceSelectState.Selected, Globals.StorageManager.SelectingState);
            Assert.Equal(new[] { "Nova", "Comet", "Rookie" }, Globals.HighScoresNormal.Select(s => s.PlayerName));
            Assert.Equal(new[] { 4143, 100, 75 }, Globals.HighScoresNormal.Select(s => s.Score));
            // The cooperative Legendary sample is the Normal sample scaled by 2.52 and truncated:
            // 4143 * 2.52f is about 10440.36, so the expected score is 10440.
            Assert.Equal((int)(4143 * 2.52f), Globals.HighScoresCooperativeLegendary[0].Score);
            Assert.Equal(GameMode.Cooperative, Globals.HighScoresCooperativeEasy[0].Mode);
            Assert.False(Globals.SavedGameSingleExists);
            // The containers are opened; in trial nothing is written into them.
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "Guardian Local Scores")));
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "Guardian Preferences")));
        }

        [Fact]
        public void SignedInOwnerReadsScoresFromLocalScoresAndPreferencesAndSavedGameFromOwnContainer()
        {
            string root = GameDriver.NewStorageRoot();
            // Eight one-entry tables scored 1000 to 1007, the first four single-player and the
            // last four cooperative, so each assert can tell which table went where. The asserts
            // below pin index 1 to single-player Normal and index 7 to cooperative Legendary.
            List<List<HighScore>> tables = Enumerable.Range(0, 8).Select(i => new List<HighScore>
            {
                new HighScore { PlayerName = "Table" + i, Score = 1000 + i, Wave = 4, Mode = i < 4 ? GameMode.SinglePlayer : GameMode.Cooperative },
            }).ToList();
            Write(root, "Guardian Local Scores", "HighScores.xml", tables);
            // Preferences and the saved game go into a container named after the profile, while
            // scores stay in the shared local-scores container.
            Write(root, "Guardian Preferences - Ann", "Preferences.xml",
                new UserPreferences { Controls = ControllerSet.Original, MusicEnabled = false, HudPosition = 0.25f });
            Write(root, "Guardian Preferences - Ann", "SavedGameSingle.xml", new SavedGame { GameMode = GameMode.SinglePlayer });

            // Ann signs in on pad 1 at the title, before A claims the game, so the owner has a
            // profile whose container is read.
            GameDriver.Play("Start\nsignin p1 Ann\nwait 2\nA\nwait 2\n", root);

            Assert.Equal(GameState.MainMenu, Globals.State.State);
            Assert.Equal("Table1", Globals.HighScoresNormal.Single().PlayerName);
            Assert.Equal(1007, Globals.HighScoresCooperativeLegendary.Single().Score);
            Assert.False(Globals.GameOwner.Preferences.MusicEnabled);
            Assert.Equal(0.25f, Globals.GameOwner.Preferences.HudPosition);
            Assert.Equal(ControllerSet.Original, Globals.GameOwner.Controls.ControllerSet);
            // Only SavedGameSingle.xml was seeded, so only the single-player flag is set.
            Assert.True(Globals.SavedGameSingleExists);
            Assert.False(Globals.SavedGameCooperativeExists);
        }

        [Theory]
        [InlineData("not xml")]
        [InlineData("<ArrayOfArrayOfHighScore><ArrayOfHighScore /></ArrayOfArrayOfHighScore>")]   // one table of eight
        public void UnreadableHighScoresFallBackToSampleScoresWithAnErrorAndStillReachTheMenu(string file)
        {
            string root = GameDriver.NewStorageRoot();
            Directory.CreateDirectory(Path.Combine(root, "Guardian Local Scores"));
            File.WriteAllText(Path.Combine(root, "Guardian Local Scores", "HighScores.xml"), file);

            string screen = GameDriver.Play(TitleToMenu + "A\nwait 0.3\nlook\n", root);

            // Loading reports the error but still reaches the menu, and the sample scores ("Nova"
            // first) replace whatever the file held.
            Assert.Equal(2, GameDriver.Count(screen, "An error occurred during loading."));
            Assert.Equal(2, GameDriver.Count(screen, "New Game"));
            Assert.Equal(GameState.MainMenu, Globals.State.State);
            Assert.Equal("Nova", Globals.HighScoresNormal[0].PlayerName);
        }

        [Fact]
        public void BOnTheMainMenuReturnsToTheTitleAndResetsOwnerAndStorage()
        {
            // Pad 2 claims the game, and B from that same pad leaves the main menu.
            string screen = GameDriver.Play(TitleToMenu + "p2 A\nwait 1\np2 B\nwait 1\nlook\n");

            Assert.Equal(2, GameDriver.Count(screen, "Press Start to begin..."));
            Assert.Equal(GameState.SplashScreen, Globals.State.State);
            Assert.Null(Globals.GameOwner);
            Assert.Null(Globals.ControllingPlayer);
            // Both storage state machines are back to None, so the next owner starts storage
            // selection over.
            Assert.Equal((DeviceSelectState.None, LoadingState.None), (Globals.StorageManager.SelectingState, Globals.StorageManager.LoadingState));
        }

        [Fact]
        public void OwnerSigningOutOrInReturnsToTheStartScreenButAnotherPadDoesNot()
        {
            // The first look comes after Bob signs in on pad 2, which is not the owner's pad. The
            // second comes after Ann, the owner, signs out and A is pressed. The third follows
            // another A and Ann signing in again.
            string screen = GameDriver.Play("Start\nsignin p1 Ann\nwait 2\nA\nwait 1\nsignin p2 Bob\nwait 1\nlook\n" +
                "signout p1\nwait 1\nlook\nA\nwait 1\nlook\n" +
                "A\nwait 1\nsignin p1 Ann\nwait 1\nlook\n");

            Assert.Equal(2, GameDriver.Count(screen, "New Game"));
            Assert.Equal(4, GameDriver.Count(screen, ReturnedToStart));
            Assert.Equal(2, GameDriver.Count(screen, "Press Start to begin..."));
            // After the owner signs back in, the state ends at RestartSplash rather than
            // SplashScreen.
            Assert.Equal(GameState.RestartSplash, Globals.State.State);
        }

        [Fact]
        public void UnlockFullGameNeedsASignedInProfileThenOpensTheMarketplaceWhichSellsNothing()
        {
            // Unsigned: the notice, A back to the menu. Signed in (back through the title): the
            // marketplace opens and closes; from the trial screen's Buy Now as well.
            string unlock = "DPadUp\nwait 0.5\nDPadUp\nwait 0.5\nDPadUp\nwait 0.5\nA\nwait 1\n";
            string screen = GameDriver.Play(TitleToMenu + "A\nwait 1\n" + unlock + "look\nA\nwait 1\nlook\n" +
                "signin p1 Ann\nwait 1\nA\nwait 1\nA\nwait 2\n" + unlock + "look\n" +
                "DPadUp\nwait 0.5\nDPadUp\nwait 0.5\nDPadUp\nwait 0.5\nA\nwait 1\nA\nwait 1\nlook\n");

            Assert.Equal(2, GameDriver.Count(screen, NoPurchase));
            Assert.Equal(4, GameDriver.Count(screen, "Unlock Full Game"));
            Assert.Equal(2, GameDriver.Count(screen, "Buy Now"));
            // The game stays on the WhyBuy screen and in trial, because the marketplace completes
            // no purchase.
            Assert.Equal(GameState.WhyBuy, Globals.State.State);
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void ContinueAndHardInTrialShowTheTrialScreenAndBGoesBackToTheMenu()
        {
            // The first pick, one Down then A, is Continue. After B, the second pick is reached
            // with Up, A, A and Down, and is the Hard difficulty; the trial refuses both.
            string screen = GameDriver.Play(TitleToMenu + "A\nwait 1\nDPadDown\nwait 0.5\nA\nwait 1\nlook\nB\nwait 1\n" +
                "DPadUp\nwait 0.5\nA\nwait 1\nA\nwait 1\nDPadDown\nwait 0.5\nA\nwait 1\nlook\nB\nwait 1\nlook\n");

            Assert.Equal(4, GameDriver.Count(screen, "Full Version Features"));
            Assert.Equal(4, GameDriver.Count(screen, "Unlock Hard and Legendary difficulties."));
            Assert.Equal(4, GameDriver.Count(screen, "Back to Menu"));
            Assert.Equal(2, GameDriver.Count(screen, "New Game"));
            // Difficulty is still Normal, so the refused Hard choice is not kept.
            Assert.Equal((GameState.MainMenu, GameDifficulty.Normal), (Globals.State.State, Globals.State.Difficulty));
        }

        [Fact]
        public void ExitInTheFullGameFadesAndEndsWithoutTheTrialScreen()
        {
            // Clears the process-wide trial flag for this test; the finally block sets it back to
            // true for the other tests.
            Guide.IsTrialMode = false;
            try
            {
                // Up from the first menu item then A chooses Exit; wait 3 covers the fade before
                // the game ends.
                string screen = GameDriver.Play(TitleToMenu + "A\nwait 1\nlook\nDPadUp\nwait 0.5\nA\nwait 1\nlook\nwait 3\nA\nwait 1\nlook\n");

                Assert.Equal(0, GameDriver.Count(screen, "Unlock Full Game"));
                Assert.Equal(0, GameDriver.Count(screen, "Full Version Features"));
                Assert.Equal(2, GameDriver.Count(screen, "New Game"));   // the last look is never reached
                Assert.Equal(GameState.QuitApp, Globals.State.State);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        /// <summary>
        /// A game whose Initialize throws, so the exception escapes before any frame runs.
        /// </summary>
        class CrashingGame : Game
        {
            protected override void Initialize()
            {
                throw new InvalidOperationException("The planet cracked.");
            }
        }

        [Fact]
        public void AnExceptionEscapingTheGameShowsTheCrashScreenUntilAButtonIsPressed()
        {
            // Relative paths then resolve against the test output folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            // Two looks at the crash screen a second apart, then X on pad 4 and a third look. The
            // counts of two match the two looks before the button, since the button ends the crash
            // screen.
            Console.SetIn(new StringReader("wait 1\nlook\nwait 1\nlook\np4 X\nwait 1\nlook\n"));
            Console.SetOut(output);
            try
            {
                Tools.Run<CrashingGame>();
            }
            finally
            {
                // Restores the console so later tests do not read from or write into this test's
                // streams.
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }

            Assert.Equal(2, GameDriver.Count(output.ToString(), "An error has occurred: The planet cracked."));
            Assert.Equal(2, GameDriver.Count(output.ToString(), "Press any button to exit."));
        }
    }
}
