using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Guardian.Tests
{
    /// <summary>
    /// One paid single-player game, signed in as Ann, paused and quit with Quit Game: the storage
    /// root it leaves holds the saved game that the Continue tests start from.
    /// </summary>
    public class SavedGameFixture
    {
        public readonly string Root = GameDriver.NewStorageRoot();
        public readonly string Screen;
        public readonly GameState StateAfterQuit;

        public SavedGameFixture()
        {
            Guide.IsTrialMode = false;
            try
            {
                // Quit Game is the last pause item: DPadUp from Resume wraps to it.
                Screen = GameDriver.Play(SaveAndScoresTests.ToPlay +
                    "Start\nwait 1\nDPadUp\nwait 1\nA\nwait 1\nA\nwait 3\nlook\n", Root);
                StateAfterQuit = Globals.State.State;
                // The save thread runs in real time and may outlive the game's last frame.
                string planet = Path.Combine(Root, "Guardian Preferences - Ann", "PlanetDataSingle.dat");
                for (int i = 0; i < 300 && !(File.Exists(planet) && new FileInfo(planet).Length == 512 * 512 * 4); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }

    public class SaveAndScoresTests : IClassFixture<SavedGameFixture>
    {
        // Ann signs in on the title, then the main menu, New Game, Single Player, Normal, Quick
        // Start, and a few seconds of play.
        public const string ToPlay = "Start\nwait 1\nsignin p1 Ann\nA\nwait 3\nA\nwait 1\nA\nwait 1\nA\nwait 1\nA\nwait 4\n";
        // The same, then Continue Game, Single Player.
        const string ToContinue = "Start\nwait 1\nsignin p1 Ann\nA\nwait 3\nDPadDown\nwait 1\nA\nwait 1\nA\nwait 3\n";
        const int PlanetBytes = 512 * 512 * 4;

        readonly SavedGameFixture saved;

        public SaveAndScoresTests(SavedGameFixture saved)
        {
            this.saved = saved;
        }

        static int Count(string screen, string text)
        {
            return Regex.Matches(screen, "^ ?" + Regex.Escape(text) + " @", RegexOptions.Multiline).Count;
        }

        static string Container(string root)
        {
            return Path.Combine(root, "Guardian Preferences - Ann");
        }

        /// <summary>
        /// A copy of the saved game at wave 3 with the given difficulty and score, and the planet's
        /// surface cleared in a square of the given size centred on the given texture pixel.
        /// </summary>
        string CopySavedGame(string difficulty, int score, int holeX, int holeY, int holeSize)
        {
            string root = GameDriver.NewStorageRoot();
            Directory.CreateDirectory(Container(root));
            XDocument game = XDocument.Load(Path.Combine(Container(saved.Root), "SavedGameSingle.xml"));
            game.Root.Element("State").Element("Score").Value = score.ToString();
            game.Root.Element("State").Element("Wave").Value = "3";
            game.Root.Element("State").Element("Difficulty").Value = difficulty;
            game.Save(Path.Combine(Container(root), "SavedGameSingle.xml"));
            byte[] planet = File.ReadAllBytes(Path.Combine(Container(saved.Root), "PlanetDataSingle.dat"));
            for (int y = holeY - holeSize / 2; y < holeY + holeSize / 2; y++)
                for (int x = holeX - holeSize / 2; x < holeX + holeSize / 2; x++)
                    planet[(y * 512 + x) * 4 + 3] = 0;
            File.WriteAllBytes(Path.Combine(Container(root), "PlanetDataSingle.dat"), planet);
            return root;
        }

        [Fact]
        public void QuitGameWhenPaidSavesTheGameAndPlanetAndReturnsToTheMainMenu()
        {
            Assert.Equal(GameState.MainMenu, saved.StateAfterQuit);
            Assert.Equal(2, Count(saved.Screen, "Continue Game"));
            Assert.True(File.Exists(Path.Combine(Container(saved.Root), "SavedGameSingle.xml")));
            Assert.Equal(PlanetBytes, new FileInfo(Path.Combine(Container(saved.Root), "PlanetDataSingle.dat")).Length);
        }

        [Fact]
        public void QuitGameInTrialSavesNothingAndContinueShowsTheTrialScreen()
        {
            string root = GameDriver.NewStorageRoot();
            // The trial pause menu has Unlock Full Game too; DPadUp still wraps to Quit Game.
            string screen = GameDriver.Play(ToPlay +
                "Start\nwait 1\nDPadUp\nwait 1\nA\nwait 1\nlook\nA\nwait 3\nlook\nDPadDown\nwait 1\nA\nwait 1\nlook\n", root);

            Assert.Equal(2, Count(screen, "Quit Game?"));
            Assert.Equal(2, Count(screen, "Continue Game"));
            Assert.Empty(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            Assert.Equal(GameState.WhyBuy, Globals.State.State);
            Assert.Equal(2, Count(screen, "Full Version Features"));
        }

        [Fact]
        public void ContinueGameRestoresTheSavedStateAndCraters()
        {
            // A hole well off the planet's centre stands for a crater.
            string root = CopySavedGame("Normal", 1234, 256, 120, 40);
            Guide.IsTrialMode = false;
            try
            {
                string screen = GameDriver.Play(ToContinue + "look\n", root);

                Assert.Equal(GameState.Paused, Globals.State.State);
                Assert.Equal(2, Count(screen, "Resume"));
                Assert.Equal(2, Count(screen, "Wave: 3   Score: 1,234"));
                Color[] surface = new Color[512 * 512];
                Globals.Planet.crateredPlanetTexture.GetData(surface);
                Assert.Equal(0, surface[120 * 512 + 256].A);
                Assert.NotEqual(0, surface[256 * 512 + 256].A);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void CooperativeGameQuitsToItsOwnSaveAndContinuesWithThePlayersJoined()
        {
            // On the join screen a join clears everyone's ready, so both pads join, then both
            // ready.
            const string join = "A\nwait 1\np2 A\nwait 1\nA\nwait 1\np2 A\nwait 6\n";
            string root = GameDriver.NewStorageRoot();
            string container = Path.Combine(root, "Guardian Preferences");
            Guide.IsTrialMode = false;
            try
            {
                GameDriver.Play("Start\nwait 1\nA\nwait 3\nA\nwait 1\nDPadDown\nwait 1\nA\nwait 1\nA\nwait 1\n" + join +
                    "Start\nwait 1\nDPadUp\nwait 1\nA\nwait 1\nA\nwait 3\n", root);
                for (int i = 0; i < 300 && !(File.Exists(Path.Combine(container, "PlanetDataCooperative.dat")) &&
                    new FileInfo(Path.Combine(container, "PlanetDataCooperative.dat")).Length == PlanetBytes); i++)
                    Thread.Sleep(100);
                Assert.False(File.Exists(Path.Combine(container, "SavedGameSingle.xml")));
                XDocument game = XDocument.Load(Path.Combine(container, "SavedGameCooperative.xml"));
                game.Root.Element("State").Element("Score").Value = "777";
                game.Save(Path.Combine(container, "SavedGameCooperative.xml"));

                // Continue Game, Cooperative, the same two pads join.
                string screen = GameDriver.Play("Start\nwait 1\nA\nwait 3\nDPadDown\nwait 1\nA\nwait 1\nDPadDown\nwait 1\nA\nwait 1\n" +
                    join + "look\n", root);

                Assert.Equal(GameState.Paused, Globals.State.State);
                Assert.Equal(2, Globals.PlayerManager.Players.Count);
                Assert.Equal(2, Count(screen, "Wave: 1   Score: 777"));
                Assert.Equal(2, Count(screen, "Player 2"));
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void AGameRemovedAtGameOverStaysRemovedWhenPreferencesAreSavedAfter()
        {
            // The saved planet has lost its centre. Continued, it is quit and saved again, then
            // continued (the main menu keeps Continue Game selected) and resumed: the game is over
            // at once and its save is removed. Options and back to the main menu (up from New
            // Game: Exit, How To Play, Options) saves preferences.
            string root = CopySavedGame("Easy", 500, 256, 256, 40);
            Guide.IsTrialMode = false;
            try
            {
                GameDriver.Play(ToContinue + "DPadUp\nwait 1\nA\nwait 1\nA\nwait 5\n" +
                    "A\nwait 1\nA\nwait 3\nA\nwait 25\nB\nwait 1\n" +
                    "DPadUp\nwait 1\nDPadUp\nwait 1\nDPadUp\nwait 1\nA\nwait 1\nB\nwait 10\n", root);

                Assert.Equal(GameState.MainMenu, Globals.State.State);
                Assert.True(File.Exists(Path.Combine(Container(root), "Preferences.xml")));
                Assert.False(File.Exists(Path.Combine(Container(root), "SavedGameSingle.xml")));
                Assert.False(Globals.SavedGameSingleExists);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        /// <summary>
        /// The strings seen under each high-score heading, keyed by the heading.
        /// </summary>
        static Dictionary<string, string> ByHeading(string screen)
        {
            Dictionary<string, string> pages = new Dictionary<string, string>();
            string heading = "";
            foreach (string line in screen.Split('\n'))
            {
                if (line.Contains("H I G H   S C O R E S"))
                    heading = line.Substring(0, line.IndexOf(" @")).Trim();
                pages[heading] = (pages.TryGetValue(heading, out string seen) ? seen : "") + line + "\n";
            }
            return pages;
        }

        [Fact]
        public void HighScoresShowsSampleTablesByPageAndKindAndBackReturns()
        {
            // In trial Continue Game stays enabled, so High Scores is two down. Normal is shown
            // first; RB, LB, LB go to Hard, Normal, Easy; X to Global, where a held D-pad
            // scrolls, and X again to Cooperative.
            string screen = GameDriver.Play("Start\nwait 1\nA\nwait 3\nDPadDown\nwait 1\nDPadDown\nwait 1\nA\nwait 1\nlook\n" +
                "RightShoulder\nwait 0.5\nlook\nLeftShoulder\nwait 0.5\nLeftShoulder\nwait 0.5\nlook\n" +
                "X\nwait 0.5\nlook\nDPadDown 5\nlook\nX\nwait 0.5\nlook\nB\nwait 1\nlook\n");

            Dictionary<string, string> pages = ByHeading(screen);
            Assert.Equal(2, Count(pages["L O C A L   H I G H   S C O R E S   -   N o r m a l"], "4,143"));
            Assert.Equal(2, Count(pages["L O C A L   H I G H   S C O R E S   -   N o r m a l"], "Rookie"));
            Assert.Equal(2, Count(pages["L O C A L   H I G H   S C O R E S   -   H a r d"], "6,214"));
            Assert.Equal(2, Count(pages["L O C A L   H I G H   S C O R E S   -   E a s y"], "3,314"));
            // Two looks at the Global page: rows 1 to 10, then, scrolled to the end, 41 to 50.
            string global = pages["G L O B A L   H I G H   S C O R E S   -   E a s y"];
            Assert.Equal(2, Count(global, "1."));
            Assert.Equal(2, Count(global, "50."));
            Assert.Equal(2, Count(pages["C O O P E R A T I V E   H I G H   S C O R E S   -   E a s y"], "3,728"));
            Assert.Equal(GameState.MainMenu, Globals.State.State);
            Assert.Equal(2, Count(screen, "New Game"));
        }

        [Fact]
        public void HighScoresAfterAGameMarksTheLastGamesRowOnItsPage()
        {
            // The saved planet has lost its centre: resumed, the game is over at once, and its
            // 500 points rank second on the Easy table, after Nova's 3,314. Back on the main
            // menu (up from New Game: Exit, How To Play, Options), High Scores opens on that page.
            string root = CopySavedGame("Easy", 500, 256, 256, 40);
            Guide.IsTrialMode = false;
            try
            {
                string screen = GameDriver.Play(ToContinue + "A\nwait 25\nB\nwait 1\nlook\n" +
                    "DPadUp\nwait 1\nDPadUp\nwait 1\nDPadUp\nwait 1\nDPadUp\nwait 1\nA\nwait 1\nlook\n", root);

                Assert.Equal(GameState.HighScoreDisplay, Globals.State.State);
                Assert.Equal(1, Globals.LastHighScoreIndex);
                Assert.Equal(2, Count(screen, "New Game"));
                Assert.Equal(2, Count(screen, "L O C A L   H I G H   S C O R E S   -   E a s y"));
                Assert.Equal(2, Count(screen, "Ann"));
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
