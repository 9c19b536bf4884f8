/*
 * Plays the tutorial, the demo and the help pages from the How To Play menu. TutorialPlayer
 * replaces Console.In: it first serves a fixed navigation script, then builds each following
 * command from the live Globals state, aiming and firing in practice steps and pressing A
 * elsewhere. StepRecorder notes each new tutorial step after every update. PlayTutorial connects
 * the two with a fresh storage root and restores the console afterwards. The remaining tests use
 * GameDriver.Play with fixed scripts and check the screen text and final Globals.
 */
using System.Globalization;
using Microsoft.Xna.Framework;
using Xunit;

namespace Guardian.Tests
{
    public class TutorialAndHelpTests
    {
        // Owner on pad 1, main menu, How To Play (menu: Tutorial, Watch Demo, Help, Back).
        const string ToHowToPlay = "Start\nwait 1\nA\nwait 3\n"
            + "DPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\n"
            + "A\nwait 1.5\n";

        // In the tutorial: pause, Quit Tutorial (fourth item), confirm.
        const string QuitTutorial = "Start\nwait 1\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\n"
            + "A\nwait 1\nA\nwait 2\n";

        /// <summary>
        /// A player at the pad: presses A through the tutorial's messages, and in each practice step
        /// steers the targeting cursor with the D-pad to the threat nearest the planet and fires
        /// (or beams). Reads the screen's state from Globals, as the player reads it on screen.
        /// </summary>
        class TutorialPlayer : StringReader
        {
            /// <summary>
            /// Pending script lines; every read serves these before it looks at game state.
            /// </summary>
            readonly Queue<string> lines = new Queue<string>();
            /// <summary>
            /// Optional step at which stopScript is queued once, instead of the usual play.
            /// </summary>
            readonly TutorialGameState stopAt;
            readonly string stopScript;
            /// <summary>
            /// started latches once tutorial mode is seen. stopped is set after the stop script is
            /// queued, so reads return null once the queue empties.
            /// </summary>
            bool started, stopped;
            /// <summary>
            /// Caps the number of state-driven decisions at 4000; past that, ReadLine returns null
            /// and input ends.
            /// </summary>
            int commands;

            public TutorialPlayer(TutorialGameState stopAt = TutorialGameState.None, string stopScript = null)
                : base("")
            {
                this.stopAt = stopAt;
                this.stopScript = stopScript;
                // Navigates to How To Play, then A on its first item, Tutorial.
                Enqueue(ToHowToPlay + "A\nwait 1.5");
            }

