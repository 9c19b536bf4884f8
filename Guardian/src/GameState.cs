/*
 * Lists 72 screens and steps of the game flow, from start-up and menus through play, waves,
 * tutorial, loading and exit. Values follow declaration order from None = 0 to QuickStartHelp =
 * 71, so inserting or removing a member renumbers every member after it, which matters anywhere a
 * state is stored or cast to an integer. Because None is 0, an unset GameState field, such as any
 * in a fresh GameStateStackItem, holds None. The enum defines no transitions; numbered pairs such
 * as HighScoreEntry and HighScoreEntry2 are simply separate values.
 */
namespace Guardian
{
    /// <summary>
    /// Enumeration which describes the possible states of the game.
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// Nothing is happening
        /// </summary>
        None,

        /// <summary>
        /// Initializes catagory display for start menu
        /// </summary>
        Starting,

        /// <summary>
        /// Starts single player game
        /// </summary>
        StartSingle,

        /// <summary>
        /// Main menu for selecting playing mode
        /// </summary>
        MainMenu,

        /// <summary>
        /// Display and alter options on the planet
        /// </summary>
        OptionsMenu,

        /// <summary>
        /// Options display during pause mode
        /// </summary>
        PauseOptionsMenu,

        /// <summary>
        /// Gamer controls help dispay
        /// </summary>
        HelpDisplay,

        /// <summary>
        /// Game display and action
        /// </summary>
        Playing,

        /// <summary>
        /// Pauses the game
        /// </summary>
        Paused,

        /// <summary>
        /// Begin entry of player initials for high score save
        /// </summary>
        HighScoreEntry,

        /// <summary>
        /// Reset the high score display and sprite setup 
        /// </summary>
        HighScoreEntry2,

        /// <summary>
        /// Display sorted list of high scores
        /// </summary>
        HighScoreDisplay,

        /// <summary>
        /// Unpause the game and return to Play
        /// </summary>
        Resume,

        /// <summary>
        /// Reset the game for a new try
        /// </summary>
        Restart,

        /// <summary>
        /// Wait for the game rendering to stop before exiting
        /// </summary>
        WaitEnd,

		/// <summary>
		/// Indicates that the game has been stopped due to a disconnect of a controller
		/// </summary>
		Disconnect,

		/// <summary>
		/// Indicates that we are displaying controls
		/// </summary>
		ControlsDisplay,

		/// <summary>
		/// Display wave transition state screen wait period
		/// </summary>
		WaveTransitionWait,

		/// <summary>
		/// Display wave transition state screen
		/// </summary>
		WaveTransition,

		/// <summary>
		/// Wait before the next wave starts
		/// </summary>
		NextWaveWait,

		/// <summary>
		/// Unlit the game for the next scheduled start time
		/// </summary>
		NextWaveStart,
		/// <summary>
		/// Unpause the game and return to Play
		/// </summary>
		NextWaveStart2,

        /// <summary>
        /// Prompt for sign in
        /// </summary>
        SignIn,

        /// <summary>
        /// Quit the game and return to the game home page
        /// </summary>
        Exit,

        /// <summary>
        /// Waits until audio finishes before leaving high score screen
        /// </summary>
        Wait,

        /// <summary>
        /// Exits the app
        /// </summary>
        Pop,

        /// <summary>
        /// Entering top ten display
        /// </summary>
        TopTenDisplay,

        /// <summary>
        /// Splash screen indicating we are loading something or other
        /// </summary>
        SplashScreen,

        /// <summary>
        /// Indicates we are starting the load
        /// </summary>
        StartLoad,

        /// <summary>
        /// Indicates that we are loading
        /// </summary>
        Loading,

        /// <summary>
        /// Indicates that we have completed the load
        /// </summary>
        LoadComplete,

        /// <summary>
        /// Indicates we are restarting the game
        /// </summary>
        RestartSplash,

        /// <summary>
        /// Dislays a message indicating that the player needs to unlock/purchase the game in shared mode
        /// </summary>
        NoPurchaseAllowed,

        /// <summary>
        /// Displays for a prompt to quit the game
        /// </summary>
        QuitGame,

        /// <summary>
        /// Restarts the game play loop after a game is loaded
        /// </summary>
        RestartSavedGame,

