using Xunit;

namespace Guardian.Tests
{
    public class GameTests
    {

        [Fact]
        public void StartReachesTitleThenMainMenuAndExitEndsThroughTrialScreen()
        {
            // The logo, the title, Start to the main menu, Exit to the trial screen, B to the end:
            // the last look finds the program gone, so each screen is seen once (text and shadow).
            string screen = GameDriver.Play("wait 12\nlook\nsignin p1 Ann\nStart\nwait 3\nlook\nDPadUp\nwait 0.5\nA\nwait 1\nlook\nB\nwait 5\nlook\n");

            Assert.Equal(2, GameDriver.Count(screen, "Press Start to begin..."));
            foreach (string item in new[] { "New Game", "Continue Game", "High Scores", "Options", "Unlock Full Game", "How To Play", "Exit" })
                Assert.Equal(2, GameDriver.Count(screen, item));
            Assert.Equal(2, GameDriver.Count(screen, "Full Version Features"));
        }
    }
}
