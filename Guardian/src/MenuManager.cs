/*
 * Owns the game's menus as Menu objects, keeps one of them active and forwards navigation,
 * selection, Update and Draw to it. Each Build method creates its menu once and later Resets and
 * repopulates it. Builders read current globals into item lists and labels: trial mode, tutorial
 * and attract flags, and preferences. Each Activate method rebuilds a menu, picks an initial item
 * and makes it active. Items carry either a GameState to switch to or a delegate; the toggle
 * delegates flip a setting and rebuild both options menus so their labels match. Nothing draws
 * until ExternalSpriteBatch and ExternalSpriteFont are set and a menu is activated.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Guardian
{
    public class MenuManager : DrawableGameComponent
    {
        /// <summary>
        /// Not created in this class; it must be assigned through ExternalSpriteBatch before Draw
        /// runs with an active menu.
        /// </summary>
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        /// <summary>
        /// Null until an Activate call; LoadContent builds the main menu without activating it, so
        /// Update, Draw and navigation do nothing until then.
        /// </summary>
        Menu activeMenu;
        /// <summary>
        /// Each menu object is created on first build and reused afterwards, which lets
        /// SaveSelected and RestoreSelected carry the cursor across rebuilds.
        /// </summary>
        Menu mainMenu;
        Menu optionsMenu;
        Menu pauseMenu;
        Menu pauseOptionsMenu;
        Menu difficultyMenu;
        Menu gameModeMenu;
        Menu continueModeMenu;
        Menu howToPlayMenu;
        public SpriteBatch ExternalSpriteBatch
        {
            get { return spriteBatch; }
            set { spriteBatch = value; }
        }
        public SpriteFont ExternalSpriteFont
        {
            get { return spriteFont; }
            set { spriteFont = value; }
        }
        //
        // Constructor and initializer
        //

        public MenuManager(Game game)
            : base(game)
        {
        }
        public override void Initialize()
        {
            base.Initialize();
        }
        protected override void LoadContent()
        {
            base.LoadContent();
            // Building here lets ActivateMainMenu simply switch to the existing menu later.
            BuildMainMenu();
        }
        /// <summary>
        /// Trial status adds or removes an Unlock Full Game item in both menus, shifting the
        /// positions of the items after it, so both are rebuilt.
        /// </summary>
        public void HandleTrialModeChange()
        {
            BuildMainMenu();
            BuildPauseMenu();
        }
        /// <summary>
        /// Height is one separation per item plus 10, plus one more separation for a Back row, and
        /// the box is then centred vertically. With separation S, four items and Back: 4S + 10 + S
        /// = 5S + 10, and Y = ScreenSize.Y / 2 − (5S + 10) / 2, with the height halved by integer
        /// division. With no active menu, Constants.MenuBounds is returned as is; Rectangle is a
        /// struct, so editing the copy leaves the constant alone.
        /// </summary>
        public Rectangle GetMenuBounds()
        {
            Rectangle menuBounds = Constants.MenuBounds;
            if (activeMenu != null)
            {
                menuBounds.Height =  Constants.MenuItemSeparation * activeMenu.MenuItemCount + 10;
                if (activeMenu.ShowBack)
                {
                    menuBounds.Height += Constants.MenuItemSeparation;
                }
                menuBounds.Y = (int)(Constants.ScreenSize.Y / 2 - menuBounds.Height / 2);
            }
            return menuBounds;
        }
        
        /// <summary>
        /// Only requests a game-state change to the menu's PreviousState and does not set
        /// activeMenu itself; GameState.None means the menu has no back target, so nothing happens.
        /// </summary>
        public void ActivatePreviousMenu()
        {
            if (activeMenu != null && activeMenu.PreviousState != GameState.None)
            {
                Globals.Game.SetGameState(activeMenu.PreviousState);
            }
        }
        /// <summary>
        /// Unlike the other Activate methods, it reuses an existing main menu without rebuilding or
        /// reselecting, so the previous cursor position is kept.
        /// </summary>
        public void ActivateMainMenu()
        {
            if (mainMenu == null)
            {
                BuildMainMenu();
            }
            activeMenu = mainMenu;
        }
        public void ActivateHowToPlayMenu()
        {
            BuildHowToPlayMenu();
            // Opens on Tutorial each time, whatever selection the build saved.
            howToPlayMenu.SelectMenuItem(0);
            activeMenu = howToPlayMenu;
        }
        public void ActivateOptionsMenu()
        {
            BuildOptionsMenu();
            // The build restores the previously saved cursor, but this moves it back to the first
            // item; only rebuilds triggered by toggles keep the cursor in place.
            optionsMenu.SelectMenuItem(0);
            activeMenu = optionsMenu;
        }
        public void ActivatePauseOptionsMenu()
        {
            BuildPauseOptionsMenu();
            pauseOptionsMenu.SelectMenuItem(0);
            activeMenu = pauseOptionsMenu;
        }
        public void ActivatePauseMenu()
        {
            BuildPauseMenu();
            pauseMenu.SelectMenuItem(0);
            activeMenu = pauseMenu;
        }
        public void ActivateDifficultyMenu()
        {
            BuildDifficultyMenu();
            // The default index points into Easy, Normal, Hard and Legendary at positions 0 to 3,
            // in the order BuildDifficultyMenu adds them.
            difficultyMenu.SelectMenuItem(Tools.GetDefaultDifficultyIndex());
            activeMenu = difficultyMenu;
        }
        public void ActivateContinueModeMenu()
        {
            BuildContinueModeMenu();
            continueModeMenu.NextMenuItem(-1);
            activeMenu = continueModeMenu;
        }
        public void ActivateGameModeMenu()
        {
            BuildGameModeMenu();
            gameModeMenu.SelectMenuItem(0);
            activeMenu = gameModeMenu;
        }
        
        //
        // Menu build functions
        //
        
        public void BuildContinueModeMenu()
        {
            if (continueModeMenu == null)
            {
                continueModeMenu = new Menu();
                // ShowBack is set only when the menu is first created, not on later rebuilds.
                continueModeMenu.ShowBack = true;
            }
            else
            {
                continueModeMenu.Reset();
            }
            continueModeMenu.AddMenuItem("Single Player", GameState.StartContinueSingle);
            continueModeMenu.AddMenuItem("Cooperative", GameState.StartContinueCooperative);
            // PreviousState is what ActivatePreviousMenu switches to, so Back here returns to the
            // main menu.
            continueModeMenu.PreviousState = GameState.MainMenu;
            continueModeMenu.SelectMenuItem(0);
        }
        public void BuildGameModeMenu()
        {
            if (gameModeMenu == null)
            {
                gameModeMenu = new Menu();
                gameModeMenu.ShowBack = true;
            }
            else
            {
                gameModeMenu.Reset();
            }
            gameModeMenu.AddMenuItem("Single Player", GameState.StartSinglePlayer);
            gameModeMenu.AddMenuItem("Cooperative", GameState.StartCooperative);
            gameModeMenu.PreviousState = GameState.MainMenu;
            gameModeMenu.SelectMenuItem(0);
        }
        public void BuildDifficultyMenu()
        {
            if (difficultyMenu == null)
            {
                difficultyMenu = new Menu();
                difficultyMenu.ShowBack = true;
            }
            else
            {
                difficultyMenu.Reset();
            }
            difficultyMenu.AddMenuItem("Easy", GameState.StartEasy);
            difficultyMenu.AddMenuItem("Normal", GameState.StartNormal);
            difficultyMenu.AddMenuItem("Hard", GameState.StartHard);
            difficultyMenu.AddMenuItem("Legendary", GameState.StartLegendary);
            difficultyMenu.PreviousState = GameState.MainMenu;
            difficultyMenu.SelectMenuItem(Tools.GetDefaultDifficultyIndex());
        }
        public void BuildMainMenu()
        {
            if (mainMenu == null)
            {
                // No ShowBack here, so GetMenuBounds adds no Back row for the main menu.
                mainMenu = new Menu();
            }
            else
            {
                mainMenu.Reset();
            }
            mainMenu.AddMenuItem("New Game", GameState.SelectGameMode);
            mainMenu.AddMenuItem("Continue Game", GameState.SelectContinueMode);
            mainMenu.AddMenuItem("High Scores", GameState.HighScoreDisplay);
            mainMenu.AddMenuItem("Options", GameState.OptionsMenu);
            // Trial mode inserts Unlock Full Game as the fifth item, pushing How To Play and Exit
            // down by one position.
            if (Guide.IsTrialMode)
            {
                mainMenu.AddMenuItem("Unlock Full Game", GameState.UnlockGame);
            }
            mainMenu.AddMenuItem("How To Play", GameState.HowToPlayMenu);
            mainMenu.AddMenuItem("Exit", GameState.Exit);
            mainMenu.SelectMenuItem(0);
        }
        public void BuildHowToPlayMenu()
        {
            if (howToPlayMenu == null)
            {
                howToPlayMenu = new Menu();
                howToPlayMenu.ShowBack = true;
            }
            howToPlayMenu.SaveSelected();
            howToPlayMenu.Reset();
            howToPlayMenu.AddMenuItem("Tutorial", GameState.StartTutorial);
            howToPlayMenu.AddMenuItem("Watch Demo", GameState.StartAttractMode);
            howToPlayMenu.AddMenuItem("Help", GameState.HelpDisplay);
            howToPlayMenu.PreviousState = GameState.MainMenu;
        }
        public void BuildOptionsMenu()
        {
            if (optionsMenu == null)
            {
                optionsMenu = new Menu();
                optionsMenu.ShowBack = true;
            }
            // Saving before Reset and restoring after the refill keeps the cursor on the same row
            // when a toggle rebuilds this menu, since labels change but the item count and order
            // do not.
            optionsMenu.SaveSelected();
            optionsMenu.Reset();
            // Labels embed current values, so the menu has to be rebuilt after each change to show
            // the new state; music and effects come from the owner's preferences, vibration and
            // controls from the controlling player's.
            optionsMenu.AddMenuItem(string.Format("Music: {0}", Globals.GameOwner.Preferences.MusicEnabled ? "On" : "Off"), new MenuSelectDelegate(ToggleMusic));
            optionsMenu.AddMenuItem(string.Format("Sound Effects: {0}", Globals.GameOwner.Preferences.EffectsEnabled ? "On" : "Off"), new MenuSelectDelegate(ToggleSoundEffects));
            optionsMenu.AddMenuItem(string.Format("Vibration: {0}", Globals.ControllingPlayer.Preferences.VibrateEnabled ? "On" : "Off"), new MenuSelectDelegate(ToggleVibration));
            // Controls opens a separate game state instead of toggling in place.
            optionsMenu.AddMenuItem(string.Format("Controls: {0}", Globals.ControllingPlayer.Controls.Name), GameState.SelectControls);
            optionsMenu.PreviousState = GameState.MainMenu;
            optionsMenu.RestoreSelected();
        }

        public void BuildPauseOptionsMenu()
        {
            if (pauseOptionsMenu == null)
            {
                pauseOptionsMenu = new Menu();
                pauseOptionsMenu.ShowBack = true;
            }
            pauseOptionsMenu.SaveSelected();
            pauseOptionsMenu.Reset();
            pauseOptionsMenu.AddMenuItem(string.Format("Music: {0}", Globals.GameOwner.Preferences.MusicEnabled ? "On" : "Off"), new MenuSelectDelegate(ToggleMusic));
            pauseOptionsMenu.AddMenuItem(string.Format("Sound Effects: {0}", Globals.GameOwner.Preferences.EffectsEnabled ? "On" : "Off"), new MenuSelectDelegate(ToggleSoundEffects));
            pauseOptionsMenu.AddMenuItem(string.Format("Vibration: {0}", Globals.ControllingPlayer.Preferences.VibrateEnabled ? "On" : "Off"), new MenuSelectDelegate(ToggleVibration));
            pauseOptionsMenu.AddMenuItem(string.Format("Controls: {0}", Globals.ControllingPlayer.Controls.Name), GameState.SelectControls);
            // Four items in the tutorial and five otherwise, so the count differs from the main
            // options menu outside the tutorial.
            if (!Globals.TutorialState.TutorialMode)
            {
                pauseOptionsMenu.AddMenuItem("HUD Position", GameState.SetHudPosition);
            }
            // Back returns to the pause menu rather than the main menu.
            pauseOptionsMenu.PreviousState = GameState.Paused;
            pauseOptionsMenu.RestoreSelected();
        }
        /// <summary>
        /// Resulting lists: in attract mode Resume, optional Unlock, Quit Demo; in the tutorial
        /// Resume, optional Unlock, Options, Quit Tutorial; otherwise Resume, optional Unlock,
        /// Restart, Options, Quit Game. Attract mode wins if both flags are set.
        /// </summary>
        public void BuildPauseMenu()
        {
            if (pauseMenu == null)
            {
                pauseMenu = new Menu();
            }
            else
            {
                pauseMenu.Reset();
            }
            pauseMenu.AddMenuItem("Resume", GameState.Resume);
            if (Guide.IsTrialMode)
            {
                pauseMenu.AddMenuItem("Unlock Full Game", GameState.UnlockGame);
            }
            if (!Globals.TutorialState.TutorialMode && !Globals.AttractMode)
            {
                pauseMenu.AddMenuItem("Restart", GameState.RestartPrompt);
            }
            if (!Globals.AttractMode)
            {
                pauseMenu.AddMenuItem("Options", GameState.PauseOptionsMenu);
            }
            if (Globals.AttractMode)
            {
                pauseMenu.AddMenuItem("Quit Demo", GameState.QuitGame);
            }
            else if (Globals.TutorialState.TutorialMode)
            {
                pauseMenu.AddMenuItem("Quit Tutorial", GameState.QuitTutorialPrompt);
            }
            else
            {
                pauseMenu.AddMenuItem("Quit Game", GameState.QuitPrompt);
            }
            pauseMenu.SelectMenuItem(0);
        }

        //
        // Internal menu action delegates
        //
        
        private void ToggleMusic()
        {
            Globals.GameOwner.Preferences.MusicEnabled = !Globals.GameOwner.Preferences.MusicEnabled;
            Globals.SoundManager.SetMusicState(MusicState.Playing);
            // Both options menus are rebuilt so that whichever one is showing displays the new
            // On/Off label.
            BuildOptionsMenu();
            BuildPauseOptionsMenu();
        }
        private void ToggleControllerSet()
        {
            int controllerSet = (int)Globals.ControllingPlayer.Controls.ControllerSet;
            // Cycles between the first two controller sets: 1 becomes (1 + 1) % 2 = 0 and 0
            // becomes 1, and any other value also lands on 0 or 1.
            controllerSet = (controllerSet + 1) % 2;
            Tools.UpdateControlsFromControllerSet(Globals.ControllingPlayer, (ControllerSet)controllerSet);
            BuildOptionsMenu();
            BuildPauseOptionsMenu();
        }
        private void ToggleSoundEffects()
        {
            Globals.GameOwner.Preferences.EffectsEnabled = !Globals.GameOwner.Preferences.EffectsEnabled;
            // The sound manager is switched to match the new value right away, in addition to
            // storing the preference.
            if (Globals.GameOwner.Preferences.EffectsEnabled)
            {
                Globals.SoundManager.EnableEffects();
            }
            else
            {
                Globals.SoundManager.DisableEffects();
            }
            BuildOptionsMenu();
            BuildPauseOptionsMenu();
        }
        private void ToggleVibration()
        {
            // Stored on the controlling player's preferences, not the game owner's, so it is per
            // player.
            Globals.ControllingPlayer.Preferences.VibrateEnabled = !Globals.ControllingPlayer.Preferences.VibrateEnabled;
            BuildOptionsMenu();
            BuildPauseOptionsMenu();
        }
        //
        // Menu interaction methods
        //

        public void NextMenuItem()
        {
            if (activeMenu != null)
            {
                activeMenu.NextMenuItem();
            }
        }
        public void PreviousMenuItem()
        {
            if (activeMenu != null)
            {
                activeMenu.PreviousMenuItem();
            }
        }
        public void MenuItemSelected()
        {
            if (activeMenu != null)
            {
                activeMenu.MenuItemSelected();
                // Toggle delegates do not change the game state, so only an item that moves the
                // game out of OptionsMenu clears the options items; ActivateOptionsMenu rebuilds
                // them before they are shown again.
                if (activeMenu == optionsMenu && Globals.State.State != GameState.OptionsMenu)
                {
                    optionsMenu.Reset();
                }
            }
        }
        
        //
        // Update and Draw methods
        //
        
        public override void Update(GameTime gameTime)
        {
            if (activeMenu != null)
            {
                activeMenu.Update(gameTime);
            }
            base.Update(gameTime);
        }
        
        /// <summary>
        /// Called when the game should draw its state.
        /// </summary>
        /// <param name="gameTime">Game timing information</param>
        public void Draw(GameTime gameTime, float alpha)
        {
            if (activeMenu != null)
            {
                // Bounds are recomputed every frame, so a rebuild that changes the item count
                // resizes and recentres the box immediately; alpha is passed straight through to
                // Menu.Draw.
                Rectangle menuBounds = GetMenuBounds();
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                activeMenu.Draw(spriteBatch, spriteFont, alpha, menuBounds);
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }
    }
}