		/// <summary>
		/// Restarts the game play loop after a cooperative game is loaded
		/// </summary>
		RestartSavedCooperativeGame,

		/// <summary>
		/// Show the logo screen at the beginning of the game prior to the planet showing up
		/// </summary>
		StartLogoScreen,

		/// <summary>
		/// Logo screen
		/// </summary>
        LogoScreen,
        
		/// <summary>
		/// Transition out of logo screen
		/// </summary>
		LogoTransition,
		
		/// <summary>
		/// Show the unlock game screen
		/// </summary>
		UnlockGame,

		/// <summary>
		/// Start the tutorial
		/// </summary>
		StartTutorial,
		
		/// <summary>
		/// Show the tutorial dialog box
		/// </summary>
		Tutorial,

		/// <summary>
		/// Perform the text transition animation
		/// </summary>
		TutorialTransition,

		/// <summary>
		/// Indicates we are in a transition delay state
		/// </summary>
		TutorialTransitionDelay,

		/// <summary>
		/// Wait for player to move on with tutorial
		/// </summary>
		TutorialWait,

		/// <summary>
		/// Quit the tutorial
		/// </summary>
		TutorialQuit,

		/// <summary>
		/// Display a prompting to asking if it is ok to quit a game
		/// </summary>
		QuitPrompt,

		/// <summary>
		/// Display a prompting to asking if it is ok to quit a tutorial
		/// </summary>
		QuitTutorialPrompt,

        /// <summary>
        /// Enter movable HUD adjustment mode
        /// </summary>
        SetHudPosition,

        /// <summary>
        /// Display a prompt asking to restart the game from the beginning
        /// </summary>
        RestartPrompt,

        /// <summary>
        /// Display a select game mode screen
        /// </summary>
        SelectGameMode,
        
		/// <summary>
		/// SelectContinueMode is 51, right after SelectGameMode at 50. StartContinueSingle2 at 54
		/// is not adjacent to StartContinueSingle at 52, so a state's second step is not always its
		/// value plus one.
		/// </summary>
		SelectContinueMode,

		/// <summary>
        /// Begins a single player continue game mode
        /// </summary>
        StartContinueSingle,

        /// <summary>
        /// Begins a cooperative game mode
        /// </summary>
        StartContinueCooperative,

        /// <summary>
        /// Tells the game to complete the start of a single player game
        /// </summary>
        StartContinueSingle2,

        /// <summary>
        /// Begins a single player game mode
        /// </summary>
        StartSinglePlayer,

        /// <summary>
        /// Begins a cooperative game mode
        /// </summary>
        StartCooperative,

		/// <summary>
		/// Indicates a player join to a game
		/// </summary>
		PlayerJoin,

		/// <summary>
		/// Start an easy game
		/// </summary>
		StartEasy,

		/// <summary>
		/// Start a normal game
		/// </summary>
		StartNormal,

		/// <summary>
		/// Start a hard game
		/// </summary>
		StartHard,

		/// <summary>
		/// Start a legendary game
		/// </summary>
		StartLegendary,

		/// <summary>
		/// Prompt user for which game level to play
		/// </summary>
		StartDifficulty,

		/// <summary>
		/// Show the controls
		/// </summary>
		SelectControls,


		/// <summary>
		/// Show the pay screen for the demo game
		/// </summary>
		WhyBuy,

		/// <summary>
		/// Show the quit app screen
		/// </summary>
		QuitApp,

		/// <summary>
		/// Fade the guardian out before the quit app got to the marketplace
		/// </summary>
		QuitFade,

		/// <summary>
		/// StartCooperativeGame1 is 67 and StartCooperativeGame2 follows at 68. Both are separate
		/// from StartCooperative at 56 and StartContinueCooperative at 53, so a check for one
		/// cooperative start state does not match the others.
		/// </summary>
		StartCooperativeGame1,

		StartCooperativeGame2,

		/// <summary>
		/// HowToPlayMenu is 69, and StartAttractMode and QuickStartHelp after it hold 70 and 71,
		/// the highest values. Adding a member at the end is therefore the only change that keeps
		/// every existing value.
		/// </summary>
		HowToPlayMenu,

        /// <summary>
        /// Displays attract movie with loop
        /// </summary>
        StartAttractMode,

        /// <summary>
        /// Show the auto start help text
        /// </summary>
        QuickStartHelp,
    }
}
