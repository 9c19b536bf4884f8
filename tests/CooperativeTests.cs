using Xunit;

namespace Guardian.Tests
{
    public class CooperativeTests
    {
        // Title, main menu, New Game, Cooperative, Easy: the join screen.
        const string JoinScreen = "Start\nwait 1\nA\nwait 3\nA\nwait 1\nDPadDown\nwait 1\nA\nwait 1\nA\nwait 2\n";

        // Two pads join and get ready: play starts.
        const string TwoPlayerGame = JoinScreen + "p1 A\nwait 0.5\np2 A\nwait 0.5\np1 A\nwait 0.5\np2 A\nwait 4\n";

        [Fact]
        public void JoinedPadsThatAreAllReadyStartACooperativeGame()
        {
            // Four pads join, pad 4 leaves, pad 3 changes its controls and signs in, pad 1 is ready,
            // takes it back and is ready again; the game starts only when pad 3, the last, is ready.
            string screen = GameDriver.Play(JoinScreen +
                "p1 A\nwait 0.5\np2 A\nwait 0.5\np3 A\nwait 0.5\np4 A\nwait 0.5\np4 B\nwait 0.5\n" +
                "p3 Y\nwait 0.5\np3 X\nsignin p3 Cy\nwait 0.5\nlook\n" +
                "p1 A\nwait 0.5\np1 B\nwait 0.5\np1 A\nwait 0.5\np2 A\nwait 0.5\nlook\n" +
                "p3 A\nwait 4\nlook\n");
            Assert.Equal(GameState.Playing, Globals.State.State);
            int join = screen.IndexOf("Wave: 1");
            string joinScreen = screen.Substring(0, join);
            Assert.Equal(4, GameDriver.Count(joinScreen, "Controls: Controls 2"));   // pad 3 still not ready in both looks
            Assert.Equal(4, GameDriver.Count(joinScreen, "Sign In"));          // pads 1 and 2 before they are ready; pad 3 signed in
            Assert.Equal(3, Globals.PlayerManager.Players.Count);
            foreach (string name in new[] { "Player 1", "Player 2", "Cy", "Wave: 1   Score: 0" })
                Assert.Equal(2, GameDriver.Count(screen.Substring(join), name));
        }

        [Fact]
        public void LonePlayerCannotGetReady()
        {
            string screen = GameDriver.Play(JoinScreen + "p1 A\nwait 0.5\np1 A\nwait 0.5\nlook\n");

            Assert.Equal(2, GameDriver.Count(screen, "Multiplayer games require at least two players."));
            Assert.False(Globals.PlayerManager.Players[0].ReadyForGame);
            Assert.Equal(GameState.PlayerJoin, Globals.State.State);
        }

        [Fact]
        public void BOnAnEmptySlotReturnsToTheMainMenu()
        {
            GameDriver.Play(JoinScreen + "p1 A\nwait 0.5\np2 B\nwait 1\n");

            Assert.Equal(GameState.MainMenu, Globals.State.State);
        }

        [Fact]
        public void DisconnectedPadStopsPlayUntilItIsPluggedBackIn()
        {
            string screen = GameDriver.Play(TwoPlayerGame + "unplug p2\nwait 1\nlook\nplug p2\nwait 2\nlook\n");

            Assert.Equal(2, GameDriver.Count(screen, "Controller Disconnected"));
            Assert.Equal(GameState.Playing, Globals.State.State);
        }

        [Fact]
        public void VibrationToggleInPauseOptionsActsOnThePlayerWhoPaused()
        {
            // Player 2 pauses; Options is the fourth item (trial), Vibration the third.
            string screen = GameDriver.Play(TwoPlayerGame +
                "p2 Start\nwait 1\np2 DPadDown\nwait 0.5\np2 DPadDown\nwait 0.5\np2 DPadDown\nwait 0.5\np2 A\nwait 1\n" +
                "p2 DPadDown\nwait 0.5\np2 DPadDown\nwait 0.5\np2 A\nwait 0.5\nlook\n");

            Assert.Equal(2, GameDriver.Count(screen, "Vibration: Off"));
            Assert.False(Globals.PlayerManager.Players[1].Preferences.VibrateEnabled);
            Assert.True(Globals.GameOwner.Preferences.VibrateEnabled);
        }

        [Fact]
        public void NewGameResetsThePowerupRecipientRota()
        {
            // A cooperative game hands a primary upgrade to player 1, so the next goes to player 2;
            // then a single-player game (main menu clears the players, the owner is added, the new
            // game resets them) must still hand its upgrades to its one player.
            GameDriver.Play(TwoPlayerGame);
            PlayerManager manager = Globals.PlayerManager;
            manager.SplitPowerup(manager.Players[0], MaxEnergy());

            manager.RemovePlayers();
            manager.AddPlayer(Globals.GameOwner);
            Globals.Game.ResetGame();
            manager.SplitPowerup(Globals.GameOwner, MaxEnergy());

            Assert.Equal(1.1f, Globals.GameOwner.WeaponChargeMax, 3);
        }

        static PowerupSprite MaxEnergy()
        {
            return new PowerupSprite { PowerupClass = PowerupClass.Energy, PowerupType = PowerupType.PrimaryMaxEnergy };
        }
    }
}