            void Enqueue(string script)
            {
                // RemoveEmptyEntries drops the empty piece that a trailing newline leaves behind.
                foreach (string line in script.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    lines.Enqueue(line);
            }

            public override string ReadLine()
            {
                if (lines.Count > 0)
                    return lines.Dequeue();
                // null is a TextReader's end-of-input value, so the script ends there.
                if (stopped || ++commands > 4000)
                    return null;
                TutorialGameState step = Globals.TutorialState.TutorialState;
                // The OR keeps started true after tutorial mode turns off, so a finished tutorial
                // falls through to the main-menu check instead of waiting forever.
                started |= Globals.TutorialState.TutorialMode;
                if (!started)
                    return "wait 0.5";
                if (stopAt != TutorialGameState.None && step == stopAt)
                {
                    Enqueue(stopScript);
                    stopped = true;
                    return "wait 0.5";
                }
                // Back on the main menu after the tutorial, so input ends.
                if (Globals.State.State == GameState.MainMenu)
                    return null;
                // Only these five steps need aiming. In every other step, and while paused, in a
                // message or in a targeting sub-state, the player just presses A and waits.
                bool practice = step == TutorialGameState.TargetCursorMove || step == TutorialGameState.TargetPractice
                    || step == TutorialGameState.SecondaryPractice || step == TutorialGameState.TractorBeam3
                    || step == TutorialGameState.Final2;
                if (!practice || Globals.State.State != GameState.Tutorial
                    || Globals.TutorialState.TargetTutorialState != TutorialGameState.None)
                {
                    Enqueue("wait 0.5");
                    return "A";
                }

                // TractorBeam3 aims at powerups; the other practice steps aim at asteroids.
                IEnumerable<Sprite> targets = step == TutorialGameState.TractorBeam3
                    ? Globals.PowerupManager.PowerupSprites : Globals.AsteroidManager.Sprites;
                // Live sprites only (not free, DieTime negative), nearest to ScreenCenter first;
                // with none available the player waits.
                Sprite target = targets.Where(s => !s.Free && s.DieTime < 0)
                    .OrderBy(s => (s.Position - Constants.ScreenCenter).Length()).FirstOrDefault();
                if (target == null)
                    return "wait 0.5";
                // The cursor stays inside the action-safe area (16 pixels in).
                Vector2 aim = new Vector2(MathHelper.Clamp(target.Position.X, 80, 1200), MathHelper.Clamp(target.Position.Y, 52, 668));
                Vector2 d = aim - Globals.ControllingPlayer.Target.Position;
                if (d.Length() > 20)
                {
                    // The D-pad is held |dx|/400 seconds, clamped to 0.02–1: dx of -200 gives
                    // "DPadLeft 0.50". An axis within 10 pixels is not moved, and once within 20
                    // pixels overall the player fires instead.
                    if (Math.Abs(d.X) > 10)
                        Enqueue(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}", d.X > 0 ? "DPadRight" : "DPadLeft", Math.Clamp(Math.Abs(d.X) / 400, 0.02, 1)));
                    if (Math.Abs(d.Y) > 10)
                        Enqueue(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}", d.Y > 0 ? "DPadDown" : "DPadUp", Math.Clamp(Math.Abs(d.Y) / 400, 0.02, 1)));
                    Enqueue("wait 0.3");
                }
                else if (step == TutorialGameState.TractorBeam3)
                {
                    // X beams the powerup in; three seconds let the beam finish.
                    Enqueue("X\nwait 3");
                }
                else
                {
                    // Holds both triggers for one second to fire both weapons.
                    Enqueue("RightTrigger+LeftTrigger 1\nwait 0.3");
                }
                // Returns the first queued command; the rest follow on later reads.
                return lines.Dequeue();
            }
        }

        /// <summary>The game, noting each tutorial step that it enters.</summary>
        class StepRecorder : GuardianGame
        {
            /// <summary>
            /// Consecutive repeats are collapsed, so Welcome, Welcome, Intro records as Welcome,
            /// Intro; a step entered again after another is added again.
            /// </summary>
            public readonly List<TutorialGameState> Steps = new List<TutorialGameState>();

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                TutorialGameState step = Globals.TutorialState.TutorialState;
                if (step != TutorialGameState.None && (Steps.Count == 0 || Steps[Steps.Count - 1] != step))
                    Steps.Add(step);
            }
        }

