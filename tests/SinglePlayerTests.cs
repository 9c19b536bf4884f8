using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Guardian.Tests
{
    public class SinglePlayerTests
    {
        // Logo skipped, owner taken on the title, main menu; then New Game, Single Player: the
        // difficulty menu, with Normal selected.
        const string MainMenu = "Start\nwait 1\nStart\nwait 3\n";
        const string DifficultyMenu = MainMenu + "A\nwait 1\nA\nwait 1\n";
        // A on Normal, A on Quick Start: play has begun.
        const string PlayNormal = DifficultyMenu + "A\nwait 1\nA\nwait 1\n";

        // The x of each "Player 1" the HUD drew, one per look (the first of the text and its shadow).
        static List<int> PlayerNameX(string screen)
        {
            return Regex.Matches(screen, @"Player 1 @ \((\d+), \d+\)\r?\n(?:Player 1 @ [^\n]*\n)")
                .Select(m => int.Parse(m.Groups[1].Value)).ToList();
        }

        [Fact]
        public void NewSinglePlayerGameLaunchesTheSatelliteAndAsteroidsCome()
        {
            // Start on Quick Start, as its hint says, begins play unpaused.
            string screen = GameDriver.Play(DifficultyMenu + "A\nwait 1\nStart\nwait 1\nlook\nwait 4\n");

            Assert.Equal(2, GameDriver.Count(screen, "L a u n c h i n g"));
            Assert.Equal(2, GameDriver.Count(screen, "Wave: 1   Score: 0"));
            Assert.Equal(0, GameDriver.Count(screen, "Resume"));
            Assert.Equal(GameState.Playing, Globals.State.State);
            Assert.True(Globals.AsteroidManager.AsteroidCount > 0);
        }

        [Fact]
        public void EasyAndNormalPutTheirValuesInForce()
        {
            GameDriver.Play(DifficultyMenu + "DPadUp\nwait 1\nA\nwait 1\n");
            Assert.Equal(GameState.QuickStartHelp, Globals.State.State);
            Assert.Equal(GameDifficulty.Easy, Globals.State.Difficulty);
            Assert.Equal(120f, Constants.ShipEarliestSpawnTime);
            Assert.Equal(22, Constants.AsteroidsPerWave);

            GameDriver.Play(DifficultyMenu + "A\nwait 1\n");
            Assert.Equal(GameDifficulty.Normal, Globals.State.Difficulty);
            Assert.Equal(30f, Constants.ShipEarliestSpawnTime);
            Assert.Equal(27, Constants.AsteroidsPerWave);
        }

        [Fact]
        public void HardInTrialShowsTheTrialScreenAndBGoesBackToTheMainMenu()
        {
            string screen = GameDriver.Play(DifficultyMenu + "DPadDown\nwait 1\nA\nwait 1\nlook\nB\nwait 1\n");

            Assert.Equal(2, GameDriver.Count(screen, "Full Version Features"));
            Assert.Equal(GameState.MainMenu, Globals.State.State);
        }

        [Fact]
        public void HardWhenPaidStartsAtHard()
        {
            Guide.IsTrialMode = false;
            try
            {
                GameDriver.Play(DifficultyMenu + "DPadDown\nwait 1\nA\nwait 1\n");
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
            Assert.Equal(GameState.QuickStartHelp, Globals.State.State);
            Assert.Equal(GameDifficulty.Hard, Globals.State.Difficulty);
            Assert.Equal(5, Constants.ShipMaxPerWave);
        }

        [Fact]
        public void PauseFreezesPlayAndStartOrResumeGoesOnWhereItWas()
        {
            // 3 s of play; paused 3 s, Resume (A); 2 s; paused 3 s, Start; 2 s. Each resume spends
            // 1 s waiting before play goes on, so about 3 + 1 + 1 s are played.
            string screen = GameDriver.Play(PlayNormal + "wait 2\nStart\nwait 3\nlook\nA\nwait 2\nStart\nwait 3\nStart\nwait 2\n");

            Assert.Equal(2, GameDriver.Count(screen, "Resume"));
            Assert.Equal(GameState.Playing, Globals.State.State);
            Assert.InRange(Globals.State.TotalGameTime, 4.5, 6.0);
            Assert.True(Globals.AsteroidManager.AsteroidCount > 0);
        }

        [Fact]
        public void RestartStartsAFreshGameAtTheSameDifficulty()
        {
            // Easy, 4 s of play, pause, Restart (third item in trial), A on the prompt.
            string screen = GameDriver.Play(DifficultyMenu + "DPadUp\nwait 1\nA\nwait 1\nA\nwait 4\n" +
                "Start\nwait 1\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 1\nlook\nA\nwait 0.5\n");

            Assert.Equal(2, GameDriver.Count(screen, "Restart Game?"));
            Assert.Equal(GameState.Playing, Globals.State.State);
            Assert.Equal(GameDifficulty.Easy, Globals.State.Difficulty);
            Assert.Equal(22, Constants.AsteroidsPerWave);
            Assert.InRange(Globals.State.TotalGameTime, 0.0, 1.0);
        }

        [Fact]
        public void OptionsTogglesFlipTheirLabelsActAndAreSavedOnLeaving()
        {
            // Paid: main menu, Options (third item up from New Game); A on Music, Sound Effects and
            // Vibration; Controls: RB, B; B to the main menu.
            string root = GameDriver.NewStorageRoot();
            string screen;
            Guide.IsTrialMode = false;
            try
            {
                screen = GameDriver.Play(MainMenu + "DPadUp\nwait 0.5\nDPadUp\nwait 0.5\nDPadUp\nwait 0.5\nA\nwait 1\nlook\n" +
                    "A\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 1\n" +
                    "RightShoulder\nwait 0.5\nB\nwait 1\nlook\nB\nwait 2\n", root);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }

            foreach (string label in new[] { "Music: ", "Sound Effects: ", "Vibration: " })
            {
                Assert.Equal(2, GameDriver.Count(screen, label + "On"));
                Assert.Equal(2, GameDriver.Count(screen, label + "Off"));
            }
            Assert.Equal(2, GameDriver.Count(screen, "Controls: Default"));
            Assert.Equal(2, GameDriver.Count(screen, "Controls: Controls 2"));
            Assert.Equal(MusicState.Stopped, Globals.MusicState);
            Assert.Equal(ControllerSet.Set3, Globals.GameOwner.Controls.ControllerSet);

            XElement prefs = XElement.Load(Path.Combine(root, "Guardian Preferences", "Preferences.xml"));
            Assert.Equal("false", prefs.Element("MusicEnabled").Value);
            Assert.Equal("false", prefs.Element("EffectsEnabled").Value);
            Assert.Equal("false", prefs.Element("VibrateEnabled").Value);
            Assert.Equal("Set3", prefs.Element("Controls").Value);
        }

        [Fact]
        public void OptionsInTrialSaveNoPreferences()
        {
            // Options (fourth item in trial), Music off, B to the main menu: trial mode saves nothing.
            string root = GameDriver.NewStorageRoot();
            GameDriver.Play(MainMenu + "DPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 1\nA\nwait 0.5\nB\nwait 2\n", root);

            Assert.False(Globals.GameOwner.Preferences.MusicEnabled);
            Assert.Equal(GameState.MainMenu, Globals.State.State);
            Assert.False(File.Exists(Path.Combine(root, "Guardian Preferences", "Preferences.xml")));
        }

        [Fact]
        public void HudPositionMovesTheHudBetweenTheEdgeAndTheTitleSafeInset()
        {
            // Pause, Options (fourth item in trial), HUD Position (fifth); stick left, D-pad right.
            string screen = GameDriver.Play(PlayNormal + "Start\nwait 1\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 1\n" +
                "DPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 1\nlook\n" +
                "LeftThumbstickLeft 1.5\nlook\nDPadRight 1.5\nlook\n");

            // The name is drawn 20 px into the HUD (its first copy 2 px further); the HUD's corner is
            // the screen's at 0 and 4 px inside the title-safe area at 1.
            int inset = Globals.TitleSafeArea.Left + 4 + 22;
            Assert.Equal(new List<int> { inset, 22, inset }, PlayerNameX(screen));
        }

        [Fact]
        public void ShipFireIntervalStopsAtItsFloorAfterManyWaves()
        {
            // NextWaveStart2 is the state in which the wave transition starts the next wave.
            GameDriver.Play(PlayNormal);
            for (int i = 0; i < 40; i++)
            {
                Globals.Game.SetGameState(GameState.NextWaveStart2);
            }

            Assert.Equal(41, Globals.State.Wave);
            Assert.Equal(Constants.ShipMinFireInterval, Globals.State.ShipFireInterval);
        }
    }
}
