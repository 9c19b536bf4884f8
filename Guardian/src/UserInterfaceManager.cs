/*
 * Draws the game's 2D overlay and keeps the fade and paging state behind it. Each frame, Update
 * refreshes the score/wave text, moves the window and screen fades, updates the menu, the timed
 * labels and the launch label. UpdateBlur sets the blurred window's bounds for the current game
 * state, and the window screens read those bounds while drawing. Draw runs in three passes. The
 * first is a HUD and tutorial pass with text at full alpha; the second is a per-state window pass
 * in which each Draw* method begins and ends its own sprite batch; the third stacks the timed
 * labels. Wrapped and computed strings are cached by key and rebuilt only after their key is
 * removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;
using Highscores;
using Microsoft.Xna.Framework.GamerServices;

namespace Guardian
{
    /// <summary>
    /// Loads its fonts, textures and sprite definitions once in LoadContent and reuses them in
    /// every draw. Fades only move in Update, so Update has to run each frame for windows and text
    /// to appear.
    /// </summary>
    public class UserInterfaceManager : DrawableGameComponent
    {
        /// <summary>
        /// Size of one corner player HUD panel. The right and bottom HUDs subtract it from the
        /// safe-area corner to anchor their panels. The height is also used as a plain vertical
        /// layout offset in DrawWhyBuy and DrawWaveTransition.
        /// </summary>
        private const int maxHudWidth = 248;
        private const int maxHudHeight = 120;
        /// <summary>
        /// Number of help screens. HelpPage wraps modulo this count, so indexes run 0 to 8 and
        /// DrawHelp has one switch case for each index.
        /// </summary>
        private const int helpPageCount = 9;
        /// <summary>
        /// The declaration order is the toggle order: ToggleGlobalHighScores steps with (type + 1)
        /// % 3, giving Local, Global, Cooperative and then Local again.
        /// </summary>
        public enum HighScoresType { Local, Global, Cooperative };
        
        private static readonly string[] decimalDigits = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        /// <summary>
        /// Holds the strings "0" to "100", filled once in the constructor so callers can index a
        /// number instead of formatting it every frame.
        /// </summary>
        public readonly string[] numbers = new string[101];

        // String building helpers.
        private static readonly string[] buffer = new string[16];
        private static readonly int[] lengths = new int[16];        
        
        // Local variables
        private SpriteBatch fSprites;
        private SpriteFont arial20;
        private SpriteFont arial16;
        private SpriteFont menuFont;
        private SpriteFont arial14;
        private SpriteFont arial12;
        private SpriteFont controllerFont;
        private SpriteFont creditsFont;
        private Texture2D logo;
        private Texture2D guardianTitle;
        /// <summary>
        /// topLeft and bottomRight are the title-safe area inset by 4 pixels on each side, set in
        /// LoadContent. Draw resets the caret to topLeft, WriteLine returns X to topLeft.X, and the
        /// corner HUDs anchor to these two points.
        /// </summary>
        private Point topLeft;
        private Point bottomRight;
        /// <summary>
        /// Pen position shared by Write, WriteLine and WriteAt. Write moves it right by the drawn
        /// width; WriteLine moves it down one line and back to topLeft.X.
        /// </summary>
        private Vector2 fCaretPosition;

        private WindowSprite window;               
        /// <summary>
        /// Offset of the black shadow copy drawn under every DrawString. The credits page switches
        /// between two constants, and DrawHelp restores the text default before drawing its footer.
        /// </summary>
        private Vector2 shadowOffset;

        /// <summary>
        /// Font used by the Write* helpers, by WrapString's measuring and by any DrawString given a
        /// null font. It stays as the last caller left it, so each routine sets it before writing.
        /// </summary>
        private SpriteFont currentFont;
        /// <summary>
        /// Colour of the front copy of text. Routines that switch it to green or red set it back to
        /// White, and Draw resets it at the start and between its passes.
        /// </summary>
        private Color textColor = Color.White;

        private Texture2D iconHelpPage;
        private Texture2D controlsOriginal;
        private Texture2D controlsStandard;
        private Texture2D controlsSet3;
        private Texture2D controllerLeftTrigger;
        private Texture2D controllerRightTrigger;
        private Texture2D controllerLeftShoulder;
        private Texture2D controllerRightShoulder;

        private SpriteDefinition HudTopLeft;
        private SpriteDefinition HudTopRight;
        private SpriteDefinition HudBottomRight;
        private SpriteDefinition HudBottomLeft;
        private SpriteDefinition ScoreHud;
        private SpriteDefinition controllerDPadUp;
        private SpriteDefinition controllerDPadDown;
        private SpriteDefinition controllerDPadBoth;

        /// <summary>
        /// When true, the four-argument DrawString uses full alpha instead of windowTextAlpha. The
        /// corner HUD's sideways-8 glyph checks it too. Draw sets it only around the HUD and
        /// tutorial pass, so in-game text does not fade with menu windows.
        /// </summary>
        private bool IgnoreAlpha = false;

        public HighScoresType CurrentHighScoresType
        {
            get { return highScoresType; }
        }

        public MenuManager MenuManager
        {
            get { return menuManager; }
        }

        /// <summary>
        /// Backing field for HelpPage. Changes should go through the property so the "Page x of y"
        /// text stays in step.
        /// </summary>
        private int helpPage = 0;
        private bool tutorialVisible = false;
        /// <summary>
        /// Difficulty page on show: 0 Easy, 1 Normal, 2 Hard, 3 Legendary, matching the switches in
        /// DrawHighScores.
        /// </summary>
        private int highScoresPage = 0;
        /// <summary>
        /// Index of the first cache row on screen. ScrollScoreDown stops at 40, so the 50-row
        /// global list can show at most rows 40 to 49.
        /// </summary>
        private int highScoreTopIndex = 0;
        private HighScoresType highScoresType = HighScoresType.Local;
        /// <summary>
        /// Difficulty page that StartHighScores opens on. Rows flagged as the latest score turn red
        /// only while this page is the one displayed.
        /// </summary>
        public int lastGameHighScoresPage = 1;
        /// <summary>
        /// Top-left corner of the tutorial text. ShowTutorialMessage computes it so that the bottom
        /// of the wrapped block lands on TutorialMessageY.
        /// </summary>
        private Vector2 tutorialPosition;
        private MenuManager menuManager;

        private FrameRateComponent frameRate;
        private ZoomLabelSprite launchLabel;
        private WindowBlurShader windowShader;

        /// <summary>
        /// Ten reusable label slots made in LoadContent. Free marks a slot that ShowTimedLabel may
        /// take, and only non-free slots are updated and drawn.
        /// </summary>
        private List<TimedLabelSprite> timedLabels;

        /// <summary>
        /// Window fade level from 0 to 1, moved by windowFadeIncrement times elapsed time. It is
        /// the alpha for the blur window, window images and controller glyphs.
        /// </summary>
        public float windowAlpha = 0;
        /// <summary>
        /// Text fade level. UpdateWindowBackground sets it to windowAlpha divided by a final level
        /// of 1, so it follows the window fade and is clamped with it.
        /// </summary>
        public float windowTextAlpha = 0;
        /// <summary>
        /// Extra multiplier on text alpha, applied after windowTextAlpha or the IgnoreAlpha
        /// override. DrawPlayerHud and every corner HUD routine set it back to 1.
        /// </summary>
        public float windowTextAlpha2 = 1f;                                       
        public float finalWindowAlpha = 0;
        public float windowFadeIncrement = 0;
        /// <summary>
        /// Screen fade level, moved by screenFadeIncrement times elapsed time. While that increment
        /// is non-zero, UpdateWindowBackground does not advance the window fade.
        /// </summary>
        public float screenAlpha = 0;
        public float screenFinalAlpha = 0;
        public float screenFadeIncrement = 0;
        /// <summary>
        /// A value of -1 means start a new fade: the next draw sets the alpha to exactly 0 instead
        /// of adding elapsed time, so a new message begins fully transparent.
        /// </summary>
        private float waitMessageAlpha = 0;
        private float tutorialMessageAlpha = 0;
        /// <summary>
        /// Wrapped tutorial text drawn last time. Any different string restarts the tutorial fade
        /// from the -1 sentinel.
        /// </summary>
        private string lastTutorialMessage = "";
        /// <summary>
        /// Game state seen on the previous call of DrawTutorialWaitMessage. A change of state
        /// restarts that message's fade.
        /// </summary>
        private GameState waitMessageLastState = GameState.None;

        /// <summary>
        /// Wrapped or computed strings keyed by name. WrapString stores with Dictionary.Add, which
        /// throws on an existing key, so a key must be removed before the same id is wrapped again.
        /// </summary>
        private Dictionary<string, string> stringCache;
        /// <summary>
        /// Rows for the high score list on show. It is built only while empty, and it is cleared
        /// whenever the page or type changes so the next draw rebuilds it for the new selection.
        /// </summary>
        private List<HighScoreCacheItem> highScoreCache;

        private DualIntValue scoreWaveValue;
        private DualIntValue helpPageValue;
        private IntValue waveCompleteValue;
        private IntValue asteroidBonusValue;
        private IntValue shotsFiredBonusValue;
        private IntValue podsRescuedBonusValue;
        private IntValue planetShotsPenaltyValue;
        private IntValue fpsValue;     

        /// <summary>
        /// Builds the cached number strings and sets the display formats. For example, values 3 and
        /// 12500 in the score/wave format give "Wave: 3   Score: 12,500" under comma grouping.
        /// </summary>
        public UserInterfaceManager(Game game)
            : base(game)
        {            
            for (int i = 0; i < 101; i++)
            {
                numbers[i] = i.ToString();
            }

            scoreWaveValue = new DualIntValue();
            scoreWaveValue.FormatValue = "Wave: {0:#,##0}   Score: {1:#,##0}";

            helpPageValue = new DualIntValue();
            helpPageValue.FormatValue = "Page {0} of {1}";

            waveCompleteValue = new IntValue();
            waveCompleteValue.FormatValue = "WAVE {0} COMPLETE";

            asteroidBonusValue = new IntValue();
            shotsFiredBonusValue = new IntValue();
            podsRescuedBonusValue = new IntValue();
            planetShotsPenaltyValue = new IntValue();

            fpsValue = new IntValue();
            fpsValue.FormatValue = "FPS: {0}";

            stringCache = new Dictionary<string, string>(20);
            highScoreCache = new List<HighScoreCacheItem>(10);
            windowTextAlpha2 = 1f;  
        }

        /// <summary>
        /// Resets per-session display state. The -1 alphas make the first tutorial message and the
        /// first wait message fade in from zero instead of appearing at once.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            shadowOffset = Constants.TextShadowOffset;
            lastGameHighScoresPage = 1;
            waitMessageAlpha = -1;
            tutorialMessageAlpha = -1;
            waitMessageLastState = GameState.None;
            lastTutorialMessage = "";
        }

        /// <summary>
        /// Loads every font and texture, then publishes the shared fonts and icon sprites through
        /// Globals for other components. After that it builds the blur window, menu manager,
        /// frame-rate counter and timed labels. The menu manager is handed fSprites and menuFont,
        /// so it has to be created after the sprite batch exists.
        /// </summary>
        protected override void LoadContent()
        {
            arial20 = Game.Content.Load<SpriteFont>(@"fonts\arial20");
            arial16 = Game.Content.Load<SpriteFont>(@"fonts\arial16");
            arial14 = Game.Content.Load<SpriteFont>(@"fonts\arial14");
            arial12 = Game.Content.Load<SpriteFont>(@"fonts\arial12");
            menuFont = Game.Content.Load<SpriteFont>(@"fonts\menufont");
            creditsFont = Game.Content.Load<SpriteFont>(@"fonts\creditsfont");
            controllerFont = Game.Content.Load<SpriteFont>(@"fonts\xboxControllerSpriteFont");

            iconHelpPage = Globals.Game.Content.Load<Texture2D>(@"Textures\IconHelpPage");
            controlsOriginal = Globals.Game.Content.Load<Texture2D>(@"Textures\ControllerOriginal");
            controlsStandard = Globals.Game.Content.Load<Texture2D>(@"Textures\ControllerStandard");
            controlsSet3 = Globals.Game.Content.Load<Texture2D>(@"Textures\ControllerSet3");
            controllerLeftTrigger = Globals.Game.Content.Load<Texture2D>(@"Textures\xboxControllerLeftTrigger");
            controllerRightTrigger = Globals.Game.Content.Load<Texture2D>(@"Textures\xboxControllerRightTrigger");
            controllerLeftShoulder = Globals.Game.Content.Load<Texture2D>(@"Textures\xboxControllerLeftShoulder");
            controllerRightShoulder = Globals.Game.Content.Load<Texture2D>(@"Textures\xboxControllerRightShoulder");
            HudTopLeft = Globals.SpriteSheet[@"PlayerHudTopLeft"];
            HudTopRight = Globals.SpriteSheet[@"PlayerHudTopRight"];
            HudBottomRight = Globals.SpriteSheet[@"PlayerHudBottomRight"];
            HudBottomLeft = Globals.SpriteSheet[@"PlayerHudBottomLeft"];
            ScoreHud = Globals.SpriteSheet[@"ScoreHud"];
            controllerDPadUp = Globals.SpriteSheet[@"controllerDPadUp"];
            controllerDPadDown = Globals.SpriteSheet[@"controllerDPadDown"];
            controllerDPadBoth = Globals.SpriteSheet[@"controllerDPadBoth"];

            logo = Game.Content.Load<Texture2D>(@"textures\alvaviosoftwarelogosmall");
            guardianTitle = Game.Content.Load<Texture2D>(@"textures\GuardianTitle2");

            Globals.EscapePodTexture = Globals.SpriteSheet[@"EscapePod"];
            Globals.IconLaserCanon = Globals.SpriteSheet[@"IconLaserCanon"];
            Globals.IconPlasmaCanon = Globals.SpriteSheet[@"IconPlasmaCanon"];
            Globals.IconRailGun = Globals.SpriteSheet[@"IconRailGun"];
            Globals.IconMissile = Globals.SpriteSheet[@"IconMissile"];
            Globals.IconNuclearMissile = Globals.SpriteSheet[@"IconNuclearMissile"];
            Globals.IconBigGun = Globals.SpriteSheet[@"IconBigGun"];
            Globals.IconShield = Globals.SpriteSheet[@"IconShield"];
            Globals.IconPrimaryPower = Globals.SpriteSheet[@"IconPrimaryPower"];
            Globals.IconPrimaryRate = Globals.SpriteSheet[@"IconPrimaryRate"];
            Globals.IconPrimaryMax = Globals.SpriteSheet[@"IconPrimaryMax"];            
            Globals.IconShieldPower = Globals.SpriteSheet[@"IconShieldPower"];
            Globals.IconShieldRate = Globals.SpriteSheet[@"IconShieldRate"];
            Globals.IconShieldMax = Globals.SpriteSheet[@"IconShieldMax"];

            Globals.Arial14 = arial14;
            Globals.Arial16 = arial16;
            Globals.ControllerFont = controllerFont;

            // The blur window is registered as a component but made invisible, so it does not draw
            // itself. DrawWindow draws it explicitly at windowAlpha, and UpdateBlur replaces this
            // starting rectangle per state.
            windowShader = new WindowBlurShader(Game, new Rectangle(400, 200, 400, 300));
            windowShader.Visible = false;
            windowShader.Initialize();
            Game.Components.Add(windowShader);
            
            // Default font for text drawn before any routine picks one, and the fallback for a
            // null font in DrawString.
            currentFont = arial16;

            fSprites = new SpriteBatch(GraphicsDevice);
            menuManager = new MenuManager(Game);
            menuManager.Initialize();
            menuManager.ExternalSpriteBatch = fSprites;
            menuManager.ExternalSpriteFont = menuFont;

            frameRate = new FrameRateComponent(Game);
            // With UpdateOrder 1, the counter updates after components that keep the default order
            // of 0.
            frameRate.UpdateOrder = 1;
            Game.Components.Add(frameRate);

            // Example: a safe area from (64,36) to (1216,684) gives topLeft (68,40) and
            // bottomRight (1212,680).
            topLeft = Globals.TitleSafeArea.Location;
            topLeft.X += 4;
            topLeft.Y += 4;
            bottomRight.X = Globals.TitleSafeArea.Right - 4;
            bottomRight.Y = Globals.TitleSafeArea.Bottom - 4;
            AddWindow();
                      
            base.LoadContent();
            launchLabel = new ZoomLabelSprite();
            launchLabel.Initialize(new Vector2(Constants.ScreenCenter.X, 200), "L a u n c h i n g");
            launchLabel.Visible = false;

            // Height of one arial16 line, taken from a sample string. Each timed label starts one
            // such line above the bottom of the safe area.
            Vector2 fontHeight = Globals.Arial16.MeasureString("srialfb");

            // Creating all ten labels here means ShowTimedLabel only reuses slots and never
            // allocates during play.
            timedLabels = new List<TimedLabelSprite>();
            for(int i = 0; i < 10; i++)
            {
                TimedLabelSprite label = new TimedLabelSprite();
                label.Initialize(new Vector2(Globals.TitleSafeArea.Left + 10, Globals.TitleSafeArea.Bottom - fontHeight.Y), "");
                label.Visible = false;
                label.Free = true;
                timedLabels.Add(label);
            }
        }

        /// <summary>
        /// Drops one cached string so that the next WriteWrapped or WrapString call with that id
        /// builds it again. This is needed when cached text, such as a control name, changes.
        /// </summary>
        public void ClearStringCache(string key)
        {
            stringCache.Remove(key);
        }

        /// <summary>
        /// Re-wraps the visible tutorial message from the raw text stored under "tutorial_msg", so
        /// control placeholders are replaced again using the current controls. It does nothing for
        /// a message shown without replace, because that path removes the raw text.
        /// </summary>
        public void FixupTutorialMessage()
        {
            if (tutorialVisible && stringCache.ContainsKey("tutorial_msg"))
            {
                ShowTutorialMessage(stringCache["tutorial_msg"], true);   
            }
        }

        /// <summary>
        /// Moves the list down one row, stopping at 40. With ten rows per screen, index 40 shows
        /// the last ten of the 50 global entries.
        /// </summary>
        public void ScrollScoreDown()
        {
            if (highScoreTopIndex < 40)
            { 
                highScoreTopIndex++;
            }
        }

        /// <summary>
        /// Moves the list up one row, stopping at the first row.
        /// </summary>
        public void ScrollScoreUp()
        {
            if (highScoreTopIndex > 0)
            {
                highScoreTopIndex--;
            }
        }

        /// <summary>
        /// With replace true, the raw message is kept under "tutorial_msg" and its control
        /// placeholders are substituted. With replace false, the message is used exactly as given
        /// and any stored raw text is dropped. The result is wrapped into "tutorial" using
        /// currentFont, then measured in arial16 to place it.
        /// </summary>
        public void ShowTutorialMessage(string message, bool replace)
        {
            if (replace)
            {
                stringCache["tutorial_msg"] = message;
                message = Tools.ReplaceControlText(Globals.ControllingPlayer, message);
            }
            else
            {
                stringCache.Remove("tutorial_msg");
            }

            // WrapString adds with Dictionary.Add, so the previous wrap must be removed first or a
            // second message would throw.
            stringCache.Remove("tutorial");
            WrapString("tutorial", message, Constants.TutorialMessageWidth);          
            Vector2 size = arial16.MeasureString(stringCache["tutorial"]);
            // Example: with the screen centre at X 640, the text starts at X 190. A block 60
            // pixels tall with TutorialMessageY 600 starts at Y 540, so its last line ends at 600.
            Vector2 position = new Vector2(Constants.ScreenCenter.X - 450, Constants.TutorialMessageY);
            position.Y -= size.Y;
            tutorialVisible = true;
            tutorialPosition = position;
        }

        public void ShowTutorialMessage(string message)
        {
            ShowTutorialMessage(message, false);
        }

        public void HideTutorialMessage()
        {
            tutorialVisible = false;
        }

        /// <summary>
        /// Fades in a prompt near the bottom of the safe area while the game is in TutorialWait or
        /// the tutorial reports Waiting. In TutorialWait it shows the tutorial's own wait text;
        /// otherwise it shows the skip prompt. A state change sets the alpha back to -1, so each
        /// new wait fades in again.
        /// </summary>
        public void DrawTutorialWaitMessage()
        {
            if (Globals.State.State != waitMessageLastState)
            {
                waitMessageAlpha = -1f;
            }

            waitMessageLastState = Globals.State.State;

            if (Globals.State.State == GameState.TutorialWait || Globals.TutorialState.Waiting)                
            {
                if (waitMessageAlpha < 0)
                {
                    waitMessageAlpha = 0;
                }
                else
                {
                    // Adds twice the frame's elapsed time. With 1/60 per frame the alpha reaches 1
                    // after 30 frames.
                    waitMessageAlpha += Globals.ElapsedTime * 2;

                    if (waitMessageAlpha >= 1f)
                    {
                        waitMessageAlpha = 1f;
                    }
                }

                if (Globals.State.State == GameState.TutorialWait)
                {
                    DrawString(arial16, Globals.TutorialData.WaitMessage, new Vector2(900f, Globals.TitleSafeArea.Bottom - 40), 1f, waitMessageAlpha);
                }
                else
                {
                    DrawString(arial16, "Press A to Skip Animation", new Vector2(900f, Globals.TitleSafeArea.Bottom - 40), 1f, waitMessageAlpha);
                }
            }
        }

        /// <summary>
        /// Draws the cached wrapped tutorial text at the position set by ShowTutorialMessage, and
        /// restarts its fade whenever the text differs from what was drawn last. It indexes
        /// stringCache["tutorial"] directly, so ShowTutorialMessage must have run first or the
        /// lookup throws.
        /// </summary>
        public void DrawTutorialMessage()
        {
            fCaretPosition = tutorialPosition;
            SetCurrentFont(arial16);

            if (!stringCache["tutorial"].Equals(lastTutorialMessage))
            {
                tutorialMessageAlpha = -1;
            }
            lastTutorialMessage = stringCache["tutorial"];

            if (tutorialMessageAlpha < 0)
            {
                tutorialMessageAlpha = 0;
            }
            else
            {
                // Same ramp as the wait message: twice the elapsed time per frame, clamped at 1.
                tutorialMessageAlpha += Globals.ElapsedTime * 2;

                if (tutorialMessageAlpha >= 1f)
                {
                    tutorialMessageAlpha = 1f;
                }
            }
            
            // Passes its own alpha, so this text fades independently of the window fade and
            // IgnoreAlpha.
            DrawString(arial16, stringCache["tutorial"], tutorialPosition, 1f, tutorialMessageAlpha);
        }

        public void HandleTrialModeChange()
        {
            menuManager.HandleTrialModeChange();
        }

        /// <summary>
        /// Empties the rows so that the next DrawHighScores call rebuilds them from the current
        /// page and type.
        /// </summary>
        public void ClearHighScoreCache()
        {
            highScoreCache.Clear();
        }
       

        /// <summary>
        /// Moves screenAlpha by screenFadeIncrement times elapsed time and clamps it to 0..1,
        /// clearing the increment at either end. The upper target is set to 1 on every call.
        /// Example: increment 4 at 1/60 per frame adds about 0.067 per frame and reaches 1 in 15
        /// frames.
        /// </summary>
        private void UpdateScreenFade()
        {
            screenFinalAlpha = 1f;

            if (screenFadeIncrement != 0f)
            {
                screenAlpha += screenFadeIncrement * Globals.ElapsedTime;
                if (screenAlpha > screenFinalAlpha)
                {
                    screenAlpha = screenFinalAlpha;
                    screenFadeIncrement = 0f;
                    return;
                }

                if (screenAlpha < 0f)
                {
                    screenAlpha = 0f;
                    screenFadeIncrement = 0f;
                }
            }
        }

        /// <summary>
        /// Waits for the screen fade to finish, then advances windowAlpha and keeps windowTextAlpha
        /// equal to it. Either clamp ends the fade. Example: increment 1 at 1/60 per frame shows
        /// the window fully after 60 frames, and -1 hides it in the same time.
        /// </summary>
        private void UpdateWindowBackground()
        {
            if (screenFadeIncrement != 0f)
            {
                return;
            }

            finalWindowAlpha = 1f;

            if (windowFadeIncrement != 0f)
            {
                windowAlpha += windowFadeIncrement * Globals.ElapsedTime;
                windowTextAlpha = windowAlpha / finalWindowAlpha;
                
                if (windowAlpha > finalWindowAlpha)
                {
                    windowAlpha = finalWindowAlpha;
                    windowTextAlpha = 1f;
                    windowFadeIncrement = 0f;
                    return;
                }

                if (windowAlpha < 0f)
                {
                    windowAlpha = 0f;
                    windowTextAlpha = 0f;
                    windowFadeIncrement = 0f;
                }
            }
        }

        /// <summary>
        /// A new message goes into the slot just before the first busy slot, so the stack grows
        /// toward index 0. The first message lands in slot 9, the next in 8, and so on. Draw places
        /// busy slots upward from index 0, so the newest message sits lowest and older ones sit
        /// above it.
        /// </summary>
        public void ShowTimedLabel(string text)
        {
            TimedLabelSprite label;

            // First search for the first item being shown in the timed labels.  Then we can show this one right after it.
            for (int i = 0; i < 10; i++)
            {                
                label = timedLabels[i];
                if (!label.Free)
                {
                    if (i == 0)
                    {
                        // First active message already at top, can't show another message.
                        return;
                    }

                    label = timedLabels[i-1];
                    label.Text = text;
                    // Reset restarts the label's timing, so a reused slot shows the new text for
                    // its full time.
                    label.Reset();
                    label.Visible = true;
                    label.Free = false;
                    return;
                }
            }

            // Couldn't find anything to insert after, default to the last one in the list.
            label = timedLabels[9];
            label.Text = text;
            label.Reset();
            label.Visible = true;
            label.Free = false;
        }

        /// <summary>
        /// Starts a screen fade in from 0 at rate 4, the reverse of ResetScreenFadeOut. While it
        /// runs, UpdateWindowBackground holds the window fade.
        /// </summary>
        public void ResetScreenAnimation()
        {
            screenAlpha = 0f;
            screenFinalAlpha = 1f;
            screenFadeIncrement = 4f;
        }

        /// <summary>
        /// Ends any screen fade with the screen fully shown, which lets a pending window fade
        /// proceed on the next update.
        /// </summary>
        public void ClearScreenFadeout()
        {
            screenAlpha = 1f;
            screenFadeIncrement = 0f;
        }

        /// <summary>
        /// Fades the screen from 1 down to 0 at rate 4. UpdateScreenFade clamps at 0 and clears the
        /// increment when it gets there.
        /// </summary>
        public void ResetScreenFadeOut()
        {
            screenAlpha = 1f;
            screenFinalAlpha = 0f;
            screenFadeIncrement = -4f;
        }

        /// <summary>
        /// Restarts the window and text fade from 0. A negative increment ends immediately, because
        /// the first update clamps the alpha at 0 and clears the increment.
        /// </summary>
        public void ResetWindowAnimation(float fadeIncrement)
        {
            windowAlpha = 0f;
            windowTextAlpha = 0f;            
            windowFadeIncrement = fadeIncrement;
        }

        /// <summary>
        /// The default rate of 1 shows the window fully once the elapsed time adds up to 1.
        /// </summary>
        public void ResetWindowAnimation()
        {
            ResetWindowAnimation(1f);
        }

        public void SetCurrentFont(SpriteFont font)
        {
            currentFont = font;
        }

        public void SetShadowOffset(Vector2 offset)
        {
            shadowOffset = offset;
        }

        /// <summary>
        /// Opens the high scores at the top of the list on the last game's difficulty page. It
        /// empties the cache so the first draw builds rows for the chosen type.
        /// </summary>
        public void StartHighScores(HighScoresType type)
        {
            highScoreTopIndex = 0;
            highScoresPage = lastGameHighScoresPage;
            highScoresType = type;
            ClearHighScoreCache();
        }

        /// <summary>
        /// Steps the difficulty page forward with wrap-around, from 3 back to 0. The list returns
        /// to the top and the cache is emptied so the new page is built on the next draw.
        /// </summary>
        public void NextHighScores()
        {
            highScoreTopIndex = 0;
            highScoresPage = (highScoresPage + 1) % 4;
            ClearHighScoreCache();
            Globals.SoundManager.PlayMenuClickSound();
        }

        /// <summary>
        /// Steps the difficulty page back, wrapping from 0 to 3, and resets the scroll and cache as
        /// NextHighScores does.
        /// </summary>
        public void PreviousHighScores()
        {
            highScoreTopIndex = 0;
            if (highScoresPage == 0)
            {
                highScoresPage = 3;
            }
            else
            {
                highScoresPage--;
            }
            ClearHighScoreCache();
            Globals.SoundManager.PlayMenuClickSound();
        }

        /// <summary>
        /// Setting the page also updates helpPageValue with a 1-based number. For example, index 2
        /// gives "Page 3 of 9".
        /// </summary>
        private int HelpPage
        {
            get { return helpPage; }
            set
            {
                helpPage = value;
                helpPageValue.SetValues(helpPage + 1, helpPageCount);
            }
        }

        /// <summary>
        /// Opens help on the first page. It drops the cached wraps of the two pages whose text
        /// carries control placeholders, so they are rebuilt with the player's current controls.
        /// </summary>
        public void StartHelp()
        {            
            HelpPage = 0;
            stringCache.Remove("help2");
            stringCache.Remove("help3");
        }

        /// <summary>
        /// Advances the page with wrap-around, so index 8 goes back to 0.
        /// </summary>
        public void NextHelp()
        {
            HelpPage = (HelpPage + 1) % helpPageCount;
            Globals.SoundManager.PlayMenuClickSound();
        }

        /// <summary>
        /// Steps the page back, wrapping from 0 to the last index.
        /// </summary>
        public void PreviousHelp()
        {
            if (HelpPage == 0)
            {
                HelpPage = (helpPageCount - 1);
            }
            else
            {
                HelpPage -= 1;
            }
            Globals.SoundManager.PlayMenuClickSound();
        }

        /// <summary>
        /// Asks every busy label to fade out at once. The slots are not marked Free here.
        /// </summary>
        public void ClearTimedLabels()
        {
            for (int i = 0; i < 10; i++)
            {
                TimedLabelSprite label = timedLabels[i];
                if (!label.Free)
                {
                    label.FadeImmediately();
                }
            }
        }

        /// <summary>
        /// Refreshes the score/wave text, then advances the window fade before the screen fade. On
        /// the frame the screen fade ends, the window therefore starts on the following update. It
        /// then updates the menu and the busy timed labels. Finally it drives the launch label: the
        /// label is reset and shown when the satellite starts launching, its animator starts while
        /// it stays visible once launching stops, and it is hidden outright on game over.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            scoreWaveValue.SetValues(Globals.State.Wave, Globals.State.Score);
            UpdateWindowBackground();
            UpdateScreenFade();
            menuManager.Update(gameTime);            
            base.Update(gameTime);
            
            for (int i = 0; i < 10; i++)
            {                
                TimedLabelSprite label = timedLabels[i];
                if (!label.Free)
                {
                    label.Update(gameTime);
                }
            }

            if (!Globals.State.GameOver)
            {
                if (Globals.Satellite.Launching)
                {
                    if (!launchLabel.Visible)
                    {
                        launchLabel.Reset();
                        launchLabel.Visible = true;
                    }
                }
                else
                {
                    // The Running check starts the animator only once per launch, instead of
                    // restarting it every frame.
                    if (!launchLabel.Animator.Running && launchLabel.Visible)
                    {
                        launchLabel.Animator.Start();
                    }
                }

                if (launchLabel.Visible)
                {
                    launchLabel.Update(gameTime);
                }
            }
            else
            {
                launchLabel.Visible = false;
            }
        }

        /// <summary>
        /// Lets outside code draw through this component's sprite batch. BeginDraw and EndDraw must
        /// be paired, because SpriteBatch.Begin throws if it is called again before End.
        /// </summary>
        public void BeginDraw()
        {
            fSprites.Begin();
        }

        public void EndDraw()
        {
            fSprites.End();
        }

        /// <summary>
        /// Uses the window text fade as alpha, or full alpha while IgnoreAlpha is set, then
        /// multiplies by windowTextAlpha2. Example: windowTextAlpha 0.5 with windowTextAlpha2 1
        /// draws at half alpha; with IgnoreAlpha set, the same call draws at 1.
        /// </summary>
        public void DrawString(SpriteFont font, string line, Vector2 position, float scale)
        {
            float alpha = windowTextAlpha;
            if (IgnoreAlpha)
            {
                alpha = 1f;
            }
            alpha *= windowTextAlpha2;
            DrawString(font, line, position, scale, alpha);
        }

        /// <summary>
        /// Draws the text twice: a black copy at shadowOffset, then textColor on top, both at the
        /// given alpha. The batch must already be begun. A null line draws nothing, and a null font
        /// falls back to currentFont.
        /// </summary>
        public void DrawString(SpriteFont font, string line, Vector2 position, float scale, float alpha)
        {
            if (line == null)
            {
                return;
            }

            if (font == null)
            {
                font = currentFont;    
            }

            fSprites.DrawString(font, line, position + shadowOffset, new Color(0, 0, 0, alpha), 0f, Vector2.Zero,  scale, SpriteEffects.None, 0f);
            fSprites.DrawString(font, line, position, new Color(textColor, alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);  
        }

        public void DrawString(SpriteFont font, string line, Vector2 position)
        {
            DrawString(font, line, position, 1f);
        }

        /// <summary>
        /// Draws at the caret in currentFont and moves the caret right by the text width. For text
        /// with line breaks, the width is that of the widest line and Y does not change.
        /// </summary>
        public void Write(string line)
        {
            if (line == null)
            {
                return;
            }

            DrawString(currentFont, line, fCaretPosition);

            Vector2 lineSize = currentFont.MeasureString(line);
            fCaretPosition.X += lineSize.X;
        }

        /// <summary>
        /// Moves the caret down by the text height and back to topLeft.X, not to where the line
        /// began. Callers that indent, such as the quick-start list, set X again before each call.
        /// </summary>
        private void WriteLine(string line)
        {
            if (line == null)
            {
                return;
            }

            DrawString(currentFont, line, fCaretPosition);
            
            Vector2 lineSize = currentFont.MeasureString(line);
            fCaretPosition.X = topLeft.X;
            fCaretPosition.Y += lineSize.Y;
        }

        /// <summary>
        /// Moves the caret to the given point before writing, so the caret ends just right of this
        /// text.
        /// </summary>
        private void WriteAt(Vector2 position, string line)
        {
            fCaretPosition = position;
            Write(line);
        }

        private void WriteAt(int x, int y, string line)
        {
            WriteAt(new Vector2(x, y), line);
        }

        /// <summary>
        /// Right-aligns the text 10 pixels inside the bounds, at y pixels below the top.
        /// </summary>
        private void WriteRight(Rectangle bounds, int y, string line)
        {
            Vector2 lineSize = currentFont.MeasureString(line);
            Vector2 position = new Vector2(bounds.Right - 10 - lineSize.X, bounds.Top + y);
            DrawString(currentFont, line, position);
        }

        /// <summary>
        /// Centres the text both ways inside the bounds. Example: bounds 300x125 at (490,297) give
        /// a centre of (640,359), and text 120x30 starts at (580,344).
        /// </summary>
        private void WriteCenter(Rectangle bounds, string line)
        {
            int x = bounds.Left + (bounds.Width / 2);
            int y = bounds.Top + (bounds.Height / 2);

            Vector2 lineSize = currentFont.MeasureString(line);
            Vector2 position = new Vector2(x - (lineSize.X / 2), y - (lineSize.Y / 2));
            DrawString(currentFont, line, position);
        }

        /// <summary>
        /// Centres the text horizontally only; y is measured from the top of the bounds.
        /// </summary>
        private void WriteCenter(Rectangle bounds, int y, string line)
        {
            int x = bounds.Left + (bounds.Width / 2);

            Vector2 lineSize = currentFont.MeasureString(line);
            Vector2 position = new Vector2(x - (lineSize.X / 2), bounds.Top + y);
            DrawString(currentFont, line, position);
        }

        /// <summary>
        /// Writes at the left inset of the safe area, at an absolute Y.
        /// </summary>
        private void WriteYLeft(int y, string line)
        {
            WriteAt(new Vector2(topLeft.X, y), line);
        }

        /// <summary>
        /// Writes so that the text ends at the right inset of the safe area.
        /// </summary>
        private void WriteYRight(int y, string line)
        {
            WriteAt(new Vector2(bottomRight.X - currentFont.MeasureString(line).X, y), line);
        }

        /// <summary>
        /// Creates a 36-pixel-high strip across the full screen width, starting at the top of the
        /// title-safe area.
        /// </summary>
        public void AddWindow()
        {
            window = new WindowSprite();
            window.Initialize(new Rectangle(0, Globals.TitleSafeArea.Location.Y, (int)Constants.ScreenSize.X, 36));
        }

        /// <summary>
        /// Splits on spaces and newlines, adds a trailing space to each word, and starts a new line
        /// when the next word would pass width or when an empty piece appears. A single newline
        /// becomes a space, and "a\n\n\nb" gives "a \n\nb ", with one blank line between a and b.
        /// Example with width 100: "one " (40) and "two " (40) fit, but "three " (55) would reach
        /// 135, so the result is "one two \nthree ". Measuring uses currentFont.
        /// </summary>
        private void WrapString(string id, string text, int width)
        {
            string resultString = "";
            char[] splitOn = { ' ', '\n' };
            string[] stringSplit = text.Split(splitOn);
            int lineWidth = 0;

            for (int index = 0; index < stringSplit.Length; index++)
            {
                string subString = stringSplit[index];
                if (subString != "")
                {
                    subString = subString + " ";
                }

                Vector2 size = currentFont.MeasureString(subString);

                // An empty piece comes from two separators in a row. When the very first word is
                // too wide, a newline is still added before it, giving a leading blank line.
                if (subString == "" || (lineWidth + size.X) > width)
                {
                    resultString += "\n";
                    lineWidth = 0;
                }
                lineWidth += (int)size.X;

                resultString += subString;
            }

            // Add throws if id is already cached. Callers check ContainsKey or remove the key
            // first.
            stringCache.Add(id, resultString);
        }

        /// <summary>
        /// Builds the wrapped text only on the first use of id, after replacing control
        /// placeholders for the controlling player, then draws the cached text at the caret. The
        /// cache is keyed only by id, so later calls with other text or width keep showing the
        /// first result until the key is cleared.
        /// </summary>
        private void WriteWrapped(string id, string text, int width)
        {
            if (!stringCache.ContainsKey(id))
            {
                WrapString(id, Tools.ReplaceControlText(Globals.ControllingPlayer, text), width);
            }

            Write(stringCache[id]);   
        }

        /// <summary>
        /// Moves the blur window to the bounds and draws it at windowAlpha. Every caller does this
        /// outside the fSprites batch, before Begin, so the text lands on top of it.
        /// </summary>
        private void DrawWindow(Rectangle bounds)
        {
            windowShader.SetBounds(bounds);
            windowShader.Draw(windowAlpha);
        }

        /// <summary>
        /// Returns null for any set other than these three. Callers read image.Width, so the
        /// controlling player needs one of them.
        /// </summary>
        public Texture2D ControllerImageFromSet(ControllerSet controllerSet)
        {
            Texture2D image = null;
            switch (controllerSet)
            {
                case ControllerSet.Original:
                    image = controlsOriginal;
                    break;
                case ControllerSet.Standard:
                    image = controlsStandard;
                    break;
                case ControllerSet.Set3:
                    image = controlsSet3;
                    break;
            }

            return image;
        }

        /// <summary>
        /// Draws the button glyph from the controller font at the given scale, then the prompt in
        /// arial14 six pixels to its right, centred vertically on the glyph. Example: a glyph 80
        /// pixels tall at scale 0.5 has its middle 20 pixels down, so a 22-pixel prompt starts 9
        /// pixels down. The glyph uses windowAlpha; the prompt goes through the text fade.
        /// </summary>
        public void DrawControllerAButton(SpriteBatch spriteBatch, Vector2 position, float scale, string prompt)        
        {
            Vector2 size = controllerFont.MeasureString("\'");
            spriteBatch.DrawString(controllerFont, "\'", position, new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            Vector2 offset = new Vector2();
            offset.X = 6f + size.X * scale;
            float y = size.Y * scale / 2f;
            size = arial14.MeasureString(prompt);
            y -= (size.Y / 2f);
            offset.Y = y;

            DrawString(arial14, prompt, position + offset);
        }

        /// <summary>
        /// Same layout as DrawControllerAButton, using the glyph for the B button.
        /// </summary>
        public void DrawControllerBButton(SpriteBatch spriteBatch, Vector2 position, float scale, string prompt)
        {
            Vector2 size = controllerFont.MeasureString(")");
            spriteBatch.DrawString(controllerFont, ")", position, new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            Vector2 offset = new Vector2();
            offset.X = 6f + size.X * scale;
            float y = size.Y * scale / 2f;
            size = arial14.MeasureString(prompt);
            y -= (size.Y / 2f);
            offset.Y = y;

            DrawString(arial14, prompt, position + offset);
        }

        /// <summary>
        /// Same layout as DrawControllerAButton, using the glyph for the X button.
        /// </summary>
        public void DrawControllerXButton(SpriteBatch spriteBatch, Vector2 position, float scale, string prompt)
        {
            Vector2 size = controllerFont.MeasureString("&");
            spriteBatch.DrawString(controllerFont, "&", position, new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            Vector2 offset = new Vector2();
            offset.X = 6f + size.X * scale;
            float y = size.Y * scale / 2f;
            size = arial14.MeasureString(prompt);
            y -= (size.Y / 2f);
            offset.Y = y;

            DrawString(arial14, prompt, position + offset);
        }

        /// <summary>
        /// Same layout as DrawControllerAButton, using the glyph for the Y button.
        /// </summary>
        public void DrawControllerYButton(SpriteBatch spriteBatch, Vector2 position, float scale, string prompt)
        {
            Vector2 size = controllerFont.MeasureString("(");
            spriteBatch.DrawString(controllerFont, "(", position, new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            Vector2 offset = new Vector2();
            offset.X = 6f + size.X * scale;
            float y = size.Y * scale / 2f;
            size = arial14.MeasureString(prompt);
            y -= (size.Y / 2f);
            offset.Y = y;

            DrawString(arial14, prompt, position + offset);
        }


        /// <summary>
        /// When startBatch is true, it draws the window, begins the batch and writes a title with
        /// the controlling player's control set name. That title is cached under "controlset" on
        /// first use and stays until that key is cleared. The image for the set is centred 50
        /// pixels below screen centre, followed by the Previous, Next and Back footer. The batch is
        /// ended in both cases.
        /// </summary>
        public void DrawSelectControls(bool startBatch)
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            float scale = 1;
            if (startBatch)
            {
                DrawWindow(bounds);
                fSprites.Begin();
                SetCurrentFont(arial16);

                if (!stringCache.ContainsKey("controlset"))
                {
                    stringCache.Add("controlset", "C O N T R O L  S E T  -  " + Globals.ControllingPlayer.Controls.Name);
                }
                WriteCenter(bounds, 30, stringCache["controlset"]);
            }
            

            Texture2D image = ControllerImageFromSet(Globals.ControllingPlayer.Controls.ControllerSet);
            Rectangle rect = CenteredRectangle((int)(image.Width * scale), (int)(image.Height * scale));
            rect.Offset(0, 50);
            fSprites.Draw(image, rect, null, new Color(Color.White, windowAlpha));

            DrawString(arial14, "Previous", new Vector2(bounds.Left + 100, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, "-", new Vector2(bounds.Left + 10, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
            DrawString(arial14, "Next", new Vector2(bounds.Left + 227, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, "*", new Vector2(bounds.Left + 300, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
            Vector2 size = arial14.MeasureString("Back");
            DrawString(arial14, "Back", new Vector2(bounds.Right - size.X - 16, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Right - size.X - 55, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.None, 0f);

            fSprites.End();
        }

        /// <summary>
        /// With startBatch true, this is a full screen with window, title and Previous prompt. With
        /// false, it only draws the image into a batch the caller has already begun, as DrawHelp
        /// does for page index 1. Either way the image is centred 30 pixels below screen centre.
        /// </summary>
        public void DrawControllerImage(int offset, bool startBatch)
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            float scale = 1;
            if (startBatch)
            {
                DrawWindow(bounds);
                fSprites.Begin();
                SetCurrentFont(arial16);
                WriteCenter(bounds, 30, "H E L P");
            }

            Texture2D image = ControllerImageFromSet(Globals.ControllingPlayer.Controls.ControllerSet);
            Rectangle rect = CenteredRectangle((int)(image.Width * scale), (int)(image.Height * scale));
            rect.Y += 30;
            fSprites.Draw(image, rect, null, new Color(Color.White, windowAlpha));

            if (startBatch)
            {
                DrawString(arial14, "Previous", new Vector2(bounds.Left + 100, bounds.Bottom - 42));
                fSprites.DrawString(controllerFont, "-", new Vector2(bounds.Left + 10, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
                fSprites.End();
            }
        }

        /// <summary>
        /// Draws the icon reference picture 60 pixels below screen centre into the caller's open
        /// batch.
        /// </summary>
        public void DrawIcons()
        {
            Rectangle bounds = windowShader.Bounds;

            float scale = 1;            
            Rectangle rect = CenteredRectangle((int)(iconHelpPage.Width * scale), (int)(iconHelpPage.Height * scale));
            rect.Y += 60;
            fSprites.Draw(iconHelpPage, rect, null, new Color(Color.White, windowAlpha));
        }

        /// <summary>
        /// Draws one tinted quadrant of the join screen. A missing or unjoined player gets Join and
        /// Back prompts, hidden once everyone is ready. A joined player shows a name, plus a note
        /// when they played in the previous saved game. A ready player shows "Ready", large and
        /// centred when all are ready; otherwise it shows a Not Ready prompt with a lower "Ready".
        /// A player who is not ready gets Ready, Leave, an optional Sign In and a controls prompt.
        /// </summary>
        private void DrawPlayerWindow(int playerPosition, Rectangle bounds, Color color)
        {
            bool ready = Globals.PlayerManager.PlayersAreReady();

            // The fill uses 0.15 of the player colour and the border 0.4, so the blurred window
            // stays visible behind the quadrant.
            fSprites.Draw(Globals.WhiteDotTexture, bounds, new Color(color, 0.15f));
            Tools.DrawWindowBorder(fSprites, bounds, new Color(color, 0.4f));

            Player player = null;
            // Positions past the end of the player list count as empty slots, which is how unused
            // quadrants still show the Join prompt.
            if (playerPosition >= 0 && playerPosition < Globals.PlayerManager.Players.Count)
            {
                player = Globals.PlayerManager.Players[playerPosition];
            }

            if (player == null)
            {                               
                if (!ready)
                {
                    DrawControllerAButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + 20), .5f, "Join");
                    DrawControllerBButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + 60), .5f, "Back to Menu");
                }

            }
            else if (!player.JoinedGame)
            {
                if (!ready)
                {
                    DrawControllerAButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + 20), .5f, "Join");
                    DrawControllerBButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + 60), .5f, "Back to Menu");
                }
            }
            else
            {
                WriteCenter(bounds, 5, player.PlayerNameValue.Value);
                if (player.WasInPreviousCooperativeGame)
                {
                    string played = "Played in previous saved game";
                    Vector2 size = arial14.MeasureString(played);
                    float scale = .75f;
                    // The note is drawn at 0.75 scale, centred using the scaled width and placed 2
                    // pixels above the quadrant's bottom edge.
                    DrawString(arial14, played, new Vector2(bounds.Left + bounds.Width / 2 - (size.X * scale * 0.5f), bounds.Bottom - (size.Y * scale) - 2), scale);
                }
                if (player.ReadyForGame)
                {
                    SetCurrentFont(menuFont);
                    if (Globals.PlayerManager.PlayersAreReady())
                    {
                        SetCurrentFont(creditsFont);
                        textColor = Color.LightGreen;
                        WriteCenter(bounds, "Ready");
                    }
                    else
                    {
                        DrawControllerBButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + 20), .5f, "Not Ready");
                        textColor = Color.LightGreen;
                        WriteCenter(bounds, 140, "Ready");                        
                    }
                }
                else
                {
                    int yOffset = 20;                    
                    DrawControllerAButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + 20), .5f, "Ready");
                    DrawControllerBButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + 60), .5f, "Leave");
                    // Optional prompts start below the fixed ones at 20 and 60. Sign In takes the
                    // 100 slot only for a player who is not signed in, and then pushes the
                    // controls prompt down to 140.
                    yOffset = 100;

                    if (!player.IsSignedIn)
                    {
                        DrawControllerXButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + yOffset), .5f, "Sign In");
                        yOffset += 40;
                    }

                    string controls = "Controls: " + player.Controls.Name;
                    DrawControllerYButton(fSprites, new Vector2(bounds.Left + 10, bounds.Top + yOffset), .5f, controls);
                }            
                // Restores white text and arial14 after the Ready styling, so the next quadrant's
                // name is written in arial14.
                textColor = Color.White;
                SetCurrentFont(arial14);
            }
        }

        /// <summary>
        /// Splits the window into a 2x2 grid for players 0 to 3 in green, blue, yellow and red. The
        /// grid follows the same top-left, top-right, bottom-left, bottom-right order as the
        /// in-game corner HUDs.
        /// </summary>
        private void DrawMultiplayerStart()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            fSprites.Begin(SpriteBlendMode.AlphaBlend);

            // Only the size is taken from CenteredRectangle; X and Y are set next. The size leaves
            // 30-pixel gaps at both edges and between cells. Example: a 1000x576 window gives
            // cells 455x243, since 30+455+30+455+30 is 1000.
            Rectangle playerRect = CenteredRectangle((bounds.Width - 90) / 2, (bounds.Height - 90) / 2);
            playerRect.X = bounds.Left + 30;
            playerRect.Y = bounds.Top + 30;

            DrawPlayerWindow(0, playerRect, new Color(0f, 1f, 0f, 1f));
            playerRect.X += playerRect.Width + 30;
            DrawPlayerWindow(1, playerRect, new Color(0f, 0f, 1f, 1f));
            
            playerRect.X = bounds.Left + 30;
            playerRect.Y += playerRect.Height + 30;

            DrawPlayerWindow(2, playerRect, new Color(1f, 1f, 0f, 1f));
            playerRect.X += playerRect.Width + 30;
            DrawPlayerWindow(3, playerRect, new Color(1f, 0f, 0f, 1f));

            fSprites.End();  
        }
        
        /// <summary>
        /// Draws the help page selected by HelpPage inside the window, followed by the shared
        /// footer. The footer has Previous/Next prompts, the page counter and Back. Text pages are
        /// wrapped once into the cache under their own keys, while picture pages draw into this
        /// same open batch.
        /// </summary>
        private void DrawHelp()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);
            // Leaves a 20-pixel margin on each side of the wrapped text.
            int wrapWidth = bounds.Width - 40;

            DrawWindow(bounds);
            fSprites.Begin();

            Vector2 position = new Vector2(bounds.Location.X + 20, bounds.Location.Y + 80);
            SetCurrentFont(arial16);

            // Only the instruction pages (indexes 0 to 5) and the last page get a title; the
            // credits and logo pages draw their own artwork at the top.
            if (HelpPage < 6)
            {
                WriteCenter(bounds, 30, "H E L P");
            }
            else if (HelpPage == 8)
            {
                WriteCenter(bounds, 30, "T H A N K S");
            }

            // Wrapped pages start at the same point, 20 pixels in and 80 pixels below the top of
            // the window.
            fCaretPosition.X = bounds.Location.X + 20;
            fCaretPosition.Y = bounds.Location.Y + 80;

            SetCurrentFont(arial14);            
            switch (HelpPage)
            {
                case 0:
                    // A triple newline in the page text gives one blank line once wrapped, because
                    // every pair of separators in a row becomes a line break.
                    WriteWrapped("help1", "You are in command of The Guardian - the final line of defense protecting your planet from the dangers of space. Your mission is to be constantly vigilant for threats to your home world and to eliminate those threats.\n\n\nYou're on high alert, having just received a report of incoming asteroids...", wrapWidth);
                    break;
                case 1:
                    DrawControllerImage(40, false);
                    break;
                case 2:
                    // The bracketed tokens are replaced with the player's actual controls before
                    // wrapping. StartHelp removes this key so the substitution runs again.
                    WriteWrapped("help2", "The Guardian satellite constantly orbits your planet and fires its primary weapon at your command.\n\n\nUse [target_move] to move the red targeting cursor.\n\n\nPress [fire_primary] when the satellite and cursor are lined up to fire your primary weapon from the satellite to the targeting cursor.\n\n\nPress [fire_secondary] to fire your secondary weapons if available. These launch from the planet and will automatically lock on to the target closest to your targeting indicator.", wrapWidth);
                    break;                
                case 3:
                    WriteWrapped("help3", "Press [tractor_beam] with the cursor near a powerup to lock the planetary tractor beam onto powerups dropped by enemy ships. The beam will pull the powerup to the planet and add it to your inventory.\n\n\nAsteroids and other enemies will damage your planet when they hit. You will also damage your planet if you fire on it yourself (accidentally of course). If the damage reaches your base it's all over.", wrapWidth);
                    break;
                case 4:
                    DrawIcons();
                    break;
                case 5:
                    WriteWrapped("help_global", "Global High Scores\n\n\nYour high scores are automatically shared with others who are playing Guardian. Since Xbox Indie Games cannot use Leaderboards, the scores are shared using Xbox Live connections. This works fairly well, but here are some things to keep in mind while viewing Global High Scores.\n\n\n- Only Xbox Live members can share high scores.\n\n\n- It may take some time for scores to propagate.\n\n\n- Others must be playing at the same time as you in order for scores to be shared.", wrapWidth);
                    break;
                case 6:
                    // Credits layout: a heading in arial14 with the text shadow, then a name in
                    // creditsFont with the menu shadow 30 pixels lower. Each group is 70 pixels
                    // below the previous name, so the headings fall at 185, 285 and 385.
                    int offset = 30;
                    int extraOffset = 70;
                    // The title is stretched to 100 pixels narrower than the window and keeps its
                    // own height.
                    Rectangle rect = CenteredRectangle(bounds.Width - 100, guardianTitle.Height);
                    rect.Y = bounds.Top + offset;
                    fSprites.Draw(guardianTitle, rect, new Color(1f, 1f, 1f, windowAlpha));
                    
                    offset = 185;

                    SetCurrentFont(arial14);
                    SetShadowOffset(Constants.TextShadowOffset);
                    WriteCenter(bounds, offset, "Coding and Graphics");
                    offset += 30;
                    SetCurrentFont(creditsFont);
                    SetShadowOffset(Constants.MenuTextShadowOffset);
                    WriteCenter(bounds, offset, "Alex Morgan");
                    offset += extraOffset;

                    SetCurrentFont(arial14);
                    SetShadowOffset(Constants.TextShadowOffset);
                    WriteCenter(bounds, offset, "Music");
                    offset += 30;
                    SetCurrentFont(creditsFont);
                    SetShadowOffset(Constants.MenuTextShadowOffset);
                    WriteCenter(bounds, offset, "Sam Morgan");
                    offset += extraOffset;

                    SetCurrentFont(arial14);
                    SetShadowOffset(Constants.TextShadowOffset);
                    WriteCenter(bounds, offset, "Design and Testing");
                    offset += 30;
                    SetCurrentFont(creditsFont);
                    SetShadowOffset(Constants.MenuTextShadowOffset);
                    WriteCenter(bounds, offset, "Chris Morgan");

                    break;
                case 7:
                    // The logo is drawn at 512x512, centred 130 pixels above screen centre, with
                    // full opacity, unlike the window-faded images.
                    Rectangle rect2 = CenteredRectangle(512, 512);
                    rect2.Offset(0, -130);
                    fSprites.Draw(logo, rect2, Color.White);
                    SetCurrentFont(arial16);
                    SetShadowOffset(Constants.MenuTextShadowOffset);
                    SetCurrentFont(arial14);
                    SetShadowOffset(Constants.TextShadowOffset);
                    WriteCenter(bounds, 315, "If you have any issues with Guardian or just want to leave feedback");
                    WriteCenter(bounds, 345, "please visit us at www.alvaviosoftware.example");
                    SetCurrentFont(arial12);
                    WriteCenter(bounds, 432, "Copyright (c)2009 by AlvaVio Software, All Rights Reserved.");
                    WriteCenter(bounds, 467, "Global High Scores functionality based on code Copyright (c)2008 Pat Jensen, All Rights Reserved.");
                    break;
                case 8:
                    Rectangle rect3 = CenteredRectangle(512, 512);

                    SetCurrentFont(arial14);
                    SetShadowOffset(Constants.TextShadowOffset);
                    WriteWrapped("thanks", "Thank you to all of the play testers and reviewers who helped improve Guardian, and to those in the forums who were always very helpful.\n\n\nAnd to my wife and kids for letting me spend countless hours on this project.", wrapWidth);
                    break;
            }

            // Restores the normal shadow, because the credit and logo pages may have switched it.
            SetShadowOffset(Constants.TextShadowOffset);
            DrawString(arial14, "Previous", new Vector2(bounds.Left + 100, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, "-", new Vector2(bounds.Left + 10, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
            DrawString(arial14, "Next", new Vector2(bounds.Left + 227, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, "*", new Vector2(bounds.Left + 300, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
            // Centres the page counter halfway between screen centre and the right edge of the
            // window. Example: centre 640 and right edge 1140 give X 890 minus half the text
            // width.
            Vector2 size = arial14.MeasureString(helpPageValue.StringValue);
            position = new Vector2(Constants.ScreenCenter.X + ((bounds.Right - Constants.ScreenCenter.X) / 2f) - (size.X / 2f), bounds.Bottom - 42);
            DrawString(arial14, helpPageValue.StringValue, position);
            size = arial14.MeasureString("Back");
            DrawString(arial14, "Back", new Vector2(bounds.Right - size.X - 16, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Right - size.X - 55, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.None, 0f);

            fSprites.End(); 
        }
        
        /// <summary>
        /// Writes one row in four columns: a rank right-aligned at Left+50, the player at Left+70,
        /// the wave right-aligned at Right-200 and the score right-aligned at Right-20. It then
        /// moves position down one line. Widths are measured in arial14, which DrawHighScores has
        /// set as currentFont.
        /// </summary>
        private void DrawScoreItem(ref Vector2 position, string number, string player, string wave, string score, bool currentScore)
        {
            Rectangle bounds = windowShader.Bounds;
            // A row turns red only when it is the latest score and the last game's difficulty page
            // is on show, so the same index on other pages stays white.
            if (currentScore && highScoresPage == lastGameHighScoresPage)
            {
                textColor = Color.Red;
            }
            else
            {
                textColor = Color.White;
            }

            Vector2 size = arial14.MeasureString(number);
            position.X = bounds.Left + 50 - size.X;
            WriteAt(position, number);
            position.X = bounds.Left + 70;
            WriteAt(position, player);
            size = arial14.MeasureString(wave);
            position.X = bounds.Right - 200 - size.X;
            WriteAt(position, wave);
            size = arial14.MeasureString(score);
            position.X = bounds.Right - 20 - size.X;
            WriteAt(position, score);
            position.Y += size.Y;
        }

        /// <summary>
        /// Builds 50 rows for one difficulty from the shared global list. It reads up to 200
        /// entries, stops at the first null, keeps only the matching difficulty and numbers those
        /// matches 1, 2, 3 and so on. Missing rows are padded with dashes. Example: if 12 Hard
        /// entries come before the first null, the Hard page shows 12 real rows and 38 dashed ones.
        /// </summary>
        private void BuildGlobalHighScoresCache(GameDifficulty difficulty)
        {
            if (highScoreCache.Count == 0)
            {
                Highscore[] scores = new Highscore[200];
                HighscoreComponent.Global.GetHighscores(scores);

                int counter = 0;
                foreach (Highscore score in scores)
                {
                    if (score == null)
                    {
                        break;
                    }

                    if (score.Difficulty == difficulty)
                    {
                        // The fields are set one by one without new, which the language allows
                        // only because every field is assigned before the item is added.
                        HighScoreCacheItem item;
                        item.Player = score.Gamer;
                        // The "#,##0" format adds group separators and shows 0 rather than an
                        // empty string for a zero score.
                        item.Score = score.Score.ToString("#,##0");
                        item.Wave = score.Wave.ToString("#,##0");
                        item.Number = (counter + 1).ToString() + ".";
                        item.Player = Tools.TrimString(item.Player, 300);
                        highScoreCache.Add(item);
                        counter++;

                        if (counter >= 50)
                        {
                            break;
                        }
                    }
                }

                while (counter < 50)
                {
                    HighScoreCacheItem item;
                    item.Player = "---";
                    item.Score = "---";
                    item.Wave = "---";
                    item.Number = (counter + 1).ToString() + ".";
                    highScoreCache.Add(item);
                    counter++;                    
                }                
            }
        }

        /// <summary>
        /// Builds exactly ten rows from the first ten entries of a local list. Shorter lists are
        /// padded with dashes and longer ones are cut at ten.
        /// </summary>
        private void BuildHighScoresCache(List<HighScore> highScores)
        {            
            if (highScoreCache.Count == 0)
            {
                for(int i = 0; i < 10; i++)
                {
                    HighScoreCacheItem item = new HighScoreCacheItem();
                    if (i < highScores.Count)
                    {
                        HighScore score = highScores[i];
                        item.Player = score.PlayerName;
                        item.Score = score.Score.ToString("#,##0");
                        item.Wave = score.Wave.ToString("#,##0");                                                                         
                    }
                    else
                    {
                        item.Player = "---";
                        item.Score = "---";
                        item.Wave = "---";
                    }
                    item.Number = (i+1).ToString() + ".";
                    item.Player = Tools.TrimString(item.Player, 300);
                    highScoreCache.Add(item);
                }                
            }
        }

        /// <summary>
        /// Cycles Local, Global, Cooperative and back to Local. It returns to the top and empties
        /// the cache so the other list is built on the next draw.
        /// </summary>
        public void ToggleGlobalHighScores()
        {
            highScoreTopIndex = 0;
            int type = (int)highScoresType;
            type = (type + 1) % 3;
            highScoresType = (HighScoresType)type;
            ClearHighScoreCache();
        }

        /// <summary>
        /// Draws the title for the current difficulty and type, the green column headers, up to ten
        /// rows from highScoreTopIndex and the footer prompts. The list rows are built lazily here
        /// through the matching Build* method for the page and type.
        /// </summary>
        public void DrawHighScores()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(arial16);

            Vector2 size, position;            

            switch (highScoresPage)
            {
                case 0:
                    switch(highScoresType)
                    {
                        case HighScoresType.Local:
                            WriteCenter(bounds, 30, "L O C A L   H I G H   S C O R E S   -   E a s y");
                            break;
                        case HighScoresType.Global:
                            WriteCenter(bounds, 30, "G L O B A L   H I G H   S C O R E S   -   E a s y");
                            break;
                        case HighScoresType.Cooperative:
                            WriteCenter(bounds, 30, "C O O P E R A T I V E   H I G H   S C O R E S   -   E a s y");
                            break;
                    }
                    break;
                case 1:
                    switch (highScoresType)
                    {
                        case HighScoresType.Local:
                            WriteCenter(bounds, 30, "L O C A L   H I G H   S C O R E S   -   N o r m a l");
                            break;
                        case HighScoresType.Global:
                            WriteCenter(bounds, 30, "G L O B A L   H I G H   S C O R E S   -   N o r m a l");
                            break;
                        case HighScoresType.Cooperative:
                            WriteCenter(bounds, 30, "C O O P E R A T I V E   H I G H   S C O R E S   -   N o r m a l");
                            break;
                    }
                    break;
                case 2:
                    switch (highScoresType)
                    {
                        case HighScoresType.Local:
                            WriteCenter(bounds, 30, "L O C A L   H I G H   S C O R E S   -   H a r d");
                            break;
                        case HighScoresType.Global:
                            WriteCenter(bounds, 30, "G L O B A L   H I G H   S C O R E S   -   H a r d");
                            break;
                        case HighScoresType.Cooperative:
                            WriteCenter(bounds, 30, "C O O P E R A T I V E   H I G H   S C O R E S   -   H a r d");
                            break;
                    }
                    break;
                case 3:
                    switch (highScoresType)
                    {
                        case HighScoresType.Local:
                            WriteCenter(bounds, 30, "L O C A L   H I G H   S C O R E S   -   L e g e n d a r y");
                            break;
                        case HighScoresType.Global:
                            WriteCenter(bounds, 30, "G L O B A L   H I G H   S C O R E S   -   L e g e n d a r y");
                            break;
                        case HighScoresType.Cooperative:
                            WriteCenter(bounds, 30, "C O O P E R A T I V E   H I G H   S C O R E S   -   L e g e n d a r y");
                            break;
                    }
                    break;
            }
            
            SetCurrentFont(arial16);            
            textColor = Color.LightGreen;

            // Header columns share the right edges used by DrawScoreItem, so the headers line up
            // with the row values.
            WriteAt(bounds.Left + 70, bounds.Location.Y + 80, "Player");
            size = currentFont.MeasureString("Wave");
            WriteAt(bounds.Right - 200 - (int)size.X, bounds.Location.Y + 80, "Wave");
            size = currentFont.MeasureString("Score");
            WriteAt(bounds.Right - 20 - (int)size.X, bounds.Location.Y + 80, "Score");

            // The first row starts below the headers: the score header's height plus 6 pixels
            // under their Y.
            position = new Vector2(bounds.Location.X + 20, bounds.Location.Y + 80);
            position.Y += (size.Y + 6);

            textColor = Color.White;
            SetCurrentFont(arial14);
            
            switch (highScoresPage)
            {
                case 0:
                    switch (highScoresType)
                    {
                        case HighScoresType.Local:
                            BuildHighScoresCache(Globals.HighScoresEasy);
                            break;
                        case HighScoresType.Global:
                            BuildGlobalHighScoresCache(GameDifficulty.Easy);
                            break;
                        case HighScoresType.Cooperative:
                            BuildHighScoresCache(Globals.HighScoresCooperativeEasy);
                            break;
                    }
                    break;
                case 1:
                    switch (highScoresType)
                    {
                        case HighScoresType.Local:
                            BuildHighScoresCache(Globals.HighScoresNormal);
                            break;
                        case HighScoresType.Global:
                            BuildGlobalHighScoresCache(GameDifficulty.Normal);
                            break;
                        case HighScoresType.Cooperative:
                            BuildHighScoresCache(Globals.HighScoresCooperativeNormal);
                            break;
                    }
                    break;
                case 2:
                    switch (highScoresType)
                    {
                        case HighScoresType.Local:
                            BuildHighScoresCache(Globals.HighScoresHard);
                            break;
                        case HighScoresType.Global:
                            BuildGlobalHighScoresCache(GameDifficulty.Hard);
                            break;
                        case HighScoresType.Cooperative:
                            BuildHighScoresCache(Globals.HighScoresCooperativeHard);
                            break;
                    }
                    break;
                case 3:
                    switch (highScoresType)
                    {
                        case HighScoresType.Local:
                            BuildHighScoresCache(Globals.HighScoresLegendary);
                            break;
                        case HighScoresType.Global:
                            BuildGlobalHighScoresCache(GameDifficulty.Legendary);
                            break;
                        case HighScoresType.Cooperative:
                            BuildHighScoresCache(Globals.HighScoresCooperativeLegendary);
                            break;
                    }
                    break;
            }


            // Shows at most ten rows. A ten-row local list scrolled down shows only the rows that
            // remain after highScoreTopIndex.
            int count = 0;
            for (int i = highScoreTopIndex; i < highScoreCache.Count; i++)
            {
                HighScoreCacheItem item = highScoreCache[i];
                bool currentScore = false;
                // The highlighted row is the cache index that matches the index stored for the
                // latest score of this type.
                switch (highScoresType)
                {
                    case HighScoresType.Local:
                        currentScore = (i == Globals.LastHighScoreIndex);
                        break;
                    case HighScoresType.Cooperative:
                        currentScore = (i == Globals.LastCooperativeHighScoreIndex);
                        break;
                    case HighScoresType.Global:
                        currentScore = (i == Globals.LastGlobalHighScoreIndex);
                        break;
                }

                DrawScoreItem(ref position, item.Number, item.Player, item.Wave, item.Score, currentScore);

                count++;
                if (count >= 10)
                {
                    break;
                }
            }
            
            textColor = Color.White;  
            
            // Only the scrollable global list shows a direction pad: down only at the top, up only
            // at index 40, and both directions in between.
            if (highScoresType == HighScoresType.Global)
            {
                SpriteDefinition dPad;
                if (highScoreTopIndex <= 0)
                {
                    dPad = controllerDPadDown;
                }
                else if (highScoreTopIndex >= 40)
                {
                    dPad = controllerDPadUp;
                }
                else
                {
                    dPad = controllerDPadBoth;
                }

                position = new Vector2(bounds.Left + 400, bounds.Bottom - 52);
                // Drawn from the sprite sheet at quarter scale and full opacity, without the
                // window fade.
                fSprites.Draw(Globals.SpriteSheet.Texture, position, dPad.Bounds, Color.White, 0f, Vector2.Zero, 0.25f, SpriteEffects.None, 0f); 
            }

            DrawString(arial14, "Previous", new Vector2(bounds.Left + 100, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, "-", new Vector2(bounds.Left + 10, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
            DrawString(arial14, "Next", new Vector2(bounds.Left + 227, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, "*", new Vector2(bounds.Left + 300, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
            // The toggle prompt names the type that the next toggle switches to, not the one on
            // show.
            string toggleText;
            switch (highScoresType)
            {
                case HighScoresType.Local:
                    toggleText = "Global";
                    break;
                case HighScoresType.Global:
                    toggleText = "Cooperative";
                    break;
                case HighScoresType.Cooperative:
                    toggleText = "Local";
                    break;
                default:
                    toggleText = "Local";
                    break;
            }
            fSprites.DrawString(controllerFont, "&", new Vector2(bounds.Left + 480, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.FlipHorizontally, 0f);
            DrawString(arial14, toggleText, new Vector2(bounds.Left + 517, bounds.Bottom - 42));
            size = arial14.MeasureString("Back");            
            DrawString(arial14, "Back", new Vector2(bounds.Right - size.X - 16, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Right - size.X - 55, bounds.Bottom - 58), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .35f, SpriteEffects.None, 0f);
            fSprites.End();
        }

        /// <summary>
        /// Returns a rectangle of the given size centred on the screen centre, using integer
        /// halves. Example: 460x310 with a centre of (640,360) gives a top-left corner of
        /// (410,205).
        /// </summary>
        public Rectangle CenteredRectangle(int width, int height)
        {            
            Rectangle rect = new Rectangle(0, 0, width, height);
            rect.Offset((int)(Constants.ScreenCenter.X - (width / 2)), (int)(Constants.ScreenCenter.Y - (height / 2)));
            return rect;
        }

        /// <summary>
        /// Draws the logo centred and shifted 25 pixels right, at windowAlpha, in its own batch.
        /// </summary>
        public void DrawLogoScreen()
        {
            fSprites.Begin(SpriteBlendMode.AlphaBlend);

            Rectangle rect = CenteredRectangle(logo.Width, logo.Height);
            rect.Offset(25, 0);
            fSprites.Draw(logo, rect, new Color(1f, 1f, 1f, windowAlpha));

            fSprites.End();
        }

        /// <summary>
        /// Draws the full-version sales screen without a blur window. It shows the title at the
        /// safe-area top, a logo shrunk by 100 pixels on each side in the lower right, a centred
        /// feature list starting 120 pixels down, and Buy Now and back prompts along a narrowed
        /// footer.
        /// </summary>
        private void DrawWhyBuy()
        {
            SetCurrentFont(arial16);
            fSprites.Begin();

            Rectangle rect = CenteredRectangle(guardianTitle.Width, guardianTitle.Height);
            rect.Y = Globals.TitleSafeArea.Top;
            fSprites.Draw(guardianTitle, rect, new Color(1f, 1f, 1f, windowAlpha));

            rect = CenteredRectangle(logo.Width, logo.Height);
            // Inflate with -100 removes 100 pixels from each side, so the logo ends up 200 pixels
            // smaller in both width and height.
            rect.Inflate(-100, -100);
            rect.X = Globals.TitleSafeArea.Right - 250;
            rect.Y = Globals.TitleSafeArea.Bottom - 230;
            fSprites.Draw(logo, rect, new Color(1f, 1f, 1f, windowAlpha));

            SetCurrentFont(arial16);

            Vector2 size = arial16.MeasureString("srialfb");
            // Feature lines are spaced one arial16 line plus 17 pixels apart, although they are
            // drawn in arial20.
            int lineOffset = ((int)size.Y + 17);
            textColor = Color.LightGreen;
            rect = Globals.TitleSafeArea;
            int offset = maxHudHeight;
            SetCurrentFont(creditsFont);
            WriteCenter(rect, offset, "Full Version Features");
            offset += 80;
            SetCurrentFont(arial20);
            textColor = Color.White;
            WriteCenter(rect, offset, "Save your current game and continue where you left off!");
            offset += lineOffset;
            WriteCenter(rect, offset, "Unlock Hard and Legendary difficulties.");
            offset += lineOffset;
            WriteCenter(rect, offset, "Track your best single and cooperative scores in each difficulty level.");
            offset += lineOffset;
            WriteCenter(rect, offset, "Global high scores! Automatically trade high scores with other players.");
            offset += lineOffset;
            WriteCenter(rect, offset, "Endless levels, how long will you survive?");
            offset += lineOffset;
            // The footer runs across the safe area narrowed by 300 pixels on each side and shifted
            // 10 pixels right, keeping both prompts near the middle.
            rect = Globals.TitleSafeArea;
            rect.Inflate(-300, 0);
            rect.X += 10;

            DrawString(arial20, "Buy Now", new Vector2(rect.Left + 54, rect.Bottom - 45));
            fSprites.DrawString(controllerFont, "\'", new Vector2(rect.Left, rect.Bottom - 80), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
            
            textColor = Color.LightGreen;
            // The right prompt depends on BuyBackToMenu: it reads "Back to Menu" when set and
            // "Exit Game" otherwise. Its glyph is placed from the width of whichever text is
            // shown.
            if (Globals.BuyBackToMenu)
            {
                size = arial14.MeasureString("Back to Menu");
                DrawString(arial14, "Back to Menu", new Vector2(rect.Right - size.X - 36, rect.Bottom - 42));
            }
            else
            {
                size = arial14.MeasureString("Exit Game");
                DrawString(arial14, "Exit Game", new Vector2(rect.Right - size.X - 36, rect.Bottom - 42));
            }
            
            fSprites.DrawString(controllerFont, ")", new Vector2(rect.Right - size.X - 65, rect.Bottom - 52), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, 0.3f, SpriteEffects.None, 0f);

            fSprites.End();
        }

        /// <summary>
        /// Draws the centred title and a start prompt centred across the full screen width, 100
        /// pixels above the bottom of the safe area.
        /// </summary>
        public void DrawSplash()
        {
            Rectangle rect = CenteredRectangle(guardianTitle.Width, guardianTitle.Height);

            SetCurrentFont(arial16);            
            fSprites.Begin();
            fSprites.Draw(guardianTitle, rect, new Color(1f, 1f, 1f, windowAlpha));
            WriteCenter(new Rectangle(0, Globals.TitleSafeArea.Bottom - 100, (int)Constants.ScreenSize.X, Globals.TitleSafeArea.Bottom), 0, "Press Start to begin...");
            fSprites.End();
        }

        public void DrawDisconnect()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(creditsFont);
            WriteCenter(bounds, 95, "Controller Disconnected");                       
            fSprites.End();
        }

        public void DrawLoading()
        {            
            // Load is done during a separate game state transition so we know the window bounds.
            Rectangle bounds = windowShader.Bounds;
            DrawWindow(bounds);
            
            fSprites.Begin();
            SetCurrentFont(arial16);
            WriteCenter(bounds, "Loading...");
            fSprites.End();
        }

        /// <summary>
        /// Shows a single centred word 36 pixels below the top of the window.
        /// </summary>
        public void DrawPause()
        {
            Rectangle bounds = windowShader.Bounds;
                        
            DrawWindow(bounds);
            fSprites.Begin();            
            SetCurrentFont(arial16);
            WriteCenter(bounds, 36, "Paused");
            fSprites.End();
        }

        /// <summary>
        /// Shows the wrapped message, cached under its key, with a single Okay prompt in the lower
        /// left.
        /// </summary>
        public void DrawNoPurchaseAllowed()
        {
            Rectangle bounds = windowShader.Bounds;

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(arial16);
            fCaretPosition.X = bounds.Left + 10;
            fCaretPosition.Y = bounds.Top + 10;
            WriteWrapped("nopurchase", "You must sign in with a profile that has permission to purchase content.", bounds.Width - 20);            
            fSprites.DrawString(controllerFont, "\'", new Vector2(bounds.Left + 10, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Okay", new Vector2(bounds.Left + 60, bounds.Bottom - 45));
            fSprites.End();
        }

        /// <summary>
        /// Same layout as DrawNoPurchaseAllowed, with its own cache key so the two messages do not
        /// overwrite each other.
        /// </summary>
        public void DrawRestartSplash()
        {
            Rectangle bounds = windowShader.Bounds;

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(arial16);
            fCaretPosition.X = bounds.Left + 10;
            fCaretPosition.Y = bounds.Top + 10;
            WriteWrapped("restartsplash", "You are being returned to the start screen because the active gamer profile sign-in status has changed.", bounds.Width - 20);            
            fSprites.DrawString(controllerFont, "\'", new Vector2(bounds.Left + 10, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Okay", new Vector2(bounds.Left + 60, bounds.Bottom - 45));
            fSprites.End();
        }

        /// <summary>
        /// Shows wrapped instructions in arial20 and a Back prompt. The glyph sits 60 pixels left
        /// of the text, not 55 as in the other footers, because it is drawn at scale 0.5.
        /// </summary>
        public void DrawHudPosition()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(arial20);
            fCaretPosition = new Vector2(bounds.Left + 10, bounds.Top + 60);
            WriteWrapped("hud_position", "Use the Left Thumbstick to adjust the user interface position.", bounds.Width - 20);

            Vector2 size = arial14.MeasureString("Back");            
            DrawString(arial14, "Back", new Vector2(bounds.Right - size.X - 16, bounds.Bottom - 42));
            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Right - size.X - 60, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);                        

            fSprites.End();
        }

        /// <summary>
        /// Lists one line for each category (local, cooperative, global) whose latest index is 0 or
        /// more. Index 0 reads as the top score and a higher index as a top-ten score. The lines
        /// are spaced 16 pixels apart and centred as a block.
        /// </summary>
        public void DrawTopTen()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(creditsFont);

            Vector2 size = creditsFont.MeasureString("srialfb");

            int count = 0;
            if (Globals.LastHighScoreIndex >= 0)
            {
                count++;
            }

            if (Globals.LastGlobalHighScoreIndex >= 0)
            {
                count++;
            }                            

            if (Globals.LastCooperativeHighScoreIndex >= 0)
            {
                count++;
            }

            int height = (int)((size.Y * count) + (16 * (count - 1)));
            if (count > 0)
            {
                int offset = (int)(center.Y - (height / 2f));
                if (Globals.LastHighScoreIndex == 0)
                {
                    WriteCenter(bounds, offset, "Top Score!!");
                    offset += (int)size.Y + 16;
                }
                else if (Globals.LastHighScoreIndex > 0)
                {
                    WriteCenter(bounds, offset, "Top 10 Score!");
                    offset += (int)size.Y + 16;
                }

                if (Globals.LastCooperativeHighScoreIndex == 0)
                {
                    WriteCenter(bounds, offset, "Top Cooperative Score!!");
                    offset += (int)size.Y + 16;
                }
                else if (Globals.LastCooperativeHighScoreIndex > 0)
                {
                    WriteCenter(bounds, offset, "Top 10 Cooperative Score!");
                    offset += (int)size.Y + 16;
                }

                if (Globals.LastGlobalHighScoreIndex == 0)
                {
                    WriteCenter(bounds, offset, "Top Global Score!!");
                }
                else if (Globals.LastGlobalHighScoreIndex > 0)
                {
                    WriteCenter(bounds, offset, "Top 10 Global Score!");
                }                
            }

            fSprites.End();
        }

        /// <summary>
        /// Shows a title, a wrapped warning starting 107 pixels down, and confirm and cancel
        /// prompts. The confirm prompt is at Left+10 and the cancel prompt at Left+200.
        /// </summary>
        public void DrawRestartPrompt()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(creditsFont);
            WriteCenter(bounds, 30, "Restart Game?");

            SetCurrentFont(arial16);
            fCaretPosition.X = bounds.Left + 10;
            fCaretPosition.Y = bounds.Top + 107;
            WriteWrapped("restartprompt", "All of your progress will be lost. Do you really want to restart?", bounds.Width - 20);

            fSprites.DrawString(controllerFont, "\'", new Vector2(bounds.Left + 10, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Restart", new Vector2(bounds.Left + 60, bounds.Bottom - 45));

            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Left + 200, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Return to Game", new Vector2(bounds.Left + 250, bounds.Bottom - 45));

            fSprites.End();
        }

        /// <summary>
        /// Same layout as DrawRestartPrompt, with its own title, text and cache key.
        /// </summary>
        public void DrawQuitTutorialPrompt()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(creditsFont);
            WriteCenter(bounds, 30, "Quit Tutorial?");

            SetCurrentFont(arial16);
            fCaretPosition.X = bounds.Left + 10;
            fCaretPosition.Y = bounds.Top + 107;
            WriteWrapped("quittutorialprompt", "You will lose all progress in the tutorial. Do you want to quit?", bounds.Width - 20);

            fSprites.DrawString(controllerFont, "\'", new Vector2(bounds.Left + 10, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Quit", new Vector2(bounds.Left + 60, bounds.Bottom - 45));

            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Left + 200, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Return to Tutorial", new Vector2(bounds.Left + 250, bounds.Bottom - 45));

            fSprites.End();
        }

        /// <summary>
        /// Same layout as DrawRestartPrompt. The warning depends on whether a storage device was
        /// selected.
        /// </summary>
        public void DrawQuitPrompt()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);
            
            DrawWindow(bounds);
            fSprites.Begin();
            SetCurrentFont(creditsFont);
            WriteCenter(bounds, 30, "Quit Game?");

            SetCurrentFont(arial16);
            fCaretPosition.X = bounds.Left + 10;
            fCaretPosition.Y = bounds.Top + 107;
            // Each wording has its own cache key. With a single key, the first text wrapped would
            // keep showing after the storage state changed.
            if (Globals.StorageManager.SelectingState == DeviceSelectState.NoneSelected)
            {
                WriteWrapped("quitprompt2", "Progress in your current game will be lost since no storage device was selected. Do you want to quit?", bounds.Width - 20);
            }
            else
            {
                WriteWrapped("quitprompt", "Your current game will be saved and you can continue later. Do you want to quit?", bounds.Width - 20);
            }

            fSprites.DrawString(controllerFont, "\'", new Vector2(bounds.Left + 10, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Quit", new Vector2(bounds.Left + 60, bounds.Bottom - 45));

            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Left + 200, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            DrawString(arial14, "Return to Game", new Vector2(bounds.Left + 250, bounds.Bottom - 45));
            fSprites.End();
        }

        /// <summary>
        /// Copies the current wave and bonus numbers into their value holders on every draw, then
        /// lists four label/value rows. Labels sit at Left+20 and values are right-aligned at
        /// Right-20. Each row steps down by the measured height of its value.
        /// </summary>
        public void DrawWaveTransition()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);

            DrawWindow(bounds);
            waveCompleteValue.Value = Globals.State.Wave;
            asteroidBonusValue.Value = Globals.State.AsteroidBonus;
            shotsFiredBonusValue.Value = Globals.State.ShotsBonus;
            podsRescuedBonusValue.Value = Globals.State.PodsRescuedBonus;
            planetShotsPenaltyValue.Value = Globals.State.PlanetHitBonus;

            fSprites.Begin();
            SetCurrentFont(creditsFont);            
            WriteCenter(bounds, 30, waveCompleteValue.StringValue);
            SetCurrentFont(arial16);

            Vector2 position = new Vector2(bounds.Left + 20, bounds.Top + maxHudHeight);
            WriteAt(position, "Entire Wave Cleared Bonus");
            Vector2 lineSize = arial14.MeasureString(asteroidBonusValue.StringValue);
            position.X = bounds.Right - 20 - lineSize.X;
            WriteAt(position, asteroidBonusValue.StringValue);

            position.X = bounds.Left + 20;
            position.Y += lineSize.Y;
            WriteAt(position, "Shots Fired Bonus");
            lineSize = arial14.MeasureString(shotsFiredBonusValue.StringValue);
            position.X = bounds.Right - 20 - lineSize.X;
            WriteAt(position, shotsFiredBonusValue.StringValue);

            position.X = bounds.Left + 20;
            position.Y += lineSize.Y;
            WriteAt(position, "Escape Pods Rescued Bonus");
            lineSize = arial14.MeasureString(podsRescuedBonusValue.StringValue);
            position.X = bounds.Right - 20 - lineSize.X;            
            WriteAt(position, podsRescuedBonusValue.StringValue);

            position.X = bounds.Left + 20;
            position.Y += lineSize.Y;
            WriteAt(position, "Planet Shots Penalty");
            lineSize = arial14.MeasureString(planetShotsPenaltyValue.StringValue);
            position.X = bounds.Right - 20 - lineSize.X;
            WriteAt(position, planetShotsPenaltyValue.StringValue);

            fSprites.End();
        }

        /// <summary>
        /// Draws a corner HUD for each player with IndexSet. DrawPlayerHud chooses the corner from
        /// the player's list position.
        /// </summary>
        public void DrawPlayers()
        {
            foreach (Player player in Globals.PlayerManager.Players)
            {
                if (player.IndexSet)
                {
                    DrawPlayerHud(player);
                }
            }           
        }

        /// <summary>
        /// Returns 1 when the text fits within width, otherwise the factor that shrinks it to fit
        /// exactly. Example: a 280-pixel name with a 210 limit gives 0.75.
        /// </summary>
        public float GetFontScale(SpriteFont font, string value, int width)
        {
            Vector2 size = font.MeasureString(value);
            if (size.X <= width)
            {
                return 1f;
            }
            else
            {
                return (width / size.X);
            }
        }

        /// <summary>
        /// Draws player 0's panel in the top-left corner. It holds the name, the active primary
        /// icon with its charge bar and quantity, and the active secondary icon with its quantity
        /// 40 pixels lower.
        /// </summary>
        private void DrawTopLeftHud(Player player)
        {
            Vector2 position, size, offset;
            SpriteDefinition powerupType;

            float scale = 1;            
            Vector2 targetPosition = new Vector2(topLeft.X, topLeft.Y);

            // Falls back to 1 without a game owner, which keeps the panel at the safe-area corner.
            float hudPosition = 1;
            if (Globals.GameOwner != null)
            {
                hudPosition = Globals.GameOwner.Preferences.HudPosition;
            }

            // Scaling from the screen origin slides the panel between the screen edge at 0 and the
            // safe corner at 1. Example: topLeft (68,40) at 0.5 gives (34,20).
            targetPosition *= hudPosition;
            targetPosition.X = (int)targetPosition.X;
            targetPosition.Y = (int)targetPosition.Y;
            SpriteDefinition hudTopLeft = Globals.SpriteSheet[@"PlayerHudTopLeft"];
            fSprites.Draw(Globals.SpriteSheet.Texture, targetPosition, hudTopLeft.Bounds, new Color(1f, 1f, 1f, player.PlayerHudAlpha));

            SetCurrentFont(arial14);

            string playerName = player.PlayerNameValue.Value;
            Vector2 playerNameSize = arial14.MeasureString(playerName);
            float fontScale = GetFontScale(arial14, playerName, 210);
            position = new Vector2(targetPosition.X + 20, targetPosition.Y + 26 - ((playerNameSize.Y * fontScale) / 2));
            DrawString(arial14, playerName, position, fontScale);
           
            offset = new Vector2(27, 66);
            position = new Vector2(targetPosition.X + offset.X, targetPosition.Y + offset.Y);
            // The icon is drawn with an origin of half its source size, so it is centred on this
            // rectangle's top-left corner.
            Rectangle hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);

            if (player.InventoryManager.ActivePrimary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActivePrimary.PowerupType);
                if (powerupType != null)
                {
                    size = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1f, 1f, 1f, scale), 0f, size, SpriteEffects.None, 0f);
                }
            }
            
            position = new Vector2(hudArea.Left + 20, position.Y - 12);
            // The dark bar's width shows the maximum charge and the bright bar's width shows the
            // current charge, at 100 pixels per unit. Example: a maximum of 1.5 gives 150 pixels,
            // and a charge of 0.75 fills 75 of them.
            int width = (int)(100f * player.WeaponChargeMax);
            hudArea = new Rectangle((int)position.X, (int)position.Y, width, 24);
            Rectangle rectBar = hudArea;
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 80f / 255f, 0f, scale));

            width = (int)(100f * player.WeaponCharge);
            hudArea = new Rectangle((int)position.X, (int)position.Y, width, 24);
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 1f, 0f, scale));

            // A quantity of "---" draws an 8 rotated a quarter turn about its centre in the middle
            // of the bar, in place of a number. It uses the same alpha rules as DrawString.
            if (player.PrimaryQuantityValue.Value == "---")
            {
                float altAlpha = windowTextAlpha;
                if (IgnoreAlpha)
                {
                    altAlpha = 1f;
                }
                size = arial14.MeasureString("8");
                offset = new Vector2(size.X / 2, size.Y / 2);
                position = new Vector2(rectBar.Left + rectBar.Width / 2 - 2, rectBar.Top + rectBar.Height / 2);
                fSprites.DrawString(arial14, "8", position + Constants.TextShadowOffset, new Color(0, 0, 0, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
                fSprites.DrawString(arial14, "8", position, new Color(1f, 1f, 1f, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
            }
            else
            {
                // A null quantity uses a 10x10 placeholder size; WriteAt then draws nothing,
                // because Write returns early on null.
                if (player.PrimaryQuantityValue.Value != null)
                {
                    size = arial14.MeasureString(player.PrimaryQuantityValue.Value);
                }
                else
                {
                    size = new Vector2(10, 10);
                }
                
                position = new Vector2(rectBar.Left + rectBar.Width / 2 - (size.X / 2), rectBar.Top + rectBar.Height / 2 - (size.Y / 2f));
                position.Y += 1;
                WriteAt(position, player.PrimaryQuantityValue.Value);
            }
            
            offset = new Vector2(27, 66);
            position = new Vector2(targetPosition.X + offset.X, targetPosition.Y + offset.Y + 40);
            hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);
            if (player.InventoryManager.ActiveSecondary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActiveSecondary.PowerupType);
                if (powerupType != null)
                {                                        
                    size = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1f, 1f, 1f, scale), 0f, size, SpriteEffects.None, 0f);
                }

                if (player.SecondaryQuantityValue.StringValue != null)
                {
                    position = new Vector2(hudArea.Left + 20, position.Y - 16);
                    WriteAt(position, player.SecondaryQuantityValue.StringValue);
                }
            }

            // Resets the extra text multiplier so later text is not dimmed by this panel's
            // setting.
            windowTextAlpha2 = 1f;
        }

        /// <summary>
        /// Draws player 1's panel in the top-right corner. The content matches the top-left panel,
        /// with the text, icons and bars mirrored to align against the panel's right edge.
        /// </summary>
        private void DrawTopRightHud(Player player)
        {
            Vector2 position, size, offset;
            SpriteDefinition powerupType;

            float scale = 1;
            // The panel is scaled about the top-right anchor. Example: screen width 1280,
            // bottomRight.X 1212 and topLeft.Y 40 at 0.5 give X 990 after the extra 8-pixel shift,
            // and Y 20.
            Vector2 targetPosition = new Vector2(bottomRight.X - maxHudWidth, topLeft.Y);
            Vector2 point = new Vector2(Constants.ScreenSize.X - maxHudWidth, 0);
            position = targetPosition - point;
            position *= Globals.GameOwner.Preferences.HudPosition;
            targetPosition = position + point;
            targetPosition.X = (int)targetPosition.X;
            targetPosition.Y = (int)targetPosition.Y;
            targetPosition.X = targetPosition.X - 8;
            SpriteDefinition hudTopRight = Globals.SpriteSheet[@"PlayerHudTopRight"];
            fSprites.Draw(Globals.SpriteSheet.Texture, targetPosition, hudTopRight.Bounds, new Color(1f, 1f, 1f, player.PlayerHudAlpha));

            // From here on, targetPosition.X is the panel's right edge, which all mirrored offsets
            // are measured from.
            targetPosition.X = targetPosition.X + maxHudWidth;
            SetCurrentFont(arial14);
            
            string playerName = player.PlayerNameValue.Value;
            size = arial14.MeasureString(playerName);
            float fontScale = GetFontScale(arial14, playerName, 210);            
            position = new Vector2((targetPosition.X - 10) - (size.X * fontScale), targetPosition.Y + 26 - ((size.Y * fontScale) / 2));
            DrawString(arial14, playerName, position, fontScale);
            
            offset = new Vector2(-18, 66);
            position = new Vector2(targetPosition.X + offset.X, targetPosition.Y + offset.Y);
            Rectangle hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);

            if (player.InventoryManager.ActivePrimary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActivePrimary.PowerupType);
                if (powerupType != null)
                {
                    offset = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1f, 1f, 1f, scale), 0f, offset, SpriteEffects.None, 0f);
                }
            }
            
            // The bar is right-aligned, ending 20 pixels left of the icon corner. Example: an icon
            // corner at 1170 with a maximum of 1.5 spans 1000 to 1150, and a charge of 0.6 fills
            // 1090 to 1150.
            position = new Vector2(hudArea.Left - 20 - (100f * player.WeaponChargeMax), position.Y - 12);
            int width = (int)(100f * player.WeaponChargeMax);
            hudArea = new Rectangle((int)(position.X + (100f * player.WeaponChargeMax) - width), (int)position.Y, width, 24);
            Rectangle rectBar = hudArea;
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 80f / 255f, 0f, scale));
            
            width = (int)(100f * player.WeaponCharge);
            hudArea = new Rectangle((int)(position.X + (100f * player.WeaponChargeMax) - width), (int)position.Y, width, 24);
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 1f, 0f, scale));

            if (player.PrimaryQuantityValue.Value == "---")
            {
                float altAlpha = windowTextAlpha;
                if (IgnoreAlpha)
                {
                    altAlpha = 1f;
                }
                size = arial14.MeasureString("8");
                offset = new Vector2(size.X / 2, size.Y / 2);
                position = new Vector2(rectBar.Left + rectBar.Width / 2 - 2, rectBar.Top + rectBar.Height / 2);
                fSprites.DrawString(arial14, "8", position + Constants.TextShadowOffset, new Color(0, 0, 0, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
                fSprites.DrawString(arial14, "8", position, new Color(1, 1, 1, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
            }
            else
            {
                if (player.PrimaryQuantityValue.Value != null)
                {
                    size = arial14.MeasureString(player.PrimaryQuantityValue.Value);
                }
                else
                {
                    size = new Vector2(10, 10);
                }
                
                position = new Vector2(rectBar.Left + rectBar.Width / 2 - (size.X / 2), rectBar.Top + rectBar.Height / 2 - (size.Y / 2));
                position.Y += 1;
                WriteAt(position, player.PrimaryQuantityValue.Value);
            }
            
            offset = new Vector2(-18, 66);
            position = new Vector2(targetPosition.X + offset.X, targetPosition.Y + offset.Y + 40);
            hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);
            if (player.InventoryManager.ActiveSecondary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActiveSecondary.PowerupType);
                if (powerupType != null)
                {                   
                    offset = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1, 1, 1, scale), 0f, offset, SpriteEffects.None, 0f);                    
                }

                if (player.SecondaryQuantityValue.StringValue != null)
                {
                    size = arial14.MeasureString(player.SecondaryQuantityValue.StringValue);
                    position = new Vector2(hudArea.Left - 20 - size.X, position.Y - 16);
                    WriteAt(position, player.SecondaryQuantityValue.StringValue);
                }
            }

            windowTextAlpha2 = 1f;
        }

        /// <summary>
        /// Draws player 2's panel in the bottom-left corner. The name is at the bottom and the
        /// secondary icon above the primary row.
        /// </summary>
        private void DrawBottomLeftHud(Player player)
        {
            Vector2 position, size, offset;
            SpriteDefinition powerupType;

            Vector2 hudOffset = new Vector2(27, 62);
            float scale = 1;
            // The panel is scaled about the bottom-left anchor. Example: screen height 720,
            // bottomRight.Y 680 and topLeft.X 68 at 0.5 give (34,572) after the 8-pixel lift.
            Vector2 targetPosition = new Vector2(topLeft.X, bottomRight.Y - maxHudHeight);
            Vector2 point = new Vector2(0, Constants.ScreenSize.Y - maxHudHeight);
            position = targetPosition - point;
            position *= Globals.GameOwner.Preferences.HudPosition;
            targetPosition = position + point;
            targetPosition.X = (int)targetPosition.X;
            targetPosition.Y = (int)targetPosition.Y;
            targetPosition.Y = targetPosition.Y - 8;
            SpriteDefinition hudBottomLeft = Globals.SpriteSheet[@"PlayerHudBottomLeft"];
            fSprites.Draw(Globals.SpriteSheet.Texture, targetPosition, hudBottomLeft.Bounds, new Color(1f, 1f, 1f, player.PlayerHudAlpha));

            SetCurrentFont(arial14);

            string playerName = player.PlayerNameValue.Value;
            size = arial14.MeasureString(playerName);
            float fontScale = GetFontScale(arial14, playerName, 210);
            position = new Vector2(targetPosition.X + 20, targetPosition.Y + hudOffset.Y + 40 - ((size.Y * fontScale) / 2));
            DrawString(arial14, playerName, position, fontScale);
            
            position = new Vector2(targetPosition.X + hudOffset.X, targetPosition.Y + hudOffset.Y);
            Rectangle hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);

            if (player.InventoryManager.ActivePrimary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActivePrimary.PowerupType);
                if (powerupType != null)
                {                    
                    offset = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1, 1, 1, scale), 0f, offset, SpriteEffects.None, 0f);                    
                }
            }
            
            position = new Vector2(hudArea.Left + 20, position.Y - 12);
            int width = (int)(100f * player.WeaponChargeMax);
            hudArea = new Rectangle((int)position.X, (int)position.Y, width, 24);
            Rectangle rectBar = hudArea;
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 80f / 255f, 0f, scale));

            width = (int)(100f * player.WeaponCharge);
            hudArea = new Rectangle((int)position.X, (int)position.Y, width, 24);
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 1f, 0f, scale));

            if (player.PrimaryQuantityValue.Value == "---")
            {
                float altAlpha = windowTextAlpha;
                if (IgnoreAlpha)
                {
                    altAlpha = 1f;
                }
                size = arial14.MeasureString("8");
                offset = new Vector2(size.X / 2, size.Y / 2);
                position = new Vector2(rectBar.Left + rectBar.Width / 2 - 2, rectBar.Top + rectBar.Height / 2);
                fSprites.DrawString(arial14, "8", position + Constants.TextShadowOffset, new Color(0f, 0f, 0f, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
                fSprites.DrawString(arial14, "8", position, new Color(1, 1, 1, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
            }
            else
            {
                if (player.PrimaryQuantityValue.Value != null)
                {
                    size = arial14.MeasureString(player.PrimaryQuantityValue.Value);
                }
                else
                {
                    size = new Vector2(10, 10);
                }
                
                position = new Vector2(rectBar.Left + rectBar.Width / 2 - (size.X / 2), rectBar.Top + rectBar.Height / 2 - (size.Y / 2));
                position.Y += 1;
                WriteAt(position, player.PrimaryQuantityValue.Value);
            }
            
            // The secondary icon sits 22 pixels below the panel top, above the primary row at 62.
            position = new Vector2(targetPosition.X + hudOffset.X, targetPosition.Y + 22);
            hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);
            if (player.InventoryManager.ActiveSecondary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActiveSecondary.PowerupType);
                if (powerupType != null)
                {                    
                    offset = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1, 1, 1, scale), 0f, offset, SpriteEffects.None, 0f);

                }

                if (player.SecondaryQuantityValue.StringValue != null)
                {
                    position = new Vector2(hudArea.Left + 20, position.Y - 16);
                    WriteAt(position, player.SecondaryQuantityValue.StringValue);
                }
            }

            windowTextAlpha2 = 1f;
        }

        /// <summary>
        /// Draws player 3's panel in the bottom-right corner. It combines the bottom-left vertical
        /// layout with the mirrored right-aligned layout of the top-right panel.
        /// </summary>
        private void DrawBottomRightHud(Player player)
        {
            Vector2 position, size, offset;
            SpriteDefinition powerupType;
            
            float scale = 1;
            // The panel is scaled about the bottom-right anchor and then shifted 8 pixels left and
            // 8 pixels up.
            Vector2 targetPosition = new Vector2(bottomRight.X - maxHudWidth, bottomRight.Y - maxHudHeight);
            Vector2 point = new Vector2(Constants.ScreenSize.X - maxHudWidth, Constants.ScreenSize.Y - maxHudHeight);
            position = targetPosition - point;
            position *= Globals.GameOwner.Preferences.HudPosition;
            targetPosition = position + point;
            targetPosition.X = (int)targetPosition.X;
            targetPosition.Y = (int)targetPosition.Y;
            targetPosition.X = targetPosition.X - 8;
            targetPosition.Y = targetPosition.Y - 8;
            SpriteDefinition hudBottomRight = Globals.SpriteSheet[@"PlayerHudBottomRight"];
            fSprites.Draw(Globals.SpriteSheet.Texture, targetPosition, hudBottomRight.Bounds, new Color(1f, 1f, 1f, player.PlayerHudAlpha));

            targetPosition.X = targetPosition.X + maxHudWidth;
            Vector2 hudOffset = new Vector2(-18, 62);
            SetCurrentFont(arial14);
            
            string playerName = player.PlayerNameValue.Value;
            size = arial14.MeasureString(playerName);
            float fontScale = GetFontScale(arial14, playerName, 210);
            position = new Vector2((targetPosition.X - 10) - (size.X * fontScale), targetPosition.Y + hudOffset.Y + 40 - ((size.Y * fontScale) / 2));
            DrawString(arial14, playerName, position, fontScale);
            
            position = new Vector2(targetPosition.X + hudOffset.X, targetPosition.Y + hudOffset.Y);
            Rectangle hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);

            if (player.InventoryManager.ActivePrimary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActivePrimary.PowerupType);
                if (powerupType != null)
                {
                    offset = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1f, 1f, 1f, scale), 0f, offset, SpriteEffects.None, 0f);
                }
            }
            
            position = new Vector2(hudArea.Left - 20 - (100f * player.WeaponChargeMax), position.Y - 12);
            int width = (int)(100f * player.WeaponChargeMax);
            hudArea = new Rectangle((int)(position.X + (100f * player.WeaponChargeMax) - width), (int)position.Y, width, 24);
            Rectangle rectBar = hudArea;
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 80f / 255f, 0f, scale));
            
            width = (int)(100f * player.WeaponCharge);
            hudArea = new Rectangle((int)(position.X + (100f * player.WeaponChargeMax) - width), (int)position.Y, width, 24);
            fSprites.Draw(Globals.WhiteDotTexture, hudArea, new Color(0f, 1f, 0f, scale));

            if (player.PrimaryQuantityValue.Value == "---")
            {
                float altAlpha = windowTextAlpha;
                if (IgnoreAlpha)
                {
                    altAlpha = 1f;
                }
                size = arial14.MeasureString("8");
                offset = new Vector2(size.X / 2, size.Y / 2);
                position = new Vector2(rectBar.Left + (rectBar.Width / 2) - 2, rectBar.Top + (rectBar.Height / 2));
                fSprites.DrawString(arial14, "8", position + Constants.TextShadowOffset, new Color(0f, 0f, 0f, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
                fSprites.DrawString(arial14, "8", position, new Color(1f, 1f, 1f, altAlpha * windowTextAlpha2), (float)(Math.PI / 2), offset, 1f, SpriteEffects.None, 0f);
            }
            else
            {
                if (player.PrimaryQuantityValue.Value != null)
                {
                    size = arial14.MeasureString(player.PrimaryQuantityValue.Value);
                }
                else
                {
                    size = new Vector2(10, 10);
                }
                
                position = new Vector2(rectBar.Left + rectBar.Width / 2 - (size.X / 2), rectBar.Top + rectBar.Height / 2 - (size.Y / 2));
                position.Y += 1;
                WriteAt(position, player.PrimaryQuantityValue.Value);
            }
            
            position = new Vector2(targetPosition.X + hudOffset.X, targetPosition.Y + 22);
            hudArea = new Rectangle((int)position.X, (int)position.Y, 32, 32);
            if (player.InventoryManager.ActiveSecondary != null)
            {
                powerupType = Tools.GetPowerupTypeTexture(player.InventoryManager.ActiveSecondary.PowerupType);
                if (powerupType != null)
                {                    
                    offset = new Vector2(powerupType.Bounds.Width / 2, powerupType.Bounds.Height / 2);
                    fSprites.Draw(Globals.SpriteSheet.Texture, hudArea, powerupType.Bounds, new Color(1, 1, 1, scale), 0f, offset, SpriteEffects.None, 0f);                    
                }

                if (player.SecondaryQuantityValue.StringValue != null)
                {
                    size = arial14.MeasureString(player.SecondaryQuantityValue.StringValue);
                    position = new Vector2(hudArea.Left - 20 - size.X, position.Y - 16);
                    WriteAt(position, player.SecondaryQuantityValue.StringValue);
                }
            }

            windowTextAlpha2 = 1f;
        }

        /// <summary>
        /// Draws the score panel at the top centre with 0.4 alpha, and the score/wave text centred
        /// in arial20 three pixels below the panel's top. Only Y follows HudPosition. For example,
        /// a topLeft.Y of 40 at 0.5 puts the panel at Y 20.
        /// </summary>
        private void DrawScoreHud()
        {
            SpriteDefinition hudTopMiddle = Globals.SpriteSheet[@"ScoreHud"];
            Vector2 position = new Vector2(Constants.ScreenCenter.X - (hudTopMiddle.Bounds.Width / 2), topLeft.Y);
            Vector2 targetPosition = new Vector2(Constants.ScreenCenter.X - (hudTopMiddle.Bounds.Width / 2), 0);
            position = position - targetPosition;
            float scale;
            if (Globals.GameOwner == null)
            {
                scale = 1;
            }
            else
            {
                scale = Globals.GameOwner.Preferences.HudPosition;
            }
            position *= scale;
            targetPosition = position + targetPosition;
            targetPosition.X = (int)targetPosition.X;
            targetPosition.Y = (int)targetPosition.Y;
            fSprites.Draw(Globals.SpriteSheet.Texture, targetPosition, hudTopMiddle.Bounds, new Color(1f, 1f, 1f, .4f));

            Vector2 valueSize = arial20.MeasureString(scoreWaveValue.StringValue);
            Vector2 point = new Vector2(Constants.ScreenCenter.X - (valueSize.X / 2), targetPosition.Y + 3);
            SetCurrentFont(arial20);
            WriteAt(point, scoreWaveValue.StringValue);
        }   

        /// <summary>
        /// Sets the panel alpha to 0.4 and the text multiplier to 1, then picks the corner from the
        /// player's list index. Indexes past 3 draw nothing, and a player not in the list is
        /// skipped.
        /// </summary>
        private void DrawPlayerHud(Player player)
        {
            int playerIndex = Globals.PlayerManager.Players.IndexOf(player);
            if (playerIndex < 0)
            {
                return;
            }

            player.PlayerHudAlpha = 0.4f;
            windowTextAlpha2 = 1.0f;
            switch (playerIndex)
            {
                case 0:
                    DrawTopLeftHud(player);
                    break;
                case 1:
                    DrawTopRightHud(player);
                    break;
                case 2:
                    DrawBottomLeftHud(player);
                    break;
                case 3:
                    DrawBottomRightHud(player);
                    break;
            }
        }

        private void DrawQuickStartHelp()
        {
            Rectangle bounds = windowShader.Bounds;
            Vector2 center = new Vector2(bounds.Width / 2, bounds.Height / 2);            

            DrawWindow(bounds);
            
            fSprites.Begin();

            Vector2 position = new Vector2(bounds.Location.X + 20, bounds.Location.Y + 80);
            SetCurrentFont(arial16);
            WriteCenter(bounds, 30, "Q U I C K   S T A R T");

            fCaretPosition.X = bounds.Location.X + 20;
            fCaretPosition.Y = bounds.Location.Y + 80;

            // Draw the controller image.
            float scale = 0.8f;
            Texture2D image = ControllerImageFromSet(Globals.ControllingPlayer.Controls.ControllerSet);
            Rectangle rect = CenteredRectangle((int)(image.Width * scale), (int)(image.Height * scale));
            rect.Y = Globals.TitleSafeArea.Top + 60;
            fSprites.Draw(image, rect, null, new Color(Color.White, windowAlpha));

            SetCurrentFont(arial14);
            // Each tip resets X because WriteLine returns the caret to topLeft.X rather than to
            // the tip's indent.
            fCaretPosition.Y = bounds.Bottom - 160;

            fCaretPosition.X = bounds.Left + 16;
            WriteLine(">> Destroy incoming asteroids before they hit and damage your planet.");
            fCaretPosition.X = bounds.Left + 16;
            WriteLine(">> Primary weapons fire from the satellite toward your targeting cursor.");
            fCaretPosition.X = bounds.Left + 16;
            WriteLine(">> If planetary damage reaches your base it's game over.");
            fCaretPosition.X = bounds.Left + 16;
            WriteLine(">> Use the tractor beam to grab powerups.");
            
            DrawString(arial14, "Start", new Vector2(bounds.Left + 790, bounds.Bottom - 45));            
            fSprites.DrawString(controllerFont, "\'", new Vector2(bounds.Left + 746, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);            

            Vector2 size = arial14.MeasureString("Back");
            DrawString(arial14, "Back", new Vector2(bounds.Right - size.X - 16, bounds.Bottom - 45));
            fSprites.DrawString(controllerFont, ")", new Vector2(bounds.Right - size.X - 60, bounds.Bottom - 75), new Color(1f, 1f, 1f, windowAlpha), 0f, Vector2.Zero, .5f, SpriteEffects.None, 0f);
            
            fSprites.End();
        }

        /// <summary>
        /// Sets the blur window's bounds and refreshes its blur for the current game state. The
        /// window screens draw inside windowShader.Bounds, so this needs to run before Draw in
        /// those states. Menu states take their bounds from the menu manager. States with no window
        /// leave the previous bounds unchanged.
        /// </summary>
        public void UpdateBlur()
        {
            const int maxWidth = 1000;

            switch (Globals.State.State)
            {
                case GameState.QuitPrompt:
                case GameState.QuitTutorialPrompt:
                case GameState.RestartPrompt:
                    windowShader.SetBounds(CenteredRectangle(460, 310));
                    windowShader.UpdateBlur();
                    break;

                case GameState.QuickStartHelp:    
                    windowShader.SetBounds(CenteredRectangle(maxWidth, 576));
                    windowShader.UpdateBlur();
                    break;

                case GameState.PlayerJoin:
                case GameState.StartCooperativeGame1:                    
                    windowShader.SetBounds(CenteredRectangle(maxWidth, 576));
                    windowShader.UpdateBlur();
                    break;

                case GameState.SelectControls:
                    windowShader.SetBounds(CenteredRectangle(maxWidth, 576));
                    windowShader.UpdateBlur();
                    break;

                case GameState.SetHudPosition:
                    windowShader.SetBounds(CenteredRectangle(510, 250));
                    windowShader.UpdateBlur();
                    break;
                    
                case GameState.MainMenu:
                case GameState.OptionsMenu:
                case GameState.PauseOptionsMenu:
                case GameState.Paused:
                case GameState.SelectGameMode:
                case GameState.SelectContinueMode:                
                case GameState.StartDifficulty:                
                case GameState.HowToPlayMenu:
                    windowShader.SetBounds(menuManager.GetMenuBounds());   
                    windowShader.UpdateBlur();
                    break;

                case GameState.Loading:
                case GameState.LoadComplete:
                    windowShader.SetBounds(CenteredRectangle(300, 125));
                    windowShader.UpdateBlur();
                    break;

                case GameState.NextWaveWait:
                case GameState.NextWaveStart:
                    windowShader.SetBounds(CenteredRectangle(610, 300));
                    windowShader.UpdateBlur();
                    break;

                case GameState.RestartSplash:
                    windowShader.SetBounds(CenteredRectangle(400, 300));
                    windowShader.UpdateBlur();
                    break;

                case GameState.NoPurchaseAllowed:
                    windowShader.SetBounds(CenteredRectangle(400, 300));
                    windowShader.UpdateBlur();
                    break;

                case GameState.Disconnect:
                    windowShader.SetBounds(CenteredRectangle(620, 250));
                    windowShader.UpdateBlur();
                    break;

                case GameState.HelpDisplay:
                    windowShader.SetBounds(CenteredRectangle(1000, 576));
                    windowShader.UpdateBlur();
                    break;

                case GameState.HighScoreDisplay:
                    windowShader.SetBounds(CenteredRectangle(800, 576));
                    windowShader.UpdateBlur();
                    break;

                case GameState.ControlsDisplay:
                    windowShader.SetBounds(CenteredRectangle(1000, 576));
                    windowShader.UpdateBlur();
                    break;

                case GameState.TopTenDisplay:
                    windowShader.SetBounds(CenteredRectangle(650, 250));
                    windowShader.UpdateBlur();
                    break;

                case GameState.StartAttractMode:
                case GameState.StartSinglePlayer:
                case GameState.StartCooperative:
                case GameState.StartCooperativeGame2:
                case GameState.StartContinueSingle:
                case GameState.StartContinueSingle2:
                case GameState.StartContinueCooperative:
                case GameState.HighScoreEntry:
                case GameState.HighScoreEntry2:                
                case GameState.Playing:
                case GameState.Resume:
                case GameState.Restart:
                case GameState.WaitEnd:                    
                case GameState.WaveTransitionWait:
                case GameState.WaveTransition:
                case GameState.SplashScreen:
                case GameState.StartLoad:
                case GameState.TutorialWait:
                case GameState.None:                                        
                    break;
            }
        }

        /// <summary>
        /// Draws the tutorial layer. A red warning banner appears during the damage and
        /// planet-destruction steps. It then draws the HUD when the tutorial enables it, the launch
        /// label, and either the tutorial message with its wait prompt or just the wait prompt.
        /// </summary>
        private void DrawTutorial()
        {
            if (Globals.TutorialState.TutorialState == TutorialGameState.AsteroidDamage ||
                Globals.TutorialState.TutorialState == TutorialGameState.DestroyPlanet)
            {                
                Vector2 position;                
                string line = "DO NOT PANIC!  This is only a simulated training exercise.";
                Vector2 size = arial16.MeasureString(line);
                position = new Vector2(Constants.ScreenCenter.X - (size.X / 2), Globals.TitleSafeArea.Top);
                SetCurrentFont(arial16);
                textColor = Color.Red;
                WriteAt(position, line);
                // Restores white at once, so the HUD text drawn next is not red.
                textColor = Color.White;
            }

            if (Globals.TutorialState.DrawHud)
            {                
                DrawScoreHud();
                DrawPlayers();
            }

            if (launchLabel.Visible)
            {
                launchLabel.Draw(fSprites, arial16);
            }

            if (tutorialVisible)
            {
                DrawTutorialMessage();
                DrawTutorialWaitMessage();
            }
            else if (Globals.TutorialState.Waiting)
            {
                DrawTutorialWaitMessage();
            }
        }
       
        /// <summary>
        /// Draws in three passes, each with its own batch handling. The first pass draws the
        /// tutorial layer, the play HUD, the saving notice and the demo prompt at full text alpha.
        /// The second draws the menu window or the window screen for the state; those methods begin
        /// and end their own batches. The last pass stacks the timed labels upward from near the
        /// bottom of the safe area.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            textColor = Color.White;

            fSprites.Begin();
            fCaretPosition.X = topLeft.X;
            fCaretPosition.Y = topLeft.Y;
            SetCurrentFont(arial16);

            // When drawn in the overlay the game doesn't realize the alpha adjustment is about screen transitions.
            IgnoreAlpha = true;

            Vector2 size = new Vector2();
            if (Tools.IsTutorialState())
            {
                DrawTutorial();
            }
            
            if (Tools.IsPlayingState())
            {
                DrawScoreHud();
                DrawPlayers();
                // The launch label is hidden while the player is setting the HUD position, even
                // during play.
                if (launchLabel.Visible && Globals.State.State != GameState.SetHudPosition)
                {
                    launchLabel.Draw(fSprites, arial16);
                }                
            }

            // The notice is placed one arial16 line above the bottom of the safe area while a save
            // is in progress.
            if (Globals.StorageManager.SavingState == SavingState.Saving)
            {
                size = Globals.Arial16.MeasureString("srialfb");
                DrawString(arial16, "Saving - do not turn off the console or remove memory card...", new Vector2(Globals.TitleSafeArea.Left + 10, Globals.TitleSafeArea.Bottom - size.Y));
            }

            if (Globals.AttractModeAuto)
            {
                // Centres the prompt in a 500x30 box 200 pixels below screen centre.
                Rectangle bounds = CenteredRectangle(500, 30);
                bounds.Offset(0, 200);
                WriteCenter(bounds, "Press Start to Exit Demo");
            }
            
            fSprites.End();

            textColor = Color.White;
            // From here on, text follows the window fade again.
            IgnoreAlpha = false;
            GameState state = Globals.State.State;

            if (state == GameState.MainMenu ||
                state == GameState.OptionsMenu ||
                state == GameState.PauseOptionsMenu ||
                state == GameState.Paused ||
                state == GameState.SelectGameMode ||
                state == GameState.SelectContinueMode ||
                state == GameState.StartDifficulty ||
                state == GameState.HowToPlayMenu)
            {
                // The menu window is drawn before the menu, so the menu text lands on the blur.
                // Both use windowAlpha.
                DrawWindow(menuManager.GetMenuBounds());
                menuManager.Draw(gameTime, windowAlpha); 
            }

            // Each screen here manages its own batch, since the first pass has already ended.
            switch (state)
            {
                case GameState.LogoScreen:                    
                    DrawLogoScreen();
                    break;

                case GameState.Loading:
                case GameState.LoadComplete:
                    DrawLoading();
                    break;

                case GameState.RestartSplash:
                    DrawRestartSplash();
                    break;

                case GameState.NoPurchaseAllowed:
                    DrawNoPurchaseAllowed();
                    break;

                case GameState.NextWaveWait:
                case GameState.NextWaveStart:
                    DrawWaveTransition();
                    break;

                case GameState.HighScoreDisplay:
                    DrawHighScores();
                    break;

                case GameState.PlayerJoin:
                case GameState.StartCooperativeGame1:
                    DrawMultiplayerStart();
                    break;

                case GameState.HelpDisplay:
                    DrawHelp();
                    break;

                case GameState.RestartPrompt:
                    DrawRestartPrompt();
                    break;

                case GameState.QuitTutorialPrompt:
                    DrawQuitTutorialPrompt();
                    break;

                case GameState.QuitPrompt:
                    DrawQuitPrompt();
                    break;

                case GameState.SelectControls:
                    DrawSelectControls(true);
                    break;

                case GameState.ControlsDisplay:
                    DrawControllerImage(30, true);
                    break;

                case GameState.Disconnect:
                    DrawDisconnect();
                    break;

                case GameState.TopTenDisplay:
                    DrawTopTen();
                    break;

                case GameState.SetHudPosition:
                    DrawHudPosition();
                    break;

                case GameState.SplashScreen:
                    DrawSplash();
                    break;

                case GameState.WhyBuy:
                    DrawWhyBuy();
                    break;

                case GameState.QuickStartHelp:
                    DrawQuickStartHelp();
                    break;
            }

            textColor = Color.White;
            fSprites.Begin();
            size = arial16.MeasureString("srialfb");
            // Labels start two lines above the bottom of the safe area, or one line above it in
            // trial mode, and each busy label moves the next one up a line. Example: a 25-pixel
            // line and a bottom of 684 put the first label at 634, or 659 in trial mode.
            Vector2 position = new Vector2(Globals.TitleSafeArea.X + 10, Globals.TitleSafeArea.Bottom - size.Y * 2);
            if (Guide.IsTrialMode)
            {
                position.Y += size.Y;
            }
            for (int i = 0; i < 10; i++)
            {
                TimedLabelSprite label = timedLabels[i];
                if (!label.Free)
                {
                    label.Position = position;
                    label.Draw(fSprites, arial16);
                    position.Y -= size.Y;
                }
            }
            fSprites.End();
            
            base.Draw(gameTime);
        }
    }
}