        static List<TutorialGameState> PlayTutorial(TutorialPlayer player)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // Each run gets its own empty storage root through XNA_STORAGE_ROOT.
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", GameDriver.NewStorageRoot());
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            Console.SetIn(player);
            // Screen output is discarded; only Steps and Globals are checked.
            Console.SetOut(new StringWriter());
            try
            {
                using (StepRecorder game = new StepRecorder())
                {
                    game.Run();
                    return game.Steps;
                }
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        [Fact]
        public void TutorialRunsEveryStepInOrderThroughItsPracticeAndReturnsToMainMenu()
        {
            // With no stop step, the player plays the whole tutorial.
            List<TutorialGameState> steps = PlayTutorial(new TutorialPlayer());

            // Every step from Welcome on, Final5 apart (nothing schedules it), then Menu.
            TutorialGameState[] expected = Enum.GetValues<TutorialGameState>()
                .Where(s => s != TutorialGameState.None && s != TutorialGameState.Final5).ToArray();
            Assert.Equal(expected, steps);
            Assert.Equal(GameState.MainMenu, Globals.State.State);
            Assert.False(Globals.TutorialState.TutorialMode);
        }

        [Fact]
        public void RestartedTutorialDoesNotKeepSecondaryWeaponSelect()
        {
            // Quit while WeaponSelect1 allows both selects, start the tutorial again and press LB
            // on its first message.
            List<TutorialGameState> steps = PlayTutorial(new TutorialPlayer(TutorialGameState.WeaponSelect1,
                QuitTutorial + "A\nwait 3\nLeftShoulder\nwait 0.5"));

            // The last recorded step is the restarted tutorial's Welcome, reached after the quit.
            Assert.Equal(TutorialGameState.Welcome, steps[steps.Count - 1]);
            // Both select permissions are off after the restart, so LB selected nothing.
            Assert.False(Globals.TutorialState.AllowPrimarySelect);
            Assert.False(Globals.TutorialState.AllowSecondarySelect);
        }

        [Fact]
        public void QuitTutorialFromPauseMenuReturnsToHowToPlayMenu()
        {
            // Pause and look, three downs to Quit Tutorial, A, then look at the confirmation, and
            // A again to confirm.
            string screen = GameDriver.Play(ToHowToPlay + "A\nwait 3\n" + "Start\nwait 1\nlook\n"
                + "DPadDown\nwait 0.5\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 1\nlook\nA\nwait 2\nlook\n");

            Assert.Contains("Quit Tutorial @", screen);
            Assert.Contains("You will lose all progress in the tutorial.", screen);
            Assert.Equal(GameState.HowToPlayMenu, Globals.State.State);
            Assert.False(Globals.TutorialState.TutorialMode);
            // Only text after the last "Quit @" is searched, so the How To Play menu must show
            // after the quit, not only on the first visit.
            Assert.Contains("Watch Demo @", screen.Substring(screen.LastIndexOf("Quit @")));
        }

        [Fact]
        public void WatchDemoPlaysAceROnHardAndStartPausesWithQuitDemo()
        {
            // One Down then A starts Watch Demo. Start pauses it, and two downs then A choose Quit
            // Demo.
            string screen = GameDriver.Play(ToHowToPlay + "DPadDown\nwait 0.5\nA\nwait 5\nlook\n"
                + "Start\nwait 1\nlook\nDPadDown\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 3\n");

            Assert.Contains("Ace R. @", screen);
            Assert.Contains("Quit Demo @", screen);
            // The demo's Hard difficulty is still set after quitting.
            Assert.Equal(GameDifficulty.Hard, Globals.State.Difficulty);
            Assert.Equal(GameState.MainMenu, Globals.State.State);
        }

        [Fact]
        public void IdleOnTitleStartsDemoAndStartLeavesIt()
        {
            // Nobody owns the game on the title: the demo's AI player must still get a pad.
            string screen = GameDriver.Play("Start\nwait 62\nlook\nStart\nwait 1\nlook\n");

            Assert.Contains("Ace R. @", screen);
            Assert.Equal(GameState.SplashScreen, Globals.State.State);
            Assert.False(Globals.AttractMode);
            // The title must appear after the demo's text, not only before it.
            Assert.Contains("Press Start to begin... @", screen.Substring(screen.LastIndexOf("Ace R.")));
        }

        [Fact]
        public void HelpPagesTurnWithShouldersAndWrapAndBGoesBack()
        {
            string screen = GameDriver.Play(ToHowToPlay + "DPadDown\nwait 0.5\nDPadDown\nwait 0.5\nA\nwait 1.5\nlook\n"
                + "RightShoulder\nwait 1\nlook\nLeftShoulder\nwait 1\nLeftShoulder\nwait 1\nlook\nB\nwait 1\nlook\n");

            // Collects "Page" lines up to " @" in first-seen order. Right goes from 1 to 2, Left
            // returns to 1 (already seen), and the second Left wraps to 9.
            string[] pages = screen.Split('\n').Where(l => l.StartsWith("Page ")).Select(l => l.Substring(0, l.IndexOf(" @"))).Distinct().ToArray();
            Assert.Equal(new[] { "Page 1 of 9", "Page 2 of 9", "Page 9 of 9" }, pages);
            Assert.Equal(GameState.HowToPlayMenu, Globals.State.State);
        }
    }
}
