using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Guardian
{
    /// <summary>
    /// The game host. The constructor and Initialize create the shared objects, SetGameState drives
    /// transitions, Update runs one frame of input and simulation, and Draw composes the frame.
    /// Methods here mostly communicate through Globals and Constants, so a value changed in one
    /// method is read by another in the same frame.
    /// </summary>
    public class GuardianGame : Game
    {
        /// <summary>
        /// Created in the constructor, before Initialize runs. Its preferred back buffer size is
        /// read back in Initialize to set Constants.ScreenSize, so changing the resolution here
        /// changes every layout value derived from it.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Starfield background created in LoadContent. Update flags it for rebuilding whenever the
        /// game is outside playing, tutorial and loading states, and LoadRandomTextures
        /// re-randomizes it at each new wave.
        /// </summary>
        public NebulaBackground nebulaBackground;

        /// <summary>
        /// Snapshots written by PushState and restored by PopState around pauses, disconnects and
        /// prompts. Stack.Pop throws on an empty stack, so every path that reaches PopState (the
        /// Pop state, WaitEnd, QuitGame, TutorialQuit) has to follow a matching PushState.
        /// </summary>
        Stack<GameStateStackItem> stateStack;

        // Drawing stuff
        SpriteBatch spriteBatch = null;
        /// <summary>
        /// Ship frame taken from the sprite sheet in LoadContent and passed to Ship.Draw each
        /// frame; the same "Ship3" entry feeds the break-apart effect in KillShip.
        /// </summary>
        AlvaVio.Sprites.SpriteDefinition shipTexture = null;
        
        // Rendering stuff
        PlanetLibrary.Camera camera = null;
        /// <summary>
        /// 3D planet model drawn behind the sprites. UpdateCameraValues animates its light position
        /// during camera transitions and feeds it the camera matrices on every frame.
        /// </summary>
        PlanetComponentLibrary.EarthPlanet planetModel = null;

        // Highscores
        public Highscores.HighscoreComponent highScoreComponent = null;

        // De-bounce variables
        Highscores.Highscore lastGlobalScore = null;

        // Camera states/variables
        CameraLocation cameraLocation;
        /// <summary>
        /// Location the camera reports once the current transition finishes. UpdateCameraValues
        /// copies it into cameraLocation when the progress value reaches 0 or 1.
        /// </summary>
        CameraLocation cameraTargetLocation;
        /// <summary>
        /// Endpoints blended by Vector3.SmoothStep with cameraTransitionTime as the 0..1 fraction.
        /// The Camera* methods set camera and light endpoints together, so light and camera always
        /// move in step.
        /// </summary>
        Vector3 cameraStartPosition;
        Vector3 cameraEndPosition;
        Vector3 lightStartPosition;
        Vector3 lightEndPosition;
        /// <summary>
        /// Fraction of the transition covered per second; at 0.5 a full move from 0 to 1 takes two
        /// seconds.
        /// </summary>
        float cameraTransitionSpeed;
        /// <summary>
        /// Transition progress: -1 means no transition is running, otherwise a value clamped to
        /// 0..1. Restart and the Camera* methods test it for &lt; 0 to tell an idle camera from one
        /// that is mid-move.
        /// </summary>
        float cameraTransitionTime;
        /// <summary>
        /// CameraToMenu is the only method that uses -1, running the path from its end position
        /// back to its start.
        /// </summary>
        float cameraTransitionDirection;   // -1 for reverse, 1 for forward
        /// <summary>
        /// Seconds since the last ship spawn roll in Update; reset after each one-second roll
        /// whether or not a ship spawned.
        /// </summary>
        float shipSpawnTimer = 0f;
        /// <summary>
        /// Accumulated planet rotation in radians, growing by 4 degrees per second while
        /// Tools.RotatePlanetState holds; it rotates the cloud layer.
        /// </summary>
        float planetAngle = 0f;
        /// <summary>
        /// Set on entering either options menu. SetGameState saves preferences once on the next
        /// transition that actually changes the state, then clears it.
        /// </summary>
        bool savePreferencesOnStateChange = false;
        /// <summary>
        /// Trial flag seen at the last check. Update compares it with Guide.IsTrialMode every
        /// frame; IdentifyGameOwner stores the inverse so the very next frame runs
        /// HandleTrialModeChange for the new owner.
        /// </summary>
        bool lastTrialModeValue;
        /// <summary>
        /// Whether gameplay sprites are drawn. UpdateCameraValues sets it false during camera moves
        /// and true once the camera is idle or has arrived.
        /// </summary>
        bool canShowSprites = false;
        /// <summary>
        /// Set when the guide overlay is up or the window loses focus, so sound effects are resumed
        /// exactly once when Update runs normally again.
        /// </summary>
        bool wasInactive = false;
        /// <summary>
        /// True while a saved cooperative game is being continued; makes CheckForNewPlayer and
        /// StartCooperativeGame2 rebuild players from the save instead of starting fresh.
        /// </summary>
        bool continuingCooperative = false;
        /// <summary>
        /// Raised by the sign-in and sign-out handlers and acted on at the start of the next normal
        /// Update, which moves to RestartSplash and clears it.
        /// </summary>
        bool restartSplash = false;
        /// <summary>
        /// Idle seconds spent on the title screen or main menu. CheckAttractMode starts attract
        /// mode when it reaches Constants.AttractModeDelay, and PlayMenuClick resets it on any menu
        /// input.
        /// </summary>
        float attractModeTimer = 0f;
        /// <summary>
        /// Auto-repeat timer for scrolling the global high score list; -1 means no scroll direction
        /// is held.
        /// </summary>
        float scoreScrollTimer;

        // Used for determining which sprites to ignore in search operations.
        // Reason: If a ship is too close to a target, it will turn back (respond to object
        //         avoidance code) and then proceed straight into a target again.  To determine
        //         which targets it should ignore to prevent this waffling, it needs to be
        //         able to find the targets it is currently turning away from.  So, we'll look
        //         for targets, find one, add the target to this area, then try finding another
        //         with this one left off the list.
        List<Sprite> searchIgnoreSprites;

        /// <summary>
        /// Runs before Initialize: sets device preferences, registers input and gamer services, and
        /// hooks the sign-in and high score events. Nothing here touches the graphics device, which
        /// is created later.
        /// </summary>
        public GuardianGame()
        {
            graphics = new GraphicsDeviceManager(this);
            // 720p back buffer; Initialize derives the screen size, centre and safe areas from
            // these two values.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            // Multisampling is requested here and its sample count is forced to four in
            // PrepareSettings.
            graphics.PreferMultiSampling = true;
            // The 8-bit stencil part of this format is what PreparePlanetStencilBuffer writes to
            // when it masks the planet model.
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

            Content.RootDirectory = "Content";
            // -1 marks no scroll key held, matching the release branch in CheckDialogBoxInput.
            this.scoreScrollTimer = -1f;
            Globals.SavedGameSingleExists = false;
            // -1 means no new entry to highlight in the local, global and cooperative lists.
            // AddHighScore and GlobalHighScoresChanged fill them in, and TopTenDisplay checks them
            // for 0.
            Globals.LastHighScoreIndex = -1;
            Globals.LastGlobalHighScoreIndex = -1;
            Globals.LastCooperativeHighScoreIndex = -1;

            // Only sign-in changes on the game owner's pad matter; the handlers just set a flag so
            // the state change happens inside Update.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(GamerSignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(GamerSignedOut);

            // Auto-add the input manager to the game.
            InputManager inputManager = new InputManager(this);
            // Added to Components so base.Update refreshes pad state before any KeyPressed query
            // in the same frame; Globals exposes it to the managers.
            Components.Add(inputManager);
            Globals.InputManager = inputManager;

            stateStack = new Stack<GameStateStackItem>();
            searchIgnoreSprites = new List<Sprite>();

            graphics.PreparingDeviceSettings +=
                new EventHandler<PreparingDeviceSettingsEventArgs>(PrepareSettings);

            // Not added to Components: Update calls its Update by hand and skips it while logo
            // states are shown.
            Globals.GamerServices = new GamerServicesComponent(this);
            Globals.GamerServices.Initialize();

            // High score service under the game's name. It is only updated once storage reports
            // Loaded, and its HighscoresChanged event feeds GlobalHighScoresChanged.
            highScoreComponent = new Highscores.HighscoreComponent(
                this, null, "Guardian");
            highScoreComponent.Initialize();
            highScoreComponent.HighscoresChanged +=
                new Highscores.HighscoresChanged(GlobalHighScoresChanged);

        }

        /// <summary>
        /// Called when the shared high score table changes. Looks up where the last submitted
        /// single-player score now sits; positions 50 and beyond are treated as not listed, so
        /// index 49 is kept and 50 becomes -1.
        /// </summary>
        private void GlobalHighScoresChanged(
            Highscores.HighscoreComponent sender,
            Highscores.Highscore highestScore)
        {
            // Cached high score text is dropped so the next high score screen rebuilds from the
            // new data.
            Globals.UserInterfaceManager.ClearHighScoreCache();
            Globals.LastGlobalHighScoreIndex =
                Highscores.HighscoreComponent.Global.GetGlobalScoreIndex(lastGlobalScore);
            if (Globals.LastGlobalHighScoreIndex >= 50)
            {
                Globals.LastGlobalHighScoreIndex = -1;
            }
        }

        /// <summary>
        /// A sign-in on the owner's pad forces a return to the restart splash. Events arriving
        /// before an owner with a set index exists are ignored.
        /// </summary>
        private void GamerSignedIn(object sender, SignedInEventArgs e)
        {
            if (Globals.GameOwner == null) return;
            if (!Globals.GameOwner.IndexSet) return;
            if (e.Gamer.PlayerIndex == Globals.GameOwner.Index)
            {
                restartSplash = true;
            }
        }

        /// <summary>
        /// Mirror of GamerSignedIn: a sign-out on the owner's pad also raises the restart flag.
        /// </summary>
        private void GamerSignedOut(object sender, SignedOutEventArgs e)
        {
            if (Globals.GameOwner == null) return;
            if (!Globals.GameOwner.IndexSet) return;
            if (e.Gamer.PlayerIndex == Globals.GameOwner.Index)
            {
                restartSplash = true;
            }
        }

        /// <summary>
        /// Overrides the multisample type to four samples each time the device settings are
        /// prepared; LoadContent copies whatever the back buffer ends up with into the main render
        /// target.
        /// </summary>
        private void PrepareSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters
                .MultiSampleType = MultiSampleType.FourSamples;
        }

        /// <summary>
        /// Builds every global object, runs base.Initialize (which in XNA also calls LoadContent),
        /// initializes the managers, positions the camera and enters the first state. Managers are
        /// constructed before base.Initialize because LoadContent assigns their
        /// ExternalSpriteBatch.
        /// </summary>
        protected override void Initialize()
        {
            // With the 1280x720 preference ScreenSize is (1280,720) and ScreenCenter (640,360);
            // the planet sits at the centre.
            Constants.ScreenSize = new Vector2(graphics.PreferredBackBufferWidth,
                graphics.PreferredBackBufferHeight);
            Constants.ScreenCenter = new Vector2(Constants.ScreenSize.X / 2f,
                Constants.ScreenSize.Y / 2f);
            Constants.PlanetPosition = Constants.ScreenCenter;

            Globals.Game = this;

            int windowWidth = (int)Constants.ScreenSize.X;
            int windowHeight = (int)Constants.ScreenSize.Y;
            // Title-safe area is the central 80%: origin (128,72), size 1024x576 at 720p. The
            // action-safe area below is the central 90%: origin (64,36), size 1152x648.
            Globals.TitleSafeArea = new Rectangle((int)(windowWidth * 0.1f),
                (int)(windowHeight * 0.1f), (int)(windowWidth * 0.80f),
                (int)(windowHeight * 0.80f));
            Globals.ActionSafeArea = new Rectangle((int)(windowWidth * 0.05f),
                (int)(windowHeight * 0.05f), (int)(windowWidth * 0.90f),
                (int)(windowHeight * 0.90f));
            // 32 pixels inside the title-safe left edge and 39% down the screen: (160, 280.8) at
            // 720p.
            Globals.InventoryPosition = new Vector2(Globals.TitleSafeArea.Left + 32,
                Constants.ScreenSize.Y * 0.39f);

            // Eight lists: the four difficulties for single-player games, then the same four for
            // cooperative games.
            Globals.HighScoresEasy = new List<HighScore>();
            Globals.HighScoresNormal = new List<HighScore>();
            Globals.HighScoresHard = new List<HighScore>();
            Globals.HighScoresLegendary = new List<HighScore>();
            Globals.HighScoresCooperativeEasy = new List<HighScore>();
            Globals.HighScoresCooperativeNormal = new List<HighScore>();
            Globals.HighScoresCooperativeHard = new List<HighScore>();
            Globals.HighScoresCooperativeLegendary = new List<HighScore>();

            // Normal is the default until a difficulty state sets it through
            // Tools.DifficultyFromGameState.
            Globals.State = new GameStateData();
            Globals.State.Difficulty = GameDifficulty.Normal;
            Globals.TutorialState = new TutorialStateData();
            Globals.TutorialData = new Tutorial();

            // Managers exist before base.Initialize so that LoadContent, which runs inside it, can
            // assign their sprite batch and load their content.
            Globals.Planet = new PlanetSprite();
            Globals.Satellite = new SatelliteSprite(this);
            Globals.PlayerManager = new PlayerManager(this);
            Globals.AsteroidManager = new AsteroidManager(this);
            Globals.ProjectileManager = new ProjectileManager(this);
            Globals.TractorBeamManager = new TractorBeamManager(this);
            Globals.PowerupManager = new PowerupManager(this);
            Globals.UserInterfaceManager = new UserInterfaceManager(this);
            Globals.SoundManager = new SoundManager(this);
            Globals.StorageManager = new StorageManager();
            Globals.ExplosionManager = new ExplosionManager(this);
            Globals.ScoreSpriteManager = new ScoreSpriteManager(this);
            Globals.SpriteExploderManager = new SpriteExploderManager(this);
            // One ship instance reused for every spawn; Free marks it inactive until SpawnShip
            // initializes it.
            Globals.Ship = new ShipSprite();
            Globals.Ship.Free = true;

            IGraphicsDeviceManager graphicsDeviceManager
                = (IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager));

            // Game components (the input manager) initialize here and LoadContent runs, so the
            // Initialize calls that follow see already-loaded content.
            base.Initialize();
            Globals.Planet.Initialize();
            Globals.Satellite.Initialize();
            Globals.AsteroidManager.Initialize();
            Globals.ProjectileManager.Initialize();
            Globals.TractorBeamManager.Initialize();
            Globals.PowerupManager.Initialize();
            Globals.UserInterfaceManager.Initialize();
            Globals.SoundManager.Initialize();
            Globals.StorageManager.Initialize();
            Globals.ExplosionManager.Initialize();
            Globals.ScoreSpriteManager.Initialize();
            Globals.SpriteExploderManager.Initialize();
            Globals.PlayerManager.Initialize();

            // The far clip of 500 lies beyond the farthest camera position used by the
            // transitions, z 260.
            camera = new PlanetLibrary.Camera(this);
            camera.fViewport = GraphicsDevice.Viewport;
            camera.NearClip = 19.1f;
            camera.FarClip = 500f;
            camera.Initialize();
            camera.AcceptInput = true;
            camera.UpdateCamera(0f);
            camera.LookAt(Vector3.Zero);
            // Starting position equals the start point of the transition paths, which is where a
            // reverse CameraToMenu move ends.
            camera.fLocalPosition = new Vector3(-20f, 0f, 60f);

            // CameraToMenu stores the menu endpoints; because cameraTransitionTime still holds its
            // default 0 it would leave a reverse move pending, so the next lines cancel it: -1
            // marks no transition and the camera simply stays at (-20,0,60).
            CameraToMenu();
            cameraLocation = CameraLocation.Menu;
            cameraTransitionTime = -1f;
            cameraTransitionDirection = 1f;
            cameraTransitionSpeed = 0.5f;

            // Light starts at (-9000,0,-9000), the start light position of the transitions, so the
            // first move begins without a jump.
            planetModel = new PlanetComponentLibrary.EarthPlanet(this);
            planetModel.Initialize();
            planetModel.SetLightPosition(new Vector3(-9000f, 0f, -9000f));

            // First state: logo music plays and LogoScreen follows after one second.
            SetGameState(GameState.StartLogoScreen);
        }

        /// <summary>
        /// Creates GPU resources: the off-screen target, the background, the sprite sheet,
        /// textures, the shared SpriteBatch and the two shader effects. Runs inside
        /// base.Initialize, before the managers' own Initialize calls.
        /// </summary>
        protected override void LoadContent()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;

            // Same size, format and multisampling as the back buffer, so the scene drawn into it
            // can be handed to the shaders and the UI blur as a texture without scaling.
            Globals.MainRenderTarget = new RenderTarget2D(
                GraphicsDevice, width, height, 1, format, pp.MultiSampleType,
                pp.MultiSampleQuality);

            nebulaBackground = new NebulaBackground(this);
            nebulaBackground.Initialize();
            nebulaBackground.LoadContent();
            nebulaBackground.RandomizeBackground();

            LoadRandomTextures();

            // One sprite sheet, described by XML and backed by a single texture, serves lookups by
            // name throughout the game.
            Globals.SpriteSheet = new AlvaVio.Sprites.SpriteSheet();
            Globals.SpriteSheet.Load(Content,
                "Content/Sprites/SpriteSheet.xml", "Sprites/SpriteSheet");
            // Appended in the order green, blue, yellow, red; anything indexing
            // Globals.TargetTexture relies on that order.
            Globals.TargetTexture.Add(Globals.SpriteSheet["TargetGreen"]);
            Globals.TargetTexture.Add(Globals.SpriteSheet["TargetBlue"]);
            Globals.TargetTexture.Add(Globals.SpriteSheet["TargetYellow"]);
            Globals.TargetTexture.Add(Globals.SpriteSheet["TargetRed"]);

            shipTexture = Globals.SpriteSheet["Ship3"];
            Globals.Planet.PlanetTexture = Content.Load<Texture2D>(@"Textures\Planet1");
            Globals.Planet.TutorialPlanetTexture = Content.Load<Texture2D>(@"Textures\TutorialPlanet");

            // Shared by the managers below and by Draw, which opens Begin/End around the calls
            // that draw into it.
            spriteBatch = new SpriteBatch(this.GraphicsDevice);

            Globals.ExplosionManager.ExternalSpriteBatch = spriteBatch;
            Globals.ScoreSpriteManager.ExternalSpriteBatch = spriteBatch;
            Globals.SpriteExploderManager.ExternalSpriteBatch = spriteBatch;
            Globals.ProjectileManager.ExternalSpriteBatch = spriteBatch;
            Globals.TractorBeamManager.ExternalSpriteBatch = spriteBatch;
            Globals.PowerupManager.ExternalSpriteBatch = spriteBatch;
            Globals.AsteroidManager.ExternalSpriteBatch = spriteBatch;
            Globals.Satellite.ExternalSpriteBatch = spriteBatch;
            Globals.PlayerManager.ExternalSpriteBatch = spriteBatch;

            Globals.Planet.LoadContent();
            Globals.SoundManager.LoadContent();
            Globals.PlayerManager.LoadContent();

            // Load a single white dot texture
            Color[] white = new Color[] { Color.White };

            // 1x1 white texture; Draw stretches it across the screen for the fade overlay.
            Globals.WhiteDotTexture = new Texture2D(GraphicsDevice, 1, 1, 1,
                TextureUsage.None, SurfaceFormat.Color);
            Globals.WhiteDotTexture.SetData(white);

            // Both shaders post-process MainRenderTarget in Draw; BigGunShader also supplies
            // InsideRadius for the collision tests.
            Globals.ShockwaveShader = new ShockwaveShader(this);
            Globals.ShockwaveShader.Initialize();
            Globals.ShockwaveShader.LoadContent();

            Globals.BigGunShader = new BigGunShader(this);
            Globals.BigGunShader.Initialize();
            Globals.BigGunShader.LoadContent();
        }

        protected override void UnloadContent()
        {
        }

        protected override void OnExiting(Object sender, EventArgs args)
        {
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Re-rolls the nebula backdrop; StartNextWave calls it at every new wave.
        /// </summary>
        private void LoadRandomTextures()
        {
            nebulaBackground.RandomizeBackground();
        }

        /// <summary>
        /// Queues one delayed transition; a later call replaces an earlier one.
        /// CheckScheduledStateChange adds frame time to ScheduledElapsed and calls SetGameState
        /// once it reaches Delay, so a Delay of 0 fires on the next unpaused frame. Since
        /// SetGameState clears ScheduledState before its switch, a schedule made inside that switch
        /// survives, while one made before a later SetGameState is cancelled.
        /// </summary>
        public void ScheduleGameState(GameState state, float Delay)
        {
            Globals.State.ScheduledState = state;
            Globals.State.ScheduledDelay = Delay;
            Globals.State.ScheduledElapsed = 0f;
        }

        /// <summary>
        /// Saves the current and previous state plus any pending schedule, including time already
        /// elapsed, so a pause or prompt can be undone with PopState and the countdown resumes
        /// where it stopped.
        /// </summary>
        public void PushState()
        {
            GameStateStackItem item = new GameStateStackItem();
            item.State = Globals.State.State;
            item.LastState = Globals.State.LastState;
            item.ScheduledState = Globals.State.ScheduledState;
            item.ScheduledDelay = Globals.State.ScheduledDelay;
            item.ScheduledElapsed = Globals.State.ScheduledElapsed;
            stateStack.Push(item);
        }

        /// <summary>
        /// Restores the top snapshot and throws if nothing was pushed. It runs no entry actions
        /// itself; SetGameState(Pop) runs them afterwards for the restored state.
        /// </summary>
        public void PopState()
        {
            GameStateStackItem item = stateStack.Pop();
            Globals.State.State = item.State;
            Globals.State.LastState = item.LastState;
            Globals.State.ScheduledState = item.ScheduledState;
            Globals.State.ScheduledDelay = item.ScheduledDelay;
            Globals.State.ScheduledElapsed = item.ScheduledElapsed;
        }

        /// <summary>
        /// Moves to the menu view by running the shared path in reverse: progress falls from 1 to
        /// 0, so the camera goes from (0,0,260) to (-20,0,60) and the light swings back to
        /// (-9000,0,-9000). If a move is already under way its progress is kept, so a move at 0.5
        /// reverses from 0.5 instead of jumping.
        /// </summary>
        public void CameraToMenu()
        {
            cameraTargetLocation = CameraLocation.Menu;
            cameraLocation = CameraLocation.Transition;
            if (cameraTransitionTime < 0f)
            {
                cameraTransitionTime = 1f;
            }
            cameraTransitionDirection = -1f;
            cameraStartPosition = new Vector3(-20f, 0f, 60f);
            cameraEndPosition = new Vector3(0f, 0f, 260f);
            lightStartPosition = new Vector3(-9000f, 0f, -9000f);
            lightEndPosition = new Vector3(0f, 0f, -9000f);
        }

        /// <summary>
        /// Forward move from the centred view at z 125 out to the play view at z 260; progress runs
        /// from 0 to 1.
        /// </summary>
        public void CameraFromCenterToPlay()
        {
            cameraTargetLocation = CameraLocation.Play;
            cameraLocation = CameraLocation.Transition;
            if (cameraTransitionTime < 0f)
            {
                cameraTransitionTime = 0f;
            }
            cameraTransitionDirection = 1f;
            cameraStartPosition = new Vector3(0f, 0f, 125f);
            cameraEndPosition = new Vector3(0f, 0f, 260f);
            lightStartPosition = new Vector3(-9000f, 0f, -9000f);
            lightEndPosition = new Vector3(0f, 0f, -9000f);
        }

        /// <summary>
        /// Forward move from the menu view to the play view, the same endpoints CameraToMenu walks
        /// backwards; the light moves from (-9000,0,-9000) to (0,0,-9000).
        /// </summary>
        public void CameraToPlay()
        {
            cameraTargetLocation = CameraLocation.Play;
            cameraLocation = CameraLocation.Transition;
            if (cameraTransitionTime < 0f)
            {
                cameraTransitionTime = 0f;
            }
            cameraTransitionDirection = 1f;
            cameraStartPosition = new Vector3(-20f, 0f, 60f);
            cameraEndPosition = new Vector3(0f, 0f, 260f);
            lightStartPosition = new Vector3(-9000f, 0f, -9000f);
            lightEndPosition = new Vector3(0f, 0f, -9000f);
        }

        /// <summary>
        /// Forward move from the menu view to the centred view at z 125 with the light held still;
        /// StartTutorial uses it.
        /// </summary>
        public void CameraToCenter()
        {
            cameraTargetLocation = CameraLocation.Center;
            cameraLocation = CameraLocation.Transition;
            if (cameraTransitionTime < 0f)
            {
                cameraTransitionTime = 0f;
            }
            cameraTransitionDirection = 1f;
            cameraStartPosition = new Vector3(-20f, 0f, 60f);
            cameraEndPosition = new Vector3(0f, 0f, 125f);
            lightStartPosition = new Vector3(-9000f, 0f, -9000f);
            lightEndPosition = new Vector3(-9000f, 0f, -9000f);
        }

        /// <summary>
        /// Loads per-difficulty tuning into Constants, then scales it. Every game gets 90% of the
        /// asteroid speed growth, wave size and starting speed. With more than one player the
        /// factor becomes 1.10 + 0.05 × MaxPlayers; StartCooperative sets MaxPlayers to 4 before
        /// this runs, giving 1.30. Normal cooperative: 30 asteroids becomes round(27 × 1.3) = 35
        /// per wave, interval 2.5 becomes 3.25 s, top speed 28 becomes 36.4.
        /// </summary>
        private void ChangeDifficultyValues()
        {
            switch (Globals.State.Difficulty)
            {
                case GameDifficulty.Easy:
                    Constants.BonusAsteroidChance = 0f;
                    Constants.AsteroidEarliestBonusTime = 90f;
                    Constants.LargeAsteroidChance = 2f;
                    Constants.AsteroidSpeedMultiplier = 1.06f;
                    Constants.AsteroidInterval = 3f;
                    Constants.MaxAsteroidSpeed = 25f;
                    Constants.SatelliteOrbitSpeed = 60f;
                    Constants.AsteroidsPerWave = 24;
                    Constants.ShipChance = 2f;
                    Constants.ShipMaxPerWave = 3;
                    Constants.ShipEarliestSpawnTime = 120f;
                    Constants.ShipFireIntervalMultiplier = 0.985f;
                    Constants.InitialAsteroidSpeed = 10f;
                    break;
                case GameDifficulty.Normal:
                    Constants.BonusAsteroidChance = 10f;
                    Constants.AsteroidEarliestBonusTime = 90f;
                    Constants.LargeAsteroidChance = 5f;
                    Constants.AsteroidSpeedMultiplier = 1.07f;
                    Constants.AsteroidInterval = 2.5f;
                    Constants.MaxAsteroidSpeed = 28f;
                    Constants.SatelliteOrbitSpeed = 60f;
                    Constants.AsteroidsPerWave = 30;
                    Constants.ShipChance = 2f;
                    Constants.ShipMaxPerWave = 4;
                    Constants.ShipEarliestSpawnTime = 30f;
                    Constants.ShipFireIntervalMultiplier = 0.925f;
                    Constants.InitialAsteroidSpeed = 10f;
                    break;
                case GameDifficulty.Hard:
                    Constants.BonusAsteroidChance = 15f;
                    Constants.AsteroidEarliestBonusTime = 20f;
                    Constants.LargeAsteroidChance = 8f;
                    Constants.AsteroidSpeedMultiplier = 1.1f;
                    Constants.AsteroidInterval = 2.25f;
                    Constants.MaxAsteroidSpeed = 30f;
                    Constants.SatelliteOrbitSpeed = 65f;
                    Constants.AsteroidsPerWave = 35;
                    Constants.ShipChance = 3f;
                    Constants.ShipMaxPerWave = 5;
                    Constants.ShipEarliestSpawnTime = 30f;
                    Constants.ShipFireIntervalMultiplier = 0.925f;
                    Constants.InitialAsteroidSpeed = 12f;
                    break;
                case GameDifficulty.Legendary:
                    Constants.BonusAsteroidChance = 20f;
                    Constants.AsteroidEarliestBonusTime = 5f;
                    Constants.LargeAsteroidChance = 11f;
                    Constants.AsteroidSpeedMultiplier = 1.13f;
                    Constants.AsteroidInterval = 2f;
                    Constants.MaxAsteroidSpeed = 35f;
                    Constants.SatelliteOrbitSpeed = 70f;
                    Constants.AsteroidsPerWave = 40;
                    Constants.ShipChance = 5f;
                    Constants.ShipMaxPerWave = 6;
                    Constants.ShipEarliestSpawnTime = 30f;
                    Constants.ShipFireIntervalMultiplier = 0.925f;
                    Constants.InitialAsteroidSpeed = 14f;
                    break;
            }

            // Make things easier by default
            float percent = 0.9f;
            // This pass applies to single player too. It puts the per-wave speed multiplier below
            // 1 on Easy, Normal and Hard (Normal: 1.07 × 0.9 = 0.963), so StartNextWave lowers
            // asteroid speed slightly each wave in those modes; Legendary stays above 1 at about
            // 1.017.
            Constants.AsteroidSpeedMultiplier *= percent;
            Constants.AsteroidsPerWave = (int)Math.Round(Constants.AsteroidsPerWave * percent, 0);
            Constants.InitialAsteroidSpeed *= percent;

            if (Globals.MaxPlayers > 1)
            {
                // Applied after the 90% pass, so both factors combine: the Normal cooperative
                // speed multiplier is 0.963 × 1.30 ≈ 1.25. AsteroidInterval also grows by the
                // factor, spacing spawns further apart, while chances, speeds and counts rise.
                percent = 1.10f + (0.05f * Globals.MaxPlayers);
                Constants.BonusAsteroidChance *= percent;
                Constants.LargeAsteroidChance *= percent;
                Constants.AsteroidSpeedMultiplier *= percent;
                Constants.AsteroidInterval *= percent;
                Constants.MaxAsteroidSpeed *= percent;
                Constants.AsteroidsPerWave =
                    (int)Math.Round(Constants.AsteroidsPerWave * percent, 0);
                Constants.ShipChance *= percent;
                Constants.InitialAsteroidSpeed *= percent;
            }
        }

        /// <summary>
        /// Central state machine. Some requested states are handled as commands and return before
        /// the state changes (UnlockGame, TutorialQuit, QuitGame, RestartSavedGame,
        /// RestartSavedCooperativeGame). Otherwise it records the new state or pops a saved one,
        /// optionally saves preferences, then runs the entry actions for the resulting state. Many
        /// entries recurse to chain into a follow-on state or schedule one.
        /// </summary>
        public void SetGameState(GameState state)
        {
            // Set when the state came from the stack, so the Tutorial entry knows it is resuming
            // and must not restart the current tutorial step.
            bool popState = false;

            // Opening the store: a no-op while the guide is already up or no controlling player
            // with a known pad exists. If unlocking is not allowed, the current state is pushed
            // and NoPurchaseAllowed shown; pressing A there pops back.
            if (state == GameState.UnlockGame)
            {
                if (Guide.IsVisible) return;
                if (Globals.ControllingPlayer == null) return;
                if (!Globals.ControllingPlayer.IndexSet) return;
                if (!Globals.AllowUnlock)
                {
                    PushState();
                    SetGameState(GameState.NoPurchaseAllowed);
                    return;
                }
                // ShowMarketplace can throw, so a failure becomes an on-screen message and the
                // state stays as it was.
                try
                {
                    Guide.ShowMarketplace(Globals.ControllingPlayer.Index);
                }
                catch
                {
                    Globals.UserInterfaceManager.ShowTimedLabel(
                        "Unable to display the marketplace");
                }
                return;
            }

            // Leaving the tutorial from its quit prompt: the camera heads back to the menu,
            // PopState drops the snapshot pushed when the game paused, and the How To Play menu
            // becomes the new state.
            if (state == GameState.TutorialQuit)
            {
                CameraToMenu();
                PopState();
                Globals.PlayerManager.RemovePlayers();
                SetGameState(GameState.HowToPlayMenu);
                return;
            }

            // Quitting a game in progress: same stack handling as TutorialQuit, plus stopping
            // sounds and starting a save before returning to the main menu.
            if (state == GameState.QuitGame)
            {
                Globals.SoundManager.StopEffects();
                CameraToMenu();
                PopState();
                Globals.StorageManager.BeginSaveData(
                    false, false, true, false, false);
                SetGameState(GameState.MainMenu);
                return;
            }

            // Continuing a saved single game: players are updated once, the current state is
            // pushed and the game opens paused, so resuming (Resume, Wait, WaitEnd, Pop) restores
            // the pushed state. Sprites stay hidden until UpdateCameraValues next recomputes
            // canShowSprites.
            if (state == GameState.RestartSavedGame)
            {
                Globals.PlayerManager.Update(Globals.GameTime);
                PushState();
                SetGameState(GameState.Paused);
                canShowSprites = false;
                return;
            }

            // Cooperative variant of the above; it also clears continuingCooperative, since
            // StartCooperativeGame2 has already matched the saved players.
            if (state == GameState.RestartSavedCooperativeGame)
            {
                Globals.PlayerManager.Update(Globals.GameTime);
                PushState();
                SetGameState(GameState.Paused);
                canShowSprites = false;
                continuingCooperative = false;
                return;
            }

            // Pop restores State and LastState from the snapshot instead of recording a change,
            // and keeps the restored schedule.
            if (state == GameState.Pop)
            {
                PopState();
                popState = true;
            }
            else
            {
                // LastState lets SelectControls and SetHudPosition return with B. Clearing
                // ScheduledState cancels a pending delayed change; schedules set by the case below
                // are written after this and survive.
                Globals.State.LastState = Globals.State.State;
                Globals.State.State = state;
                Globals.State.ScheduledState = GameState.None;
            }

            // Preferences are saved once after leaving an options menu. The flag is set inside the
            // switch below, so entering OptionsMenu does not save; going from OptionsMenu to
            // MainMenu leaves State and LastState different and triggers the save.
            if (savePreferencesOnStateChange &&
                Globals.State.State != Globals.State.LastState)
            {
                savePreferencesOnStateChange = false;
                Globals.StorageManager.BeginSaveData(
                    false, true, false, false, false);
            }

            switch (Globals.State.State)
            {
                // Starts the asynchronous load and shows Loading; Update moves on to LoadComplete
                // when the storage manager reports Loaded or Error.
                case GameState.StartLoad:
                    Globals.StorageManager.BeginLoadData();
                    SetGameState(GameState.Loading);
                    break;
                // Logo sequence: one second later LogoScreen, which waits ten more seconds before
                // LogoTransition. Update jumps straight to LogoTransition as soon as a controller
                // claims the game.
                case GameState.StartLogoScreen:
                    Globals.UserInterfaceManager.ResetScreenAnimation();
                    Globals.SoundManager.PlayLogoMusic();
                    ScheduleGameState(GameState.LogoScreen, 1f);
                    break;
                case GameState.LogoScreen:
                    Globals.UserInterfaceManager.ResetWindowAnimation(0.2f);
                    ScheduleGameState(GameState.LogoTransition, 10f);
                    break;
                case GameState.LogoTransition:
                    Globals.SoundManager.StopLogoMusic();
                    Globals.UserInterfaceManager.ResetScreenAnimation();
                    SetGameState(GameState.SplashScreen);
                    break;
                // Title screen: clears the owner, controlling player, players and storage, so the
                // next Start or A press in IdentifyGameOwner picks a new owner and triggers
                // StartLoad.
                case GameState.SplashScreen:
                    Globals.AttractMode = false;
                    Globals.AttractModeAuto = false;
                    attractModeTimer = 0f;
                    Globals.SoundManager.StopEffects();
                    Globals.SoundManager.SetMusicState(MusicState.Playing);
                    Globals.GameOwner = null;
                    Globals.ControllingPlayer = null;
                    Globals.PlayerManager.RemovePlayers();
                    Globals.StorageManager.Reset();
                    Globals.UserInterfaceManager.ClearTimedLabels();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // Remembers the HUD position before the thumbstick edits it in
                // CheckDialogBoxInput.
                case GameState.SetHudPosition:
                    if (Globals.ControllingPlayer != null)
                    {
                        Globals.ControllingPlayer.OriginalHudPosition = 
                            Globals.ControllingPlayer.Preferences.HudPosition;
                    }
                    break;
                case GameState.WhyBuy:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // Entered when the owner's sign-in status changed; CheckDialogBoxInput blocks
                // other input here until A returns to the title screen.
                case GameState.RestartSplash:
                    Globals.AttractMode = false;
                    Globals.AttractModeAuto = false;
                    Guide.IsScreenSaverEnabled = true;
                    CameraToMenu();
                    Globals.SoundManager.StopEffects();
                    Globals.SoundManager.SetMusicState(MusicState.Playing);
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                case GameState.Loading:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // Zero delay: MainMenu is entered at the next frame's scheduled-state check.
                case GameState.LoadComplete:
                    ScheduleGameState(GameState.MainMenu, 0f);
                    break;
                // Menu entry resets to a blank session. The controlling player becomes the owner
                // and is dereferenced, so a controlling player has to exist on every path into
                // this state; MaxPlayers 0 means no mode is chosen yet.
                case GameState.MainMenu:
                    Globals.AttractMode = false;
                    Globals.AttractModeAuto = false;
                    Guide.IsScreenSaverEnabled = true;
                    Globals.SoundManager.SetMusicState(MusicState.Playing);
                    this.continuingCooperative = false;
                    Globals.PlayerManager.RemovePlayers();
                    Globals.GameOwner = Globals.ControllingPlayer;
                    Globals.GameOwner.AIControlled = false;
                    Globals.BuyBackToMenu = false;
                    Globals.TutorialState.TutorialMode = false;
                    Globals.UserInterfaceManager.MenuManager.ActivateMainMenu();
                    Globals.MaxPlayers = 0;
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // Both options menus arm the preference save that runs on the next real state
                // change.
                case GameState.OptionsMenu:
                    Globals.UserInterfaceManager.MenuManager.ActivateOptionsMenu();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    this.savePreferencesOnStateChange = true;
                    break;
                case GameState.HowToPlayMenu:
                    Globals.AttractMode = false;
                    Globals.AttractModeAuto = false;
                    Globals.BuyBackToMenu = false;
                    Globals.TutorialState.TutorialMode = false;
                    Globals.PlayerManager.RemovePlayers();
                    Guide.IsScreenSaverEnabled = true;
                    Globals.UserInterfaceManager.MenuManager.ActivateHowToPlayMenu();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                case GameState.SelectControls:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                case GameState.PauseOptionsMenu:
                    Globals.UserInterfaceManager.MenuManager.ActivatePauseOptionsMenu();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    this.savePreferencesOnStateChange = true;
                    break;
                case GameState.ControlsDisplay:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                case GameState.QuitTutorialPrompt:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                case GameState.QuitPrompt:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // End of the one-second resume delay: sound resumes and the snapshot pushed on
                // pause or disconnect is restored.
                case GameState.WaitEnd:
                    Globals.SoundManager.ResumeEffects();
                    SetGameState(GameState.Pop);
                    break;
                // Update polls PlayersReconnected in this state and moves to Resume when it
                // returns true.
                case GameState.Disconnect:
                    Globals.SoundManager.PauseEffects();
                    break;
                case GameState.Paused:
                    Globals.SoundManager.PauseEffects();
                    Globals.UserInterfaceManager.MenuManager.ActivatePauseMenu();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    Globals.UserInterfaceManager.ClearScreenFadeout();
                    break;
                // Resuming goes through Wait for one second before WaitEnd pops the saved state,
                // leaving a short gap before play continues.
                case GameState.Resume:
                    SetGameState(GameState.Wait);
                    ScheduleGameState(GameState.WaitEnd, 1f);
                    break;
                case GameState.RestartPrompt:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // A negative transition time means the camera is idle, so the planet is flagged to
                // power up on reset; otherwise the end of the camera move in UpdateCameraValues
                // runs its power-up calls.
                case GameState.Restart:
                    if (cameraTransitionTime < 0f)
                    {
                        Globals.Planet.PowerupOnReset = true;
                    }
                    SetGameState(GameState.Starting);
                    break;
                case GameState.SelectGameMode:
                    Globals.UserInterfaceManager.MenuManager.ActivateGameModeMenu();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // Trial mode cannot continue saved games: WhyBuy is shown with BuyBackToMenu set,
                // so B there returns to the main menu instead of quitting.
                case GameState.SelectContinueMode:
                    if (Guide.IsTrialMode)
                    {
                        Globals.BuyBackToMenu = true;
                        SetGameState(GameState.WhyBuy);
                        break;
                    }
                    Globals.UserInterfaceManager.MenuManager.ActivateContinueModeMenu();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // Continuing cooperatively goes through player join with the flag set, so each
                // joining pad is matched to a player from the save.
                case GameState.StartContinueCooperative:
                    continuingCooperative = true;
                    SetGameState(GameState.PlayerJoin);
                    break;
                // Half-second delay before StartContinueSingle2 does the actual restore.
                case GameState.StartContinueSingle:
                    continuingCooperative = false;
                    ScheduleGameState(GameState.StartContinueSingle2, 0.5f);
                    break;
                // Order matters: ResetGame clears everything first and the save then overwrites
                // it; MaxPlayers, the owner and CameraToPlay are set before RestartSavedGame opens
                // the game paused.
                case GameState.StartContinueSingle2:
                    ResetGame();
                    Globals.StorageManager.RestoreSingleSaveGameData();
                    Globals.SoundManager.PauseEffectsNow();
                    Globals.MaxPlayers = 1;
                    Globals.PlayerManager.AddPlayer(Globals.GameOwner);
                    CameraToPlay();
                    SetGameState(GameState.RestartSavedGame);
                    break;
                // MaxPlayers is set before the difficulty menu because ChangeDifficultyValues
                // reads it to scale the tuning.
                case GameState.StartSinglePlayer:
                    Globals.MaxPlayers = 1;
                    SetGameState(GameState.StartDifficulty);
                    break;
                case GameState.StartCooperative:
                    Globals.MaxPlayers = 4;
                    SetGameState(GameState.StartDifficulty);
                    break;
                case GameState.StartDifficulty:
                    Globals.UserInterfaceManager.MenuManager.ActivateDifficultyMenu();
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // All four difficulty picks share this case. Hard and Legendary are blocked in
                // trial mode. The difficulty comes from the state, tuning is applied, then single
                // player adds the owner and goes to SignIn, while cooperative goes to PlayerJoin.
                case GameState.StartEasy:
                case GameState.StartNormal:
                case GameState.StartHard:
                case GameState.StartLegendary:
                    if (Globals.State.State == GameState.StartHard ||
                        Globals.State.State == GameState.StartLegendary)
                    {
                        if (Guide.IsTrialMode)
                        {
                            Globals.BuyBackToMenu = true;
                            SetGameState(GameState.WhyBuy);
                            break;
                        }
                    }

                    Globals.State.Difficulty = Tools.DifficultyFromGameState(Globals.State.State);
                    ChangeDifficultyValues();
                    if (Globals.MaxPlayers == 1)
                    {
                        Globals.PlayerManager.AddPlayer(Globals.GameOwner);
                        SetGameState(GameState.SignIn);
                        break;
                    }
                    SetGameState(GameState.PlayerJoin);
                    break;
                // Attract mode plays a Hard single-player game driven by an AI player on the
                // controlling pad, or pad one when none is set, with the screen saver off.
                case GameState.StartAttractMode:
                    Globals.AttractMode = true;
                    Globals.State.Difficulty = GameDifficulty.Hard;
                    ChangeDifficultyValues();
                    Globals.MaxPlayers = 1;
                    Guide.IsScreenSaverEnabled = false;
                    Player p = Globals.PlayerManager.CreatePlayer(Globals.ControllingPlayer != null ?
                        Globals.ControllingPlayer.Index : PlayerIndex.One);
                    p.AIControlled = true;
                    if (Globals.GameOwner == null)
                    {
                        // From the title nobody owns the game yet: the AI player does.
                        Globals.GameOwner = p;
                        Globals.ControllingPlayer = p;
                    }
                    Globals.PlayerManager.AddPlayer(p);
                    SetGameState(GameState.SignIn);
                    break;
                // Two-second pause after all players are ready before StartCooperativeGame2.
                case GameState.StartCooperativeGame1:
                    ScheduleGameState(GameState.StartCooperativeGame2, 2f);
                    break;
                // Continuing: reset, rebuild the previous players, restore the save, then open
                // paused via RestartSavedCooperativeGame. New game: straight to SignIn, which
                // starts play.
                case GameState.StartCooperativeGame2:
                    if (continuingCooperative)
                    {
                        ResetGame();
                        Globals.PlayerManager.MatchPreviousPlayers();
                        Globals.StorageManager.RestoreCooperativeSaveGameData();
                        Globals.SoundManager.PauseEffectsNow();
                        Globals.MaxPlayers = 4;
                        CameraToPlay();
                        SetGameState(GameState.RestartSavedCooperativeGame);
                    }
                    else
                    {
                        SetGameState(GameState.SignIn);
                    }
                    break;
                // Join screen for cooperative play: resets the multiplayer roster and the game;
                // CheckForNewPlayer handles pad input each frame while here.
                case GameState.PlayerJoin:
                    Globals.MaxPlayers = 4;
                    Globals.PlayerManager.ResetMultiplayer();
                    ResetGame();
                    break;
                // Single human players see the quick-start help first, and CheckDialogBoxInput
                // moves from there to Starting on A or Start. Attract mode and cooperative games
                // go straight in.
                case GameState.SignIn:
                    if (Globals.MaxPlayers == 1)
                    {
                        if (!Globals.AttractMode)
                        {
                            SetGameState(GameState.QuickStartHelp);
                            break;
                        }
                    }
                    CameraToPlay();
                    SetGameState(GameState.Starting);
                    break;
                // Tutorial start: one player (the owner), tutorial data reset, camera to the
                // centred view. The Tutorial state entered one second later applies
                // TargetTutorialState, here Welcome.
                case GameState.StartTutorial:
                    Globals.MaxPlayers = 1;
                    if (Globals.MaxPlayers == 1)
                    {
                        Globals.PlayerManager.AddPlayer(Globals.GameOwner);
                    }
                    ResetTutorialGame();
                    CameraToCenter();
                    Globals.TutorialState.TutorialState = TutorialGameState.None;
                    Globals.TutorialState.TargetTutorialState = TutorialGameState.Welcome;
                    Globals.TutorialState.TutorialMode = true;
                    ScheduleGameState(GameState.Tutorial, 1f);
                    break;
                // Hides the cursor and the current message, waits a second, then
                // TutorialTransition re-enters Tutorial, which applies the next target step.
                case GameState.TutorialTransitionDelay:
                    Globals.PlayerManager.StopTargetingCursor();
                    Globals.UserInterfaceManager.HideTutorialMessage();
                    ScheduleGameState(GameState.TutorialTransition, 1f);
                    break;
                case GameState.TutorialTransition:
                    Globals.PlayerManager.StopTargetingCursor();
                    Globals.UserInterfaceManager.HideTutorialMessage();
                    SetGameState(GameState.Tutorial);
                    break;
                // Entering Tutorial applies the target step, except when returning from the stack
                // after a pause, where the step in progress continues.
                case GameState.Tutorial:
                    if (!popState)
                    {
                        Globals.TutorialData.SetTutorialState(
                            Globals.TutorialState.TargetTutorialState);
                    }
                    break;
                // New game start. Warns that scores will not be saved if the owner's pad has no
                // signed-in gamer, then resets the game, places players, launches the satellite
                // and moves to Playing.
                case GameState.Starting:
                    if (Globals.GameOwner != null)
                    {
                        if (Gamer.SignedInGamers[Globals.GameOwner.Index] == null)
                        {
                            if (!Globals.AttractMode)
                            {
                                Globals.UserInterfaceManager.ShowTimedLabel(
                                    "Controlling player is not signed on. High scores will not be tracked or saved");
                            }
                        }
                    }
                    ResetGame();
                    Globals.PlayerManager.Update(Globals.GameTime);
                    Globals.Satellite.Launch();
                    Globals.SoundManager.SetMusicState(MusicState.Playing);
                    SetGameState(GameState.Playing);
                    break;
                // Clearing WaitForWaveEnd stops Update from requesting this state again on later
                // frames; the bonus screen follows 2.5 seconds later.
                case GameState.WaveTransitionWait:
                    Globals.State.WaitForWaveEnd = false;
                    ScheduleGameState(GameState.WaveTransition, 2.5f);
                    break;
                // Bonus tally: HandleWaveTransition adds the bonuses and moves on to NextWaveWait,
                // which schedules NextWaveStart.
                case GameState.WaveTransition:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    HandleWaveTransition();
                    break;
                // Fade out, then half a second later NextWaveStart2 advances the wave and returns
                // to Playing.
                case GameState.NextWaveStart:
                    Globals.UserInterfaceManager.ResetScreenFadeOut();
                    ScheduleGameState(GameState.NextWaveStart2, 0.5f);
                    break;
                case GameState.NextWaveStart2:
                    Globals.UserInterfaceManager.ResetScreenAnimation();
                    StartNextWave();
                    break;
                case GameState.NextWaveWait:
                    HandleNextWaveWait();
                    break;
                case GameState.HelpDisplay:
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    Globals.UserInterfaceManager.StartHelp();
                    break;
                // Game-over path: asteroids cleared, camera back to the menu. Automatic attract
                // mode returns to the title, attract mode started from the menu returns to the
                // main menu, and real games wait two seconds before recording the score.
                case GameState.HighScoreEntry:
                    Globals.AsteroidManager.Reset();
                    Globals.SoundManager.StopEffects();
                    Globals.SoundManager.SetMusicState(MusicState.Playing);
                    CameraToMenu();
                    if (Globals.AttractMode)
                    {
                        if (Globals.AttractModeAuto)
                        {
                            SetGameState(GameState.SplashScreen);
                            break;
                        }
                        SetGameState(GameState.MainMenu);
                        break;
                    }
                    ScheduleGameState(GameState.HighScoreEntry2, 2f);
                    break;
                // AddHighScore picks the next display state itself; the save that follows passes
                // one flag set when MaxPlayers is below 4 and another for cooperative games.
                case GameState.HighScoreEntry2:
                    AddHighScore();
                    if (Globals.MaxPlayers < 4)
                    {
                        Globals.StorageManager.BeginSaveData(
                            true, false, false, true, false);
                    }
                    else
                    {
                        Globals.StorageManager.BeginSaveData(
                            true, false, false, false, true);
                    }
                    break;
                // Cooperative games have MaxPlayers 4 here, so anything fewer shows the local
                // single-player table.
                case GameState.HighScoreDisplay:
                    if (Globals.MaxPlayers < 4)
                    {
                        Globals.UserInterfaceManager.StartHighScores(
                            UserInterfaceManager.HighScoresType.Local);
                    }
                    else
                    {
                        Globals.UserInterfaceManager.StartHighScores(
                            UserInterfaceManager.HighScoresType.Cooperative);
                    }
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    break;
                // Index 0 in any list means the new score ranks first, which plays the top-score
                // sound instead of the top-ten one. The table appears five seconds later.
                case GameState.TopTenDisplay:
                    if (Globals.LastHighScoreIndex == 0 ||
                        Globals.LastGlobalHighScoreIndex == 0 ||
                        Globals.LastCooperativeHighScoreIndex == 0)
                    {
                        PlayTopScoreSound();
                    }
                    else
                    {
                        PlayTopTenScoreSound();
                    }
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    ScheduleGameState(GameState.HighScoreDisplay, 5f);
                    break;
                // Trial players get the purchase screen first; its B button goes to QuitFade
                // unless BuyBackToMenu was set.
                case GameState.Exit:
                    if (Guide.IsTrialMode)
                    {
                        SetGameState(GameState.WhyBuy);
                        break;
                    }
                    SetGameState(GameState.QuitFade);
                    break;
                // Fade and music stop, then the application exits two seconds later through
                // QuitApp.
                case GameState.QuitFade:
                    Globals.UserInterfaceManager.ResetScreenFadeOut();
                    Globals.SoundManager.SetMusicState(MusicState.Stopped);
                    ScheduleGameState(GameState.QuitApp, 2f);
                    break;
                case GameState.QuitApp:
                    this.Exit();
                    break;

                // States that need no handling here
                case GameState.StartSingle:
                case GameState.Playing:
                case GameState.Wait:
                case GameState.Pop:
                case GameState.NoPurchaseAllowed:
                case GameState.QuitGame:
                case GameState.RestartSavedGame:
                case GameState.RestartSavedCooperativeGame:
                case GameState.UnlockGame:
                case GameState.TutorialWait:
                case GameState.TutorialQuit:
                case GameState.QuickStartHelp:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Clears only tutorial progress and the missile launch angle; the managers are left as
        /// they are.
        /// </summary>
        private void ResetTutorialGame()
        {
            Globals.TutorialData.Reset();
            Globals.State.MissileLaunchAngle = 0f;
        }

        /// <summary>
        /// Returns every manager and the per-game counters to a new-game state. Speeds start from
        /// their initial values and receive the per-wave multipliers once for each wave before the
        /// starting wave; with the starting wave at 1 the loop runs zero times, while a starting
        /// wave of 3 would apply each multiplier twice.
        /// </summary>
        public void ResetGame()
        {
            Globals.LastHighScoreIndex = -1;
            Globals.LastGlobalHighScoreIndex = -1;
            Globals.LastCooperativeHighScoreIndex = -1;
            Globals.State.MissileLaunchAngle = 0f;
            Globals.State.TotalGameTime = 0d;
            Globals.PlayerManager.ResetPlayers();
            Globals.Satellite.Reset();
            Globals.Planet.Reset();
            Globals.Ship.Reset();
            Globals.AsteroidManager.Reset();
            Globals.ProjectileManager.Reset();
            Globals.TractorBeamManager.Reset();
            Globals.PowerupManager.Reset();
            Globals.ExplosionManager.Reset();
            Globals.ScoreSpriteManager.Reset();
            Globals.SpriteExploderManager.Reset();
            Globals.State.AsteroidSpawnTime = 0f;
            Globals.State.GameOver = false;
            Globals.State.DeathSequenceOver = false;
            Globals.State.PlanetDieTime = -1f;
            Globals.State.Score = 0;
            Globals.State.ShotsFired = 0;
            Globals.State.PodsRescued = 0;
            Globals.State.AsteroidHits = 0;
            Globals.State.PlanetHits = 0;
            Globals.State.WaveScore = 0;
            Globals.State.WaveShips = 0;
            // Population starts at the constant; enemy shots that reach the ground reduce it in
            // CheckEnemyShipCollisions.
            Globals.State.Population = Constants.InitialPopulation;
            if (Guide.IsTrialMode)
            {
                Globals.State.Wave = 1;
            }
            else
            {
                Globals.State.Wave = 1;
            }
            Globals.State.WaveAsteroids = 0;
            Globals.State.WaitForWaveEnd = false;
            Globals.State.ShipFireInterval = Constants.ShipInitialFireInterval;
            Globals.State.ShipMoveSpeed = Constants.ShipInitialMoveSpeed;
            Globals.State.AsteroidSpeed = Constants.InitialAsteroidSpeed;
            for (int i = 1; i < Globals.State.Wave; i++)
            {
                Globals.State.ShipFireInterval *= Constants.ShipFireIntervalMultiplier;
                Globals.State.ShipMoveSpeed *= Constants.ShipMoveSpeedMultiplier;
                Globals.State.AsteroidSpeed *= Constants.AsteroidSpeedMultiplier;
            }
            // Shield starts full at 1.0; hits subtract from it and StartNextWave restores 0.25 per
            // wave.
            Globals.State.ShieldChargeRate = Constants.BasicShieldChargeRate;
            Globals.State.ShieldChargeMax = 1f;
            Globals.State.ShieldCharge = Globals.State.ShieldChargeMax;
        }

        /// <summary>
        /// Runs once per game: the GameOver flag makes later calls no-ops. Points the high score
        /// screen at this difficulty's page, stops music, plays the game-over sound and informs the
        /// asteroid and player managers.
        /// </summary>
        public void GameOver()
        {
            if (Globals.State.GameOver) return;
            Globals.UserInterfaceManager.lastGameHighScoresPage =
                Tools.GetHighScoreIndexFromDifficulty(Globals.State.Difficulty);
            Globals.Planet.BasePowerupLevel = -1f;
            Globals.SoundManager.SetMusicState(MusicState.Stopped);
            Globals.SoundManager.PlayGameOverSound();
            Globals.State.GameOver = true;
            Globals.AsteroidManager.GameOver();
            Globals.PlayerManager.GameOver();
        }

        /// <summary>
        /// Setting DeadTime to 0 starts the satellite's death; collision checks treat a negative
        /// DeadTime as alive. The escape pod always spawns at the satellite's own position, while
        /// explosionPosition only places the optional explosion.
        /// </summary>
        private void KillSatellite(Vector2 explosionPosition, bool Explosion)
        {
            if (Explosion)
            {
                SpawnExplosion(explosionPosition);
                Globals.PlayerManager.VibratePlayers();
            }
            Globals.Satellite.DeadTime = 0f;
            SpawnEscapePod();
        }

        /// <summary>
        /// Chooses the explosion from scale: exactly AsteroidLargeScale gets a large blast,
        /// anything else a normal one.
        /// </summary>
        public void KillAsteroid(Sprite asteroid, Vector2 explosionPosition,
            bool updateScore, int bonusScore)
        {
            ExplosionSize size = ExplosionSize.Normal;
            if (asteroid.Scale == Constants.AsteroidLargeScale)
            {
                size = ExplosionSize.Large;
            }

            KillAsteroid(asteroid, explosionPosition, updateScore, bonusScore,
                size);
        }

        /// <summary>
        /// Marks the asteroid dying (DieTime 0, which the collision loops skip), plays the chosen
        /// explosion, breaks the sprite apart and scores it. Scoring is skipped in the tutorial,
        /// after game over, or when updateScore is false. Each awarded amount spawns a floating
        /// score sprite, stepped 23 pixels up so several stack.
        /// </summary>
        public void KillAsteroid(Sprite asteroid, Vector2 explosionPosition,
            bool updateScore, int bonusScore, ExplosionSize explosionSize)
        {
            asteroid.DieTime = 0f;

            switch (explosionSize)
            {
                case ExplosionSize.Normal:
                    SpawnExplosion(explosionPosition);
                    break;
                case ExplosionSize.Small:
                    SpawnSmallExplosion(explosionPosition);
                    break;
                case ExplosionSize.Large:
                    SpawnLargeExplosion(explosionPosition);
                    break;
                case ExplosionSize.Nuclear:
                    SpawnNuclearExplosion(explosionPosition);
                    break;
                case ExplosionSize.None:
                    break;
            }

            if (!Globals.State.GameOver)
            {
                // Only AsteroidSprite carries a TextureIndex, so other asteroid-like sprites get
                // no break-apart effect.
                if (asteroid is AsteroidSprite)
                {
                    Globals.SpriteExploderManager.SpawnSpriteExploder(
                        explosionPosition,
                        Globals.AsteroidManager.AsteroidTextures[
                            ((AsteroidSprite)asteroid).TextureIndex]
                    );
                }
            }

            if (!Tools.IsTutorialState())
            {
                if (updateScore && !Globals.State.GameOver)
                {
                    int points;

                    // Small asteroid: 10 per wave number; a gravity asteroid adds 150 + 50 × wave,
                    // and a comet another 500. At wave 3 a small gravity comet gives 30, then 800,
                    // totalling 830.
                    if (asteroid.Scale == Constants.AsteroidSmallScale)
                    {
                        points = 10 * Globals.State.Wave;
                        Globals.State.Score += points;
                        Globals.State.WaveScore += points;
                        Globals.ScoreSpriteManager.SpawnScoreSprite(explosionPosition, points,
                            Color.White);
                        explosionPosition.Y -= 23f;

                        if (asteroid.Gravity)
                        {
                            points = 150 + Globals.State.Wave * 50;
                            if (asteroid is CometSprite)
                            {
                                points += 500;
                            }
                            Globals.State.Score += points;
                            Globals.State.WaveScore += points;
                            Globals.ScoreSpriteManager.SpawnScoreSprite(explosionPosition, points,
                                new Color(0f, 1f, 0f, 1f));
                            explosionPosition.Y -= 23f;
                        }
                    }
                    else
                    {
                        // Larger asteroids: 20 per wave, plus 300 + 50 × wave for gravity ones; at
                        // wave 3 that is 60 and 450.
                        points = 20 * Globals.State.Wave;
                        Globals.State.Score += points;
                        Globals.State.WaveScore += points;
                        Globals.ScoreSpriteManager.SpawnScoreSprite(explosionPosition, points,
                            Color.White);
                        explosionPosition.Y -= 23f;

                        if (asteroid.Gravity)
                        {
                            points = 300 + Globals.State.Wave * 50;
                            Globals.State.Score += points;
                            Globals.State.WaveScore += points;
                            Globals.ScoreSpriteManager.SpawnScoreSprite(explosionPosition, points,
                                new Color(0f, 1f, 0f, 1f));
                            explosionPosition.Y -= 23f;
                        }
                    }
                    // bonusScore comes from the caller, e.g. 50 for chain kills by explosions or
                    // the growing rail gun bonus.
                    if (bonusScore > 0)
                    {
                        Globals.State.Score += bonusScore;
                        Globals.State.WaveScore += bonusScore;
                        Globals.ScoreSpriteManager.SpawnScoreSprite(explosionPosition, bonusScore,
                            new Color(0f, 1f, 0f, 1f));
                        explosionPosition.Y -= 23f;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the ship dying, explodes it and breaks it apart. With scoring on and the game not
        /// over it awards 150 × wave plus bonusScore; at wave 2, killed by an explosion with bonus
        /// 250, it shows 300 then 250. A powerup spawns at the ship's position in every case.
        /// </summary>
        private void KillShip(ShipSprite ship, Vector2 explosionPosition, bool updateScore,
            int bonusScore, ExplosionSize explosionSize)
        {
            ship.DieTime = 0f;

            switch (explosionSize)
            {
                case ExplosionSize.Normal:
                    SpawnExplosion(explosionPosition);
                    break;
                case ExplosionSize.Small:
                    SpawnSmallExplosion(explosionPosition);
                    break;
                case ExplosionSize.Large:
                    SpawnLargeExplosion(explosionPosition);
                    break;
                case ExplosionSize.Nuclear:
                    SpawnNuclearExplosion(explosionPosition);
                    break;
                case ExplosionSize.None:
                    break;
            }
            Globals.SpriteExploderManager.SpawnSpriteExploder(
                explosionPosition, Globals.SpriteSheet["Ship3"]);

            if (updateScore && !Globals.State.GameOver)
            {
                int points = 150 * Globals.State.Wave;
                Globals.State.Score += points;
                Globals.State.WaveScore += points;
                Globals.ScoreSpriteManager.SpawnScoreSprite(explosionPosition, points,
                    Color.White);
                explosionPosition.Y -= 23f;
                if (bonusScore > 0)
                {
                    Globals.State.Score += bonusScore;
                    Globals.State.WaveScore += bonusScore;
                    Globals.ScoreSpriteManager.SpawnScoreSprite(explosionPosition, bonusScore,
                        new Color(0f, 1f, 0f, 1f));
                    explosionPosition.Y -= 23f;
                }
            }
            SpawnPowerup(ship.Position);
        }

        /// <summary>
        /// Advances to the next wave: per-wave counters cleared, wave number incremented, and
        /// speeds grown by their multipliers within limits. Asteroid speed is capped at
        /// MaxAsteroidSpeed, fire interval floored at ShipMinFireInterval, ship speed capped at
        /// ShipMaxMoveSpeed. On Normal single player asteroid speed 9 becomes 9 × 0.963 ≈ 8.67.
        /// </summary>
        private void StartNextWave()
        {
            Globals.PlayerManager.ResetPlayerTargets();
            Globals.State.ShotsFired = 0;
            Globals.State.PodsRescued = 0;
            Globals.State.AsteroidHits = 0;
            Globals.State.PlanetHits = 0;
            Globals.State.WaveScore = 0;
            Globals.State.WaveShips = 0;
            Globals.State.Wave++;
            Globals.State.AsteroidSpeed *= Constants.AsteroidSpeedMultiplier;
            Globals.State.AsteroidSpeed = Math.Min(Globals.State.AsteroidSpeed, Constants.MaxAsteroidSpeed);
            Globals.State.ShipFireInterval *= Constants.ShipFireIntervalMultiplier;
            Globals.State.ShipFireInterval = Math.Max(Globals.State.ShipFireInterval, Constants.ShipMinFireInterval);
            Globals.State.ShipMoveSpeed *= Constants.ShipMoveSpeedMultiplier;
            Globals.State.ShipMoveSpeed = Math.Min(Globals.State.ShipMoveSpeed, Constants.ShipMaxMoveSpeed);
            Globals.State.AsteroidSpawnTime = 0f;
            // Shield regains 0.25 up to the maximum: 0.9 becomes 1.0, 0.5 becomes 0.75.
            Globals.State.ShieldCharge = Math.Min(Globals.State.ShieldCharge + 0.25f,
                Globals.State.ShieldChargeMax);
            LoadRandomTextures();
            SetGameState(GameState.Playing);
        }

        /// <summary>
        /// Computes the end-of-wave bonuses from the wave's stats and adds their total, never below
        /// 0, to Score. Example: WaveScore 2050, all 27 asteroids hit, 3 planet hits, 54 shots for
        /// 27 asteroids, 2 pods at wave 4 gives 102 − 61 + 102 + 800 = 943. WaveScore itself does
        /// not receive the bonus.
        /// </summary>
        private void HandleWaveTransition()
        {
            // 5% of WaveScore, only when AsteroidHits (non-gravity kills) reached the wave's
            // asteroid count.
            if (Globals.State.AsteroidHits >= Constants.AsteroidsPerWave)
            {
                Globals.State.AsteroidBonus =
                    (int)(Globals.State.WaveScore * 0.05f);
            }
            else
            {
                Globals.State.AsteroidBonus = 0;
            }
            // Penalty of 1% of WaveScore per planet hit; the int cast truncates toward zero.
            Globals.State.PlanetHitBonus =
                (int)(-Globals.State.WaveScore * (0.01f * Globals.State.PlanetHits));
            // Accuracy bonus scales with asteroids per shot: fewer shots than asteroids gives more
            // than 10% of WaveScore. No shots gives nothing and avoids dividing by zero.
            if (Globals.State.ShotsFired > 0)
            {
                Globals.State.ShotsBonus =
                    (int)(Globals.State.WaveScore * (0.1 *
                    (Constants.AsteroidsPerWave / (float)Globals.State.ShotsFired)));
            }
            else
            {
                Globals.State.ShotsBonus = 0;
            }
            if (Globals.State.PodsRescued > 0)
            {
                // 100 points per rescued pod, multiplied by the wave number.
                Globals.State.PodsRescuedBonus =
                    Globals.State.Wave * 100 * Globals.State.PodsRescued;
            }
            else
            {
                Globals.State.PodsRescuedBonus = 0;
            }

            Globals.State.TotalBonus = Math.Max(Globals.State.AsteroidBonus +
                Globals.State.PlanetHitBonus + Globals.State.ShotsBonus +
                Globals.State.PodsRescuedBonus, 0);
            Globals.State.Score += Globals.State.TotalBonus;



            SetGameState(GameState.NextWaveWait);
        }

        /// <summary>
        /// After a game over the next wave stage starts without delay; otherwise the bonus screen
        /// stays up for seven seconds.
        /// </summary>
        private void HandleNextWaveWait()
        {
            Globals.PlayerManager.ResetPlayerTargets();
            if (Globals.State.GameOver)
            {
                ScheduleGameState(GameState.NextWaveStart, 0f);
                return;
            }
            ScheduleGameState(GameState.NextWaveStart, 7.0f);
        }

        private void PlayExplosionSound()
        {
            Globals.SoundManager.PlaySound("explosion1");
        }

        /// <summary>
        /// Every menu input resets the attract timer, so attract mode only starts after a full idle
        /// delay.
        /// </summary>
        private void PlayMenuClick()
        {
            Globals.SoundManager.PlayMenuClickSound();
            attractModeTimer = 0f;
        }

        private void PlayTopTenScoreSound()
        {
            Globals.SoundManager.PlaySound("top_ten_score");
        }

        private void PlayTopScoreSound()
        {
            Globals.SoundManager.PlaySound("top_score");
        }

        /// <summary>
        /// Only one ship exists; the request is ignored while it is active.
        /// </summary>
        public void SpawnShip()
        {
            if (!Globals.Ship.Free)
            {
                return;
            }
            Globals.Ship.Initialize();
        }

        private void SpawnLargeExplosion(Vector2 position)
        {
            Globals.ExplosionManager.SpawnLargeExplosion(position);
            PlayExplosionSound();
        }

        private void SpawnNuclearExplosion(Vector2 position)
        {
            Globals.ExplosionManager.SpawnNuclearExplosion(position);
            PlayExplosionSound();
        }

        /// <summary>
        /// Returns the explosion so callers can mark it non-collidable, which keeps the impact
        /// puffs on damaged asteroids out of the explosion collision checks.
        /// </summary>
        private ExplosionSprite SpawnSmallExplosion(Vector2 position)
        {
            PlayExplosionSound();
            return Globals.ExplosionManager.SpawnSmallExplosion(position);
        }

        public void SpawnFinalExplosion()
        {
            Globals.ExplosionManager.SpawnFinalExplosion();
            PlayExplosionSound();
            Globals.PlayerManager.VibratePlayers();
        }

        /// <summary>
        /// Public variant that can also rumble the players' controllers; the private one-argument
        /// overload never vibrates.
        /// </summary>
        public void SpawnExplosion(Vector2 position, bool vibrate)
        {
            Globals.ExplosionManager.SpawnExplosion(position);
            PlayExplosionSound();
            if (vibrate)
            {
                Globals.PlayerManager.VibratePlayers();
            }
        }

        private void SpawnExplosion(Vector2 position)
        {
            SpawnExplosion(position, false);
        }

        private void SpawnShieldHit(Vector2 position)
        {
            Globals.SoundManager.PlayProjectileShieldHitSound();
            Globals.Planet.ShieldHit();
        }

        /// <summary>
        /// The firing sound only plays when the projectile manager reports that a projectile was
        /// created.
        /// </summary>
        public void SpawnEnemyProjectile(Vector2 position, Vector2 target, float speed)
        {
            bool spawned = Globals.ProjectileManager.SpawnEnemyProjectile(position, target, speed);
            if (spawned)
            {
                Globals.SoundManager.PlaySound("Fire2");
            }
        }

        /// <summary>
        /// Looks for a live sprite by ID: the ship first, then powerups, then asteroids. Returns
        /// null when none matches.
        /// </summary>
        public Sprite FindTargetByID(long targetID)
        {
            if (!Globals.Ship.Free)
            {
                if (Globals.Ship.ID == targetID)
                {
                    return Globals.Ship;
                }
            }
            Sprite sprite = Globals.PowerupManager.FindByID(targetID);
            if (sprite != null)
            {
                return sprite;
            }
            sprite = Globals.AsteroidManager.FindAsteroidByID(targetID);
            if (sprite != null)
            {
                return sprite;
            }
            return sprite;
        }

        /// <summary>
        /// Returns the nearer of two optional sprites, or the other one when either is null.
        /// Squared lengths avoid square roots without changing the order. Ties go to s1: from
        /// (0,0), s1 at (3,4) and s2 at (-4,3) both give 25, so s1 wins.
        /// </summary>
        public Sprite ClosestSprite(Vector2 position, Sprite s1, Sprite s2)
        {
            if (s1 == null)
                return s2;
            if (s2 == null)
                return s1;
            Sprite retval;
            float distance;
            float distance2;
            Vector2 difference = s1.Position - position;
            distance = difference.LengthSquared();
            difference = s2.Position - position;
            distance2 = difference.LengthSquared();
            if (distance <= distance2)
            {
                retval = s1;
            }
            else
            {
                retval = s2;
            }
            return retval;
        }

        /// <summary>
        /// Nearest powerup within minDistance, which acts as an inclusive maximum radius. Free,
        /// dying and already targeted powerups are skipped, and a delayed powerup becomes eligible
        /// once its Age reaches DelayTime; a negative DelayTime means no delay.
        /// </summary>
        public Sprite FindClosestPowerup(Vector2 position, float minDistance)
        {
            Sprite closestPowerup = null;
            float distance = 999999999f;
            float tempDistance;
            foreach (Sprite powerup in Globals.PowerupManager.PowerupSprites)
            {
                if (powerup.Free || powerup.DieTime >= 0 || powerup.Targeted) continue;
                if ((powerup.DelayTime < 0) || (powerup.Age >= powerup.DelayTime))
                {
                    tempDistance = (powerup.Position - position).Length();
                    if (tempDistance <= minDistance && tempDistance < distance)
                    {
                        distance = tempDistance;
                        closestPowerup = powerup;
                    }
                }
            }
            return closestPowerup;
        }

        /// <summary>
        /// Combines the enemy search with the powerup search; on equal distance the enemy is
        /// chosen.
        /// </summary>
        public Sprite FindClosestAnyTarget(Vector2 position, float minDistance)
        {
            Sprite closestEnemyTarget = FindClosestEnemyTarget(position, minDistance);
            Sprite closestPowerup = FindClosestPowerup(position, minDistance);
            return ClosestSprite(position, closestEnemyTarget, closestPowerup);
        }

        /// <summary>
        /// Same as FindClosestAnyTarget but considers asteroids and powerups only, never the ship.
        /// </summary>
        public Sprite FindClosestAnyTargetNoShip(Vector2 position, float minDistance)
        {
            Sprite closestAsteroid = FindClosestAsteroid(position, minDistance);
            Sprite closestPowerup = FindClosestPowerup(position, minDistance);
            return ClosestSprite(position, closestAsteroid, closestPowerup);
        }

        /// <summary>
        /// Ship is passed first, so a ship at the same distance as an asteroid is preferred.
        /// </summary>
        public Sprite FindClosestEnemyTarget(Vector2 position, float minDistance)
        {
            Sprite closestAsteroid = FindClosestAsteroid(position, minDistance);
            Sprite closestShip = FindClosestShip(position, minDistance);
            return ClosestSprite(position, closestShip, closestAsteroid);
        }

        /// <summary>
        /// Checks the single ship: it must be active, untargeted, not in the ignore list and within
        /// minDistance.
        /// </summary>
        public Sprite FindClosestShip(Vector2 position, float minDistance)
        {
            Sprite closestTarget = null;
            if (!Globals.Ship.Free && !Globals.Ship.Targeted &&
                searchIgnoreSprites.IndexOf(Globals.Ship) < 0)
            {
                float distance = (Globals.Ship.Position - position).Length();
                if (distance <= minDistance)
                {
                    closestTarget = Globals.Ship;
                }
            }
            return closestTarget;
        }

        public void ClearIgnoreSprites()
        {
            searchIgnoreSprites.Clear();
        }

        public void RemoveFromIgnoreSprites(Sprite sprite)
        {
            searchIgnoreSprites.Remove(sprite);
        }

        public bool IsIgnoredSprite(Sprite sprite)
        {
            return searchIgnoreSprites.Contains(sprite);
        }

        /// <summary>
        /// Adds once; the sprite's Timer is reset to 0 only on the first add, and
        /// UpdateAIIgnoreTargets uses that timer to expire the entry.
        /// </summary>
        public void AddIgnoreSprite(Sprite sprite)
        {
            if (!searchIgnoreSprites.Contains(sprite))
            {
                sprite.Timer = 0f;
                searchIgnoreSprites.Add(sprite);
            }
        }

        /// <summary>
        /// Ages ignore entries by frame time and drops them after 1.5 seconds. Iterating backwards
        /// keeps the remaining indices valid while RemoveAt shifts later entries.
        /// </summary>
        public void UpdateAIIgnoreTargets()
        {
            Sprite sprite;
            for (int i = searchIgnoreSprites.Count - 1; i >= 0; i--)
            {
                sprite = searchIgnoreSprites[i];
                sprite.Timer += Globals.ElapsedTime;
                if (sprite.Timer >= 1.5f)
                {
                    searchIgnoreSprites.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Nearest live asteroid within minDistance, skipping free, dying, targeted and currently
        /// ignored ones.
        /// </summary>
        public Sprite FindClosestAsteroid(Vector2 position, float minDistance)
        {
            Sprite closestAsteroid = null;
            float distance = 999999999f;
            float tempDistance;
            foreach (Sprite asteroid in Globals.AsteroidManager.Sprites)
            {
                if (asteroid.Free || asteroid.DieTime >= 0 || asteroid.Targeted) continue;
                if (searchIgnoreSprites.IndexOf(asteroid) >= 0) continue;
                tempDistance = (asteroid.Position - position).Length();
                if (tempDistance <= minDistance && tempDistance < distance)
                {
                    distance = tempDistance;
                    closestAsteroid = asteroid;
                }
            }
            return closestAsteroid;
        }

        public void SpawnEscapePod(Vector2 position)
        {
            Globals.PowerupManager.SpawnEscapePod(position);
        }

        /// <summary>
        /// Spawns the pod at the satellite's current position.
        /// </summary>
        public void SpawnEscapePod()
        {
            SpawnEscapePod(Globals.Satellite.Position);
        }

        public void SpawnPowerup(Vector2 position)
        {
            Globals.PowerupManager.SpawnPowerup(position);
        }

        /// <summary>
        /// Resolves what enemy projectiles touch, plus explosions reaching the ship, each as its
        /// own pass. A hit marks the projectile Free and later passes skip Free projectiles, so a
        /// shot is consumed by the first thing it hits in pass order: planet, missiles, asteroids,
        /// explosions, satellite.
        /// </summary>
        private void CheckEnemyShipCollisions()
        {
            float distance;

            // Check exploding ship's collision with player
            foreach (ExplosionSprite explosion in Globals.ExplosionManager.Sprites)
            {
                // Stops scanning once the game is over or the ship is gone or already dying, so at
                // most one explosion kills it per frame.
                if (Globals.State.GameOver || Globals.Ship.Free ||
                    Globals.Ship.DieTime >= 0)
                {
                    break;
                }
                if (explosion.Free || !explosion.Collidable) continue;
                Vector2 tempDistance = Globals.Ship.Position - explosion.Position;
                distance = tempDistance.Length();
                // Explosion reach is Radius × RadiusScale; the ship dies with a 250 bonus and the
                // scan stops.
                if (distance < explosion.Radius * explosion.RadiusScale)
                {
                    KillShip(Globals.Ship, Globals.Ship.Position, true, 250,
                        ExplosionSize.Large);
                    break;
                }
            }

            // Check ship projectiles for collision with planet
            foreach (ProjectileSprite projectile in
                Globals.ProjectileManager.EnemyProjectileSprites)
            {
                if (projectile.Free) continue;
                Vector2 tempDistance = projectile.Position - Globals.Planet.Position;
                distance = tempDistance.Length();
                // Shield check at 110 units from the planet, made once per projectile via
                // PassedShield. A shot without an owner costs 0.2 charge, an owned one its primary
                // damage × 0.2. While charge remains the shot is absorbed; at 0 it passes through.
                // With charge 0.3, a 0.2 hit leaves 0.1 and is absorbed, the next leaves 0 and
                // passes.
                if (distance < 110f && !projectile.PassedShield)
                {
                    float damageCount;
                    if (projectile.OwningPlayer == null)
                    {
                        damageCount = 0.2f;
                    }
                    else
                    {
                        damageCount = projectile.OwningPlayer.InventoryManager
                            .GetPrimaryDamage(projectile.PowerupType) * 0.2f;
                    }
                    Globals.State.ShieldCharge = Math.Max(
                        Globals.State.ShieldCharge - damageCount, 0f);
                    if (Globals.State.ShieldCharge > 0)
                    {
                        projectile.Free = true;
                        SpawnShieldHit(projectile.Position);
                        continue;
                    }
                    projectile.PassedShield = true;
                }
                // Ground hit within 100 units where the surface is solid: population drops by 0.4
                // or 0.5 (Random.Next(0,2) gives 0 or 1), never below 0, with an explosion, rumble
                // and crater.
                if (distance < 100f && Globals.Planet.PointCollision(
                    projectile.Position))
                {
                    projectile.Free = true;
                    Globals.State.Population = Math.Max(Globals.State.Population -
                        0.4f - Globals.RandomNumber.Next(0, 2) * 0.1f, 0f);
                    SpawnExplosion(projectile.Position, true);
                    Globals.Planet.AddCrater(projectile.Position, CraterSize.Normal);
                }
            }

            // Check ship projectiles for collision with missiles
            foreach (ProjectileSprite projectile in
                Globals.ProjectileManager.EnemyProjectileSprites)
            {
                if (projectile.Free) continue;
                foreach (Sprite missile in Globals.ProjectileManager.MissileSprites)
                {
                    if (missile.Free || missile.DieTime >= 0) continue;
                    Vector2 tempDistance = projectile.Position - missile.Position;
                    distance = tempDistance.Length();
                    // Missile hit radius is 9 × the missile's scale; both are destroyed and the
                    // scan moves to the next projectile.
                    if (distance < 9f * missile.Scale)
                    {
                        missile.Free = true;
                        SpawnExplosion(projectile.Position);
                        projectile.Free = true;
                        break;
                    }
                }
            }

            // Check ship projectiles for collision with asteroids
            foreach (ProjectileSprite projectile in
                Globals.ProjectileManager.EnemyProjectileSprites)
            {
                if (projectile.Free) continue;
                foreach (Sprite asteroid in Globals.AsteroidManager.Sprites)
                {
                    if (asteroid.Free || asteroid.DieTime >= 0) continue;
                    Vector2 tempDistance = projectile.Position - asteroid.Position;
                    distance = tempDistance.Length();
                    if (distance < Constants.AsteroidCollisionRadius * asteroid.Scale)
                    {
                        // Each enemy shot removes one point of Life; at 0 the asteroid dies
                        // without scoring, otherwise a small non-collidable puff marks the hit.
                        asteroid.Life--;
                        if (asteroid.Life <= 0)
                        {
                            KillAsteroid(asteroid, projectile.Position, false, 0);
                        }
                        else 
                        {
                            ExplosionSprite exp = SpawnSmallExplosion(projectile.Position);
                            exp.Collidable = false;
                        }
                        projectile.Free = true;
                        break;
                    }
                }
            }

            // Check ship projectiles for collision with explosions
            foreach (ProjectileSprite projectile in
                Globals.ProjectileManager.EnemyProjectileSprites)
            {
                if (projectile.Free) continue;
                foreach (ExplosionSprite explosion in Globals.ExplosionManager.Sprites)
                {
                    if (explosion.Free || !explosion.Collidable) continue;
                    Vector2 tempDistance = projectile.Position - explosion.Position;
                    // Distance is multiplied by 2.5, so a projectile only detonates within 40% of
                    // the explosion's reach: a reach of 50 triggers at under 20 units.
                    distance = tempDistance.Length() * 2.5f;
                    if (distance < explosion.Radius * explosion.RadiusScale)
                    {
                        SpawnExplosion(projectile.Position);
                        projectile.Free = true;
                        break;
                    }
                }
            }

            // Check ship projectiles for collision with satellite
            if (Globals.Satellite.DeadTime < 0f && Globals.Satellite.InvulnerableTime < 0f &&
                !Globals.State.GameOver)
            {
                foreach (ProjectileSprite projectile in
                    Globals.ProjectileManager.EnemyProjectileSprites)
                {
                    if (projectile.Free) continue;
                    distance = (projectile.Position - Globals.Satellite.Position).Length();
                    if (distance < 11f)
                    {
                        projectile.Free = true;
                        KillSatellite(projectile.Position, true);
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Rail gun shots are instant lines: a 740-unit segment from the projectile along its
        /// rotation. Crossing the 110 shield circle empties the shield; crossing the 100 planet
        /// circle craters it along the chord. Every asteroid on the line dies, each later kill
        /// carrying a bonus 2500 higher, missiles on it are destroyed, and the ship receives the
        /// bonus reached so far.
        /// </summary>
        private void CheckRailGunCollisions(ProjectileSprite projectile)
        {
            int bonusPoints = 0;
            Vector2 p1 = projectile.Position;
            float xOffset = 740f * (float)Math.Cos(projectile.Rotation);
            float yOffset = 740f * (float)Math.Sin(projectile.Rotation);
            Vector2 p2 = new Vector2(p1.X + xOffset, p1.Y + yOffset);
            Vector2 inter1;
            Vector2 inter2;
            
            if (Tools.LineCircleIntersect(Globals.Planet.Position, 110f,
                    p1, p2, out inter1, out inter2))
            {
                Globals.State.ShieldCharge = 0f;
            }

            // Both intersection points have to be non-zero before the chord between them is
            // walked.
            if (Tools.LineCircleIntersect(Globals.Planet.Position, 100f,
                    p1, p2, out inter1, out inter2) &&
                inter1 != Vector2.Zero && inter2 != Vector2.Zero)
            {
                int craterSpawn = 0;
                // Walks the chord in 5% steps. Small craters go on every sample; explosions only
                // on every third sample that hits solid ground, as the counter cycles 0, 1, 2.
                for (float fraction = 0f; fraction <= 1f; fraction += 0.05f)
                {
                    Vector2 v = Vector2.Lerp(inter1, inter2, fraction);

                    if (Globals.Planet.PointCollision(v))
                    {
                        if (craterSpawn == 0)
                        {
                            SpawnExplosion(v, true);
                        }
                        craterSpawn = (craterSpawn + 1) % 3;
                    }

                    Globals.Planet.AddCrater(v, CraterSize.Small);
                }
            }

            foreach (Sprite asteroid in Globals.AsteroidManager.Sprites)
            {
                if (asteroid.Free) continue;
                if (asteroid.DieTime >= 0) continue;
                if (Tools.LineCircleIntersect(asteroid.Position, Constants.AsteroidCollisionRadius * asteroid.Scale, p1, p2))
                {
                    KillAsteroid(asteroid, asteroid.Position, true, bonusPoints,
                        ExplosionSize.None);
                    // The bonus grows after each kill, so the first asteroid on the line scores no
                    // bonus, the second 2500 and the third 5000.
                    bonusPoints += 2500;

                    // AsteroidHits counts only non-gravity asteroids, here as in the other kill
                    // paths, matching the AsteroidsPerWave check in HandleWaveTransition.
                    if (!asteroid.Gravity)
                        Globals.State.AsteroidHits++;
                }
            }

            foreach (Sprite missile in Globals.ProjectileManager.MissileSprites)
            {
                if (missile.Free) continue;
                if (missile.DieTime >= 0) continue;
                if (Tools.LineCircleIntersect(missile.Position, 9f * missile.Scale, p1, p2))
                {
                    missile.Free = true;
                    Globals.SpriteExploderManager.SpawnSpriteExploder(
                        missile.Position, Globals.ProjectileManager.MissileTexture);
                }
            }

            if (!Globals.Ship.Free && Globals.Ship.DieTime < 0f)
            {
                if (Tools.LineCircleIntersect(Globals.Ship.Position, 16f, p1, p2))
                {
                    KillShip(Globals.Ship, Globals.Ship.Position, true, bonusPoints,
                        ExplosionSize.None); 
                }
            }
        }

        /// <summary>
        /// The big gun's blast area comes from BigGunShader.InsideRadius. It kills the ship, at
        /// most one asteroid per frame (the first found inside), and every enemy projectile inside.
        /// </summary>
        private void CheckBigGunCollisions()
        {
            // Handle player death
            if (!Globals.Ship.Free && Globals.Ship.DieTime < 0f &&
                Globals.BigGunShader.InsideRadius(Globals.Ship.Position))
            {
                Globals.Ship.Life = 0;
                KillShip(Globals.Ship, Globals.Ship.Position, true, 0, ExplosionSize.Normal);
            }

            // Handle destroying asteroids
            foreach (Sprite asteroid in Globals.AsteroidManager.Sprites)
            {
                if (asteroid.Free) continue;
                if (asteroid.DieTime >= 0) continue;
                if (Globals.BigGunShader.InsideRadius(asteroid.Position))
                {
                    KillAsteroid(asteroid, asteroid.Position, true,
                        0, ExplosionSize.Normal);
                    // Both branches break, so one asteroid is destroyed per call; gravity
                    // asteroids are simply not counted in AsteroidHits.
                    if (asteroid.Gravity) break;
                    Globals.State.AsteroidHits++;
                    break;
                }
            }

            // Handle destroying ship projectiles
            foreach (ProjectileSprite projectile in
                Globals.ProjectileManager.EnemyProjectileSprites)
            {
                if (projectile.Free) continue;
                if (projectile.DieTime >= 0) continue;
                if (Globals.BigGunShader.InsideRadius(projectile.Position))
                {
                    SpawnExplosion(projectile.Position);
                    projectile.Free = true;
                }
            }
        }

        /// <summary>
        /// For each nuclear missile: detonation at its intercept point, then ship and asteroid
        /// hits, then, after three seconds with engines off, shield and ground handling like
        /// ordinary missiles.
        /// </summary>
        private void CheckNuclearMissileCollisions()
        {
            foreach (NuclearMissileSprite projectile in
                Globals.ProjectileManager.NuclearMissileSprites)
            {
                if (projectile.Free) continue;
                Vector2 v = projectile.Position - projectile.interceptPosition;
                // Within 25 units of the intercept point: two nuclear blasts now and one more
                // scheduled two seconds later at the same spot.
                if (v.Length() < 25f)
                {
                    SpawnNuclearExplosion(projectile.Position);
                    Globals.ExplosionManager.ScheduleExplosion(
                        projectile.Position, ExplosionSize.Nuclear, 2f);
                    SpawnNuclearExplosion(projectile.Position);
                    projectile.Free = true;
                    continue;
                }

                // Check player collision
                if (!Globals.Ship.Free && Globals.Ship.DieTime < 0f)
                {
                    float distance;
                    Vector2 diff = projectile.Position - Globals.Ship.Position;
                    distance = diff.Length();
                    // Ship hit radius is 14; Life is zeroed before KillShip so the kill holds
                    // regardless of remaining hit points.
                    if (distance < 14f)
                    {
                        Globals.Ship.Life = 0f;
                        KillShip(Globals.Ship, projectile.Position,
                            true, 0, ExplosionSize.Nuclear);
                        projectile.Free = true;
                        break;
                    }
                }

                // Check asteroid collisions
                foreach (Sprite asteroid in Globals.AsteroidManager.Sprites)
                {
                    float distance;

                    if (asteroid.Free || asteroid.DieTime >= 0) continue;
                    Vector2 diff = projectile.Position - asteroid.Position;
                    distance = diff.Length();

                    if (distance < Constants.AsteroidCollisionRadius * asteroid.Scale)
                    {
                        // Life 0 makes the kill certain regardless of remaining hit points; the
                        // nuclear blast is placed at the missile.
                        asteroid.Life = 0f;
                        KillAsteroid(asteroid, projectile.Position,
                            true, 0, ExplosionSize.Nuclear);
                        if (!asteroid.Gravity)
                            Globals.State.AsteroidHits += 1;
                        projectile.Free = true;
                        break;
                    }
                }
                if (projectile.Free) continue;

                // Spawn explosion on death
                if (projectile.Age >= 3f && !projectile.enginesOn)
                {
                    // Check planet ground collision
                    float distance = (projectile.Position - Globals.Planet.Position).Length();
                    // A nuke only interacts with the planet after three seconds with engines off.
                    // The shield costs a flat 0.2 per nuke and absorbs it while charge remains.
                    if (distance < 110f && !projectile.PassedShield)
                    {
                        Globals.State.ShieldCharge = Math.Max(
                            Globals.State.ShieldCharge - 0.2f, 0f);
                        if (Globals.State.ShieldCharge > 0)
                        {
                            projectile.Free = true;
                            SpawnShieldHit(projectile.Position);
                            Globals.SpriteExploderManager.SpawnSpriteExploder(
                                projectile.Position, Globals.SpriteSheet["NuclearMissile"]);
                            continue;
                        }
                        projectile.PassedShield = true;
                    }

                    // Inside this block enginesOn is already false, so a crater is made only when
                    // EnginesWereOn is false, and never in the tutorial; PlanetHits is counted
                    // either way.
                    if (distance < 100f && Globals.Planet.PointCollision(projectile.Position))
                    {
                        Globals.State.PlanetHits++;
                        projectile.Free = true;
                        SpawnExplosion(projectile.Position, true);
                        if (projectile.EnginesWereOn && !projectile.enginesOn)
                        {
                            // Harmless missile
                        }
                        else
                        {
                            if (!Tools.IsTutorialState())
                            {
                                Globals.Planet.AddCrater(projectile.Position, CraterSize.Nuclear);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame collision pass, run after all managers have moved. Order: game-over test,
        /// enemy shots, big gun, player projectiles, nukes, missiles, then asteroids against the
        /// planet, satellite and explosions. Each pass skips sprites an earlier pass freed or
        /// marked dying.
        /// </summary>
        private void CheckCollisions()
        {
            // Game Over
            if (!Globals.State.GameOver && !Tools.IsTutorialState())
            {
                // The game ends when the planet's centre point has been emptied by craters; this
                // is tested only outside the tutorial.
                if (Globals.Planet.PointEmpty(Globals.Planet.Position))
                {
                    GameOver();
                }
            }

            CheckEnemyShipCollisions();

            CheckBigGunCollisions();

            // Calculate projectiles on missiles
            float distance;
            foreach (ProjectileSprite projectile in
                Globals.ProjectileManager.ProjectileSprites)
            {
                // Each player projectile is tested in order and stops at its first hit: shield,
                // planet, missiles, nukes, enemy shots, asteroids, ship, explosions.
                if (projectile.Free) continue;

                // Handle railgun
                if (projectile.PowerupType == PowerupType.RailGun)
                {
                    // Rail gun shots use only the line test, while at most 0.05 seconds old, and
                    // never the point tests below.
                    if (projectile.Age <= 0.05f)
                    {
                        CheckRailGunCollisions(projectile);
                    }
                    continue;
                }

                // Check planet shield collision
                Vector2 tempDistance = projectile.Position - Globals.Planet.Position;
                distance = tempDistance.Length();
                if (distance < 110f && !projectile.PassedShield)
                {
                    // Player shots cost half the enemy rate: primary damage × 0.1 of shield
                    // charge. OwningPlayer is dereferenced, so every player projectile has to
                    // carry an owner.
                    float damageCount = projectile.OwningPlayer.InventoryManager
                        .GetPrimaryDamage(projectile.PowerupType) * 0.1f;
                    Globals.State.ShieldCharge = Math.Max(
                        Globals.State.ShieldCharge - damageCount, 0f);
                    if (Globals.State.ShieldCharge > 0)
                    {
                        projectile.Free = true;
                        SpawnShieldHit(projectile.Position);
                        continue;
                    }
                    projectile.PassedShield = true;
                }

                if (projectile.Free) continue;

                // Check planet collision
                if (distance < 100f && Globals.Planet.PointCollision(projectile.Position))
                {
                    Globals.State.PlanetHits++;
                    projectile.Free = true;
                    SpawnExplosion(projectile.Position, true);
                    // Player shots crater the planet on every difficulty except Easy; plasma
                    // cannon shots leave large craters.
                    if (Globals.State.Difficulty != GameDifficulty.Easy)
                    {
                        CraterSize craterSize = CraterSize.Normal;
                        if (projectile.PowerupType == PowerupType.PlasmaCanon)
                        {
                            craterSize = CraterSize.Large;
                        }
                        Globals.Planet.AddCrater(projectile.Position, craterSize);
                    }
                    continue;
                }
                if (projectile.Free) continue;

                // Check missiles
                foreach (Sprite missile in
                    Globals.ProjectileManager.MissileSprites)
                {
                    if (missile.Free || missile.DieTime >= 0) continue;
                    tempDistance = projectile.Position - missile.Position;
                    distance = tempDistance.Length();
                    if (distance < 9f * missile.Scale)
                    {
                        missile.Free = true;
                        SpawnExplosion(projectile.Position);
                        projectile.Free = true;
                        break;
                    }
                }
                if (projectile.Free) continue;

                // Check nukes
                foreach (Sprite missile in
                    Globals.ProjectileManager.NuclearMissileSprites)
                {
                    if (missile.Free || missile.DieTime >= 0) continue;
                    tempDistance = projectile.Position - missile.Position;
                    distance = tempDistance.Length();
                    // Nukes are easier to shoot down: radius 15 × scale against 9 × scale for
                    // missiles.
                    if (distance < 15f * missile.Scale)
                    {
                        missile.Free = true;
                        SpawnExplosion(projectile.Position);
                        projectile.Free = true;
                        break;
                    }
                }
                if (projectile.Free) continue;

                // Check ship projectiles
                foreach (ProjectileSprite shot in
                    Globals.ProjectileManager.EnemyProjectileSprites)
                {
                    if (shot.Free) continue;
                    tempDistance = shot.Position - projectile.Position;
                    distance = tempDistance.Length();
                    // A player shot and an enemy shot within 6 units cancel each other.
                    if (distance < 6f)
                    {
                        SpawnExplosion(projectile.Position);
                        projectile.Free = true;
                        shot.Free = true;
                        break;
                    }
                }
                if (projectile.Free) continue;

                // Check asteroids
                foreach (Sprite asteroid in
                    Globals.AsteroidManager.Sprites)
                {
                    if (asteroid.Free || asteroid.DieTime >= 0) continue;
                    tempDistance = projectile.Position - asteroid.Position;
                    distance = tempDistance.Length();
                    if (distance < Constants.AsteroidCollisionRadius * asteroid.Scale)
                    {
                        // Damage comes from the owner's inventory for this projectile's weapon; a
                        // surviving asteroid gets a non-collidable puff. Life 3 hit for 2 leaves
                        // 1.
                        asteroid.Life -=
                            projectile.OwningPlayer.InventoryManager.
                                GetPrimaryDamage(projectile.PowerupType);
                        if (asteroid.Life <= 0f)
                        {
                            KillAsteroid(asteroid, projectile.Position, true, 0);
                            if (!asteroid.Gravity)
                                Globals.State.AsteroidHits += 1;
                        }
                        else
                        {
                            ExplosionSprite exp = SpawnSmallExplosion(projectile.Position);
                            exp.Collidable = false;
                        }
                        projectile.Free = true;
                        break;
                    }
                }
                if (projectile.Free) continue;

                // Check player
                if (!Globals.Ship.Free && Globals.Ship.DieTime < 0f)
                {
                    tempDistance = projectile.Position - Globals.Ship.Position;
                    distance = tempDistance.Length();
                    // Ship hit radius for player shots is 16; KillShip then awards 150 × wave.
                    if (distance < 16f)
                    {
                        KillShip(Globals.Ship, projectile.Position, true, 0,
                            ExplosionSize.Large);
                        projectile.Free = true;
                        continue;
                    }
                    if (projectile.Free) continue;
                }

                // Check explosions
                foreach (ExplosionSprite explosion in
                    Globals.ExplosionManager.Sprites)
                {
                    if (explosion.Free || !explosion.Collidable) continue;
                    tempDistance = projectile.Position - explosion.Position;
                    // Same 40% reach rule as for enemy shots.
                    distance = tempDistance.Length() * 2.5f;
                    if (distance < explosion.Radius * explosion.RadiusScale)
                    {
                        SpawnExplosion(projectile.Position);
                        projectile.Free = true;
                        break;
                    }
                }
            }

            CheckNuclearMissileCollisions();

            // Check missile calculations
            foreach (MissileSprite missile in
                Globals.ProjectileManager.MissileSprites)
            {
                if (missile.Free) continue;

                // Check player
                if (!Globals.Ship.Free && Globals.Ship.DieTime < 0f)
                {
                    Vector2 tempDistance = missile.Position - Globals.Ship.Position;
                    distance = tempDistance.Length();
                    // Missile against ship uses radius 14; both the missile and the ship are
                    // destroyed.
                    if (distance < 14f)
                    {
                        Globals.Ship.Life = 0f;
                        KillShip(Globals.Ship, missile.Position, true, 0, ExplosionSize.Large);
                        missile.Free = true;
                        break;
                    }
                }

                // Check asteroid collisions
                foreach (Sprite asteroid in Globals.AsteroidManager.Sprites)
                {
                    if (asteroid.Free || asteroid.DieTime >= 0) continue;
                    Vector2 tempDistance = missile.Position - asteroid.Position;
                    distance = tempDistance.Length();
                    if (distance < Constants.AsteroidCollisionRadius * asteroid.Scale)
                    {
                        asteroid.Life = 0f;
                        KillAsteroid(asteroid, missile.Position, true, 0, ExplosionSize.Large);
                        if (!asteroid.Gravity)
                            Globals.State.AsteroidHits += 1;
                        missile.Free = true;
                        break;
                    }
                } 
                if (missile.Free) continue;

                // Spawn explosion on death
                if (missile.Age >= 3f && !missile.enginesOn)
                {
                    Vector2 tempDistance = missile.Position - Globals.Planet.Position;
                    distance = tempDistance.Length();

                    // Missiles reach the planet only after three seconds with engines off; the
                    // shield costs 0.1 per missile.
                    if (distance < 110f && !missile.PassedShield)
                    {
                        Globals.State.ShieldCharge = Math.Max(
                            Globals.State.ShieldCharge - 0.1f, 0f);
                        if (Globals.State.ShieldCharge > 0)
                        {
                            missile.Free = true;
                            SpawnShieldHit(missile.Position);
                            Globals.SpriteExploderManager.SpawnSpriteExploder(
                                missile.Position, Globals.SpriteSheet["Missile1"]);
                            continue;
                        }
                        missile.PassedShield = true;
                    }

                    if (distance < 100f)
                    {
                        if (Globals.Planet.PointCollision(missile.Position))
                        {
                            Globals.State.PlanetHits++;
                            missile.Free = true;
                            SpawnExplosion(missile.Position, true);
                            // As for nukes, enginesOn is false here, so only missiles with
                            // EnginesWereOn false crater the planet, and not in the tutorial.
                            if (missile.EnginesWereOn && !missile.enginesOn)
                            {
                                // Harmless missile
                            }
                            else
                            {
                                if (!Tools.IsTutorialState())
                                {
                                    Globals.Planet.AddCrater(missile.Position, CraterSize.Normal);
                                }
                            }
                        }
                    }
                }
            }

            // Asteroids against planet, satellite and explosions. The test point is a lead point
            // 10 × scale ahead of the asteroid along its velocity, so impacts register at its
            // leading edge.
            foreach (Sprite asteroid in Globals.AsteroidManager.Sprites)
            {
                if (asteroid.Free || asteroid.DieTime >= 0) continue;
                Vector2 front = asteroid.Velocity;
                front.Normalize();
                front *= 10f * asteroid.Scale;
                front += asteroid.Position;

                Vector2 tempDistance = front - Globals.Planet.Position;
                distance = tempDistance.Length();

                if (distance < 110f && !asteroid.PassedShield)
                {
                    float damage;
                    // Shield cost is 0.2 for small asteroids and 0.3 otherwise. While charge
                    // remains the asteroid is removed without scoring: an AsteroidSprite is freed
                    // directly with a break-apart effect, other kinds go through KillAsteroid with
                    // no explosion.
                    if (asteroid.Scale == Constants.AsteroidSmallScale)
                    {
                        damage = 0.2f;
                    }
                    else
                    {
                        damage = 0.3f;
                    }
                    Globals.State.ShieldCharge = Math.Max(
                        Globals.State.ShieldCharge - damage, 0f);
                    if (Globals.State.ShieldCharge > 0f)
                    {
                        SpawnShieldHit(asteroid.Position);
                        if (asteroid is AsteroidSprite)
                        {
                            Globals.SpriteExploderManager.SpawnSpriteExploder(asteroid.Position,
                                Globals.AsteroidManager.AsteroidTextures[
                                    ((AsteroidSprite)asteroid).TextureIndex]);
                            asteroid.Free = true;
                        }
                        else
                        {
                            KillAsteroid(asteroid, front, false, 0, ExplosionSize.None);
                        }
                        continue;
                    }
                    asteroid.PassedShield = true;
                }

                if (distance < 100f)
                {
                    // Ground impact needs solid ground at the lead point, or the point within 5
                    // units of the centre, so an asteroid reaching an emptied core still dies.
                    // Small asteroids leave normal craters, others large ones; tutorial hits are
                    // counted separately.
                    if (Globals.Planet.PointCollision(front) || distance < 5f)
                    {
                        KillAsteroid(asteroid, front, false, 0);
                        if (!Globals.State.GameOver)
                        {
                            Globals.PlayerManager.VibratePlayers();
                        }
                        if (asteroid.Scale == Constants.AsteroidSmallScale)
                        {
                            Globals.Planet.AddCrater(front, CraterSize.Normal);
                        }
                        else
                        {
                            Globals.Planet.AddCrater(front, CraterSize.Large);
                        }
                        if (Tools.IsTutorialState())
                        {
                            Globals.TutorialState.PlanetHits++;
                        }
                        continue;
                    }
                }
                // Collision with the live, vulnerable satellite uses a radius 35% larger than for
                // projectiles; both die with no score, and non-gravity asteroids still count
                // toward AsteroidHits.
                if (!Tools.IsTutorialState() && Globals.Satellite.DeadTime < 0f &&
                    Globals.Satellite.InvulnerableTime < 0f && !Globals.State.GameOver)
                {
                    tempDistance = asteroid.Position - Globals.Satellite.Position;
                    distance = tempDistance.Length();
                    if (distance < Constants.AsteroidCollisionRadius * asteroid.Scale * 1.35f)
                    {
                        KillAsteroid(asteroid, asteroid.Position, false, 0);
                        Globals.PlayerManager.VibratePlayers();
                        if (!asteroid.Gravity)
                            Globals.State.AsteroidHits += 1;
                        KillSatellite(Globals.Satellite.Position, false);
                        continue;
                    }
                }

                // Check explosions
                foreach (ExplosionSprite explosion in
                    Globals.ExplosionManager.Sprites)
                {
                    if (Globals.State.GameOver) break;
                    if (explosion.Free || !explosion.Collidable) continue;
                    distance = (asteroid.Position - explosion.Position).Length();
                    // 0.1 is added before comparing, so a hit needs the asteroid closer than reach
                    // − 0.1. Chain kills award a 50-point bonus.
                    distance += 0.1f;
                    if (distance < explosion.Radius * explosion.RadiusScale)
                    {
                        KillAsteroid(asteroid, asteroid.Position, true, 50);
                        if (asteroid.Gravity) break;
                        Globals.State.AsteroidHits += 1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fires the pending delayed state once enough time has passed. The countdown is frozen
        /// while Paused, and nothing happens if the game is already in the scheduled state.
        /// SetGameState clears the schedule itself, so a 2.5-second schedule at 60 frames per
        /// second fires once, after about 150 frames.
        /// </summary>
        private void CheckScheduledStateChange()
        {
            if (Globals.State.State == GameState.Paused)
            {
                return;
            }

            if (Globals.State.ScheduledState == GameState.None)
                return;

            Globals.State.ScheduledElapsed +=
                Globals.ElapsedTime;
            if (Globals.State.ScheduledElapsed >= Globals.State.ScheduledDelay)
            {
                if (Globals.State.State != Globals.State.ScheduledState)
                {
                    SetGameState(Globals.State.ScheduledState);
                }
            }
        }

        /// <summary>
        /// Records the finished game's score. Trial games, games without a signed-in owner and zero
        /// scores skip recording. Otherwise the score is inserted into the matching list, sorted,
        /// trimmed to 10, and its index decides between TopTenDisplay and HighScoreDisplay.
        /// Single-player scores from an owner signed in online also go to the shared table, whose
        /// position arrives later in GlobalHighScoresChanged.
        /// </summary>
        private void AddHighScore()
        {
            Globals.LastHighScoreIndex = -1;
            Globals.LastGlobalHighScoreIndex = -1;
            Globals.LastCooperativeHighScoreIndex = -1;

            if (Guide.IsTrialMode)
            {
                SetGameState(GameState.MainMenu);
                Globals.UserInterfaceManager.ShowTimedLabel(
                    "Purchase the full game to enable high score tracking.");
                return;
            }

            // Gamer.SignedInGamers is indexed by the owner's pad; an empty slot means nobody is
            // signed in there. The warning appears only when there was a score to lose.
            if (Gamer.SignedInGamers[Globals.GameOwner.Index] == null
                || Globals.State.Score == 0)
            {
                SetGameState(GameState.HighScoreDisplay);
                if (Globals.State.Score != 0)
                {
                    Globals.UserInterfaceManager.ShowTimedLabel(
                        "Controlling player is not signed on. High scores will not be tracked or saved");
                }
                return;
            }

            HighScore current = new HighScore();
            current.PlayerName = Gamer.SignedInGamers[Globals.GameOwner.Index].Gamertag;
            current.Score = Globals.State.Score;
            current.Wave = Globals.State.Wave;
            current.Type = GameType.Normal;
            if (Globals.MaxPlayers == 1)
            {
                current.Mode = GameMode.SinglePlayer;
            }
            else
            {
                current.Mode = GameMode.Cooperative;
            }
            List<HighScore> scores =
                Tools.GetHighScoresFromDifficulty(Globals.State.Difficulty,
                    current.Mode);
            // Sorted with HighScore's own ordering, then entries past the tenth are dropped from
            // the end. If the new score falls off, IndexOf returns -1: with ten better scores
            // listed, the new entry lands eleventh, is removed, and HighScoreDisplay follows.
            scores.Add(current);
            scores.Sort();
            while (scores.Count > 10)
            {
                scores.RemoveAt(scores.Count - 1);
            }

            if (current.Mode == GameMode.SinglePlayer)
            {
                if (Gamer.SignedInGamers[Globals.GameOwner.Index].IsSignedInToLive)
                {
                    // Kept for GlobalHighScoresChanged, which later finds this score's position in
                    // the shared table.
                    lastGlobalScore = Highscores.HighscoreComponent.Global.
                        SetNewScore(Globals.GameOwner.Index, current.Score,
                        Globals.State.Difficulty, current.Wave);
                }
            }

            if (current.Mode == GameMode.SinglePlayer)
            {
                Globals.LastHighScoreIndex = scores.IndexOf(current);
            }
            else
            {
                Globals.LastCooperativeHighScoreIndex = scores.IndexOf(current);
            }

            if (Globals.LastHighScoreIndex >= 0 ||
                Globals.LastCooperativeHighScoreIndex >= 0)
            {
                SetGameState(GameState.TopTenDisplay);
                Globals.UserInterfaceManager.ClearHighScoreCache();
                return;
            }
            SetGameState(GameState.HighScoreDisplay);
        }

        /// <summary>
        /// Join-screen input for up to four gamepads. A joins, a second A marks ready (only with
        /// two or more players); B unreadies, then leaves, and from a pad with no player returns to
        /// the main menu. X opens sign-in for an unsigned player, Y cycles control sets. When
        /// everyone is ready the game starts. Returns true when the rest of Update should be
        /// skipped this frame.
        /// </summary>
        private bool CheckForNewPlayer()
        {
            Player player;
            bool retval = false;

            if (Globals.GameOwner == null) return false;
            if (!Globals.GameOwner.IndexSet) return false;

            // Pads are polled in order 0 to 3; only connected standard gamepads count.
            for (int x = 0; x <= 3; x++)
            {
                PlayerIndex index = (PlayerIndex)x;
                GamePadCapabilities capabilities = GamePad.GetCapabilities(index);

                if (capabilities.IsConnected && capabilities.GamePadType == GamePadType.GamePad)
                {
                    if (Globals.InputManager.KeyPressed(index, Buttons.A))
                    {
                        player = Globals.PlayerManager.FindOrAddByIndex(index);
                        player.IndexSet = true;
                        if (!player.JoinedGame)
                        {
                            player.JoinedGame = true;
                            // Any join unreadies everyone, so all players confirm again with the
                            // new roster.
                            foreach (Player p in Globals.PlayerManager.Players)
                            {
                                p.ReadyForGame = false;
                            }
                            if (continuingCooperative)
                            {
                                Globals.PlayerManager.MatchPreviousPlayer(player);
                            }
                        }
                        else
                        {
                            if (Globals.PlayerManager.Players.Count > 1)
                            {
                                player.ReadyForGame = true;
                            }
                            else
                            {
                                Globals.SoundManager.PlayDeniedSound();
                                Globals.UserInterfaceManager.ShowTimedLabel(
                                    "Multiplayer games require at least two players.");
                            }
                        }
                        PlayMenuClick();
                        retval = false;
                    }

                    if (Globals.InputManager.KeyPressed(index, Buttons.B))
                    {
                        player = Globals.PlayerManager.FindByIndex(index);
                        if (player != null)
                        {
                            if (player.ReadyForGame)
                            {
                                player.ReadyForGame = false;
                            }
                            else
                            {
                                player.JoinedGame = false;
                                Globals.PlayerManager.RemovePlayer(player);
                                foreach (Player p in Globals.PlayerManager.Players)
                                {
                                    p.ReadyForGame = false;
                                }
                            }
                            PlayMenuClick();
                            retval = false;
                        }
                        else
                        {
                            SetGameState(GameState.MainMenu);
                            PlayMenuClick();
                            return true;
                        }
                    }

                    if (Globals.InputManager.KeyPressed(index, Buttons.X))
                    {
                        player = Globals.PlayerManager.FindByIndex(index);
                        if (player != null)
                        {
                            if (!player.IsSignedIn)
                            {
                                try
                                {
                                    // The sign-in guide is requested with four panes and without
                                    // restricting to online accounts; a failure is reported on
                                    // screen instead of propagating.
                                    Guide.ShowSignIn(4, false);
                                    PlayMenuClick();
                                    retval = false;
                                }
                                catch
                                {
                                    Globals.UserInterfaceManager.ShowTimedLabel(
                                        "Unable to display signin guide.");
                                    retval = false;
                                }
                            }
                        }
                    }

                    if (Globals.InputManager.KeyPressed(index, Buttons.Y))
                    {
                        player = Globals.PlayerManager.FindByIndex(index);
                        if (player != null && player.JoinedGame)
                        {
                            // Cycles ControllerSet through three values: 0, 1, 2, then back to 0.
                            int newValue = (int)player.Controls.ControllerSet;
                            newValue = (newValue + 1) % 3;
                            Tools.UpdateControlsFromControllerSet(player, (ControllerSet)newValue);
                            PlayMenuClick();
                            retval = true;
                        }
                    }
                }
            }

            // Checked after all pads so a ready press this frame can start the game;
            // StartCooperativeGame1 adds a two-second delay.
            if (Globals.PlayerManager.PlayersAreReady())
            {
                SetGameState(GameState.StartCooperativeGame1);
                return true;
            }
            return retval;
        }

        /// <summary>
        /// In automatic attract mode, Start on any connected gamepad returns to the title screen
        /// and moves the camera to the menu.
        /// </summary>
        private bool LeaveAttractModeCheck()
        {
            for (int x = 0; x <= 3; x++)
            {
                PlayerIndex index = (PlayerIndex)x;
                GamePadCapabilities capabilities = GamePad.GetCapabilities(index);

                if (capabilities.IsConnected && capabilities.GamePadType == GamePadType.GamePad)
                {
                    if (Globals.InputManager.KeyPressed(index, Buttons.Start))
                    {
                        // Leave attract mode
                        SetGameState(GameState.SplashScreen);
                        CameraToMenu();
                        PlayMenuClick();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Claims the game for the first pad, lowest index first, pressing Start or A. Does nothing
        /// once an owner with a set index exists. The new owner also becomes the controlling
        /// player.
        /// </summary>
        private void IdentifyGameOwner()
        {
            if (Globals.GameOwner != null && Globals.GameOwner.IndexSet) return;
            for (int x = 0; x <= 3; x++)
            {
                PlayerIndex index = (PlayerIndex)x;
                GamePadCapabilities capabilities = GamePad.GetCapabilities(index);

                if (capabilities.IsConnected && capabilities.GamePadType == GamePadType.GamePad)
                {
                    if (Globals.InputManager.KeyPressed(index, Buttons.Start) ||
                        Globals.InputManager.KeyPressed(index, Buttons.A))
                    {
                        Globals.GameOwner = Globals.PlayerManager.CreatePlayer(index);

                        Globals.GameOwner.Index = index;
                        Globals.GameOwner.IndexSet = true;
                        Globals.ControllingPlayer = Globals.GameOwner;
                        // Storing the inverse guarantees the trial check in the next Update
                        // differs and runs HandleTrialModeChange for this owner.
                        lastTrialModeValue = !Guide.IsTrialMode;
                        PlayMenuClick();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// AllowUnlock ends true only in trial mode with a controlling player that exists, has a
        /// pad, is signed in and may purchase content. The checks run in order and later ones are
        /// skipped once it is false, which avoids dereferencing a missing player or gamer.
        /// </summary>
        private void HandleTrialModeChange()
        {
            Globals.AllowUnlock = true;
            if (!Guide.IsTrialMode)
            {
                Globals.AllowUnlock = false;
            }
            if (Globals.AllowUnlock && Globals.ControllingPlayer == null)
            {
                Globals.AllowUnlock = false;
            }
            if (Globals.AllowUnlock && !Globals.ControllingPlayer.IndexSet)
            {
                Globals.AllowUnlock = false;
            }
            if (Globals.AllowUnlock && Gamer.SignedInGamers[Globals.ControllingPlayer.Index] == null)
            {
                Globals.AllowUnlock = false;
            }
            if (Globals.AllowUnlock)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[Globals.ControllingPlayer.Index];
                if (!gamer.Privileges.AllowPurchaseContent)
                {
                    Globals.AllowUnlock = false;
                }
            }
            Globals.UserInterfaceManager.HandleTrialModeChange();
        }

        /// <summary>
        /// Advances any camera transition and updates the planet model. Progress moves by speed ×
        /// frame time in the set direction, clamped to 0..1: at speed 0.5 and 1/60 s it moves about
        /// 0.0083 per frame, two seconds for a full move. SmoothStep eases the positions at both
        /// ends.
        /// </summary>
        private void UpdateCameraValues(GameTime gameTime)
        {
            if (cameraTransitionTime >= 0f)
            {
                cameraTransitionTime += cameraTransitionSpeed *
                    Globals.ElapsedTime * cameraTransitionDirection;
                cameraTransitionTime = MathHelper.Clamp(cameraTransitionTime,
                    0f, 1f);
                camera.fLocalPosition = Vector3.SmoothStep(cameraStartPosition,
                    cameraEndPosition, cameraTransitionTime);
                planetModel.SetLightPosition(Vector3.SmoothStep(lightStartPosition,
                    lightEndPosition, cameraTransitionTime));

                // Clamping makes the end values exact, so comparing with 0 and 1 is reliable. On
                // arrival the location is adopted, the transition marked idle, the planet's
                // shields and base powered up outside the tutorial, and sprites shown.
                if (cameraTransitionTime == 0f || cameraTransitionTime == 1f)
                {
                    cameraLocation = cameraTargetLocation;
                    cameraTransitionTime = -1f;
                    if (!Tools.IsTutorialState())
                    {
                        Globals.Planet.ShieldsPowerUp();
                        Globals.Planet.BasePowerup();
                    }
                    canShowSprites = true;
                }
                else
                {
                    canShowSprites = false;
                }
            }
            else
            {
                canShowSprites = true;
            }
            camera.Update(gameTime);

            // The planet spins at 4 degrees per second only in states Tools.RotatePlanetState
            // accepts; the angle drives the cloud rotation matrix.
            if (Tools.RotatePlanetState())
            {
                planetAngle += MathHelper.ToRadians(4f) *
                    (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            Matrix stationaryCloudsAngle = Matrix.CreateRotationY(planetAngle);

            planetModel.SetCameraValues(camera.Position,
                stationaryCloudsAngle, camera.ViewMatrix,
                camera.ProjectionMatrix);

            planetModel.Update(gameTime);
        }

        private void TutorialUpdate(GameTime gameTime)
        {
            Globals.TutorialData.Update(gameTime);
        }

        private void AttractModeUpdate(GameTime gameTime)
        {
        }

        /// <summary>
        /// Handles modal screens for the controlling player and returns true when the rest of
        /// Update should be skipped. Most modal states return true every frame so menu navigation
        /// cannot run underneath; QuickStartHelp and MainMenu only do so when they act, and
        /// SetHudPosition returns false after adjusting.
        /// </summary>
        private bool CheckDialogBoxInput()
        {
            if (Globals.State.State == GameState.QuickStartHelp)
            {
                // Either button confirms the quick-start help and begins the game with the camera
                // moving to the play view.
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.Start) ||
                    Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    CameraToPlay();
                    SetGameState(GameState.Starting);
                    return true;
                }
            }

            if (Globals.State.State == GameState.MainMenu)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    Globals.UserInterfaceManager.ResetWindowAnimation();
                    SetGameState(GameState.SplashScreen);
                    PlayMenuClick();
                    return true;
                }
            }

            if (Globals.State.State == GameState.RestartSplash)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    SetGameState(GameState.SplashScreen);
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.NoPurchaseAllowed)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    SetGameState(GameState.Pop);
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.WhyBuy)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    if (Globals.BuyBackToMenu)
                    {
                        SetGameState(GameState.MainMenu);
                    }
                    else
                    {
                        SetGameState(GameState.QuitFade);
                    }
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    SetGameState(GameState.UnlockGame);
                }
                return true;
            }

            if (Globals.State.State == GameState.SelectControls)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(Globals.State.LastState);
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.LeftShoulder))
                {
                    // LB steps back through the three control sets with wrap, 0 going to 2; RB
                    // below steps forward modulo 3. Cached control text and the tutorial message
                    // are refreshed to show the new set.
                    int newValue = (int)Globals.ControllingPlayer.Controls.ControllerSet;
                    if (newValue == 0)
                    {
                        newValue = 2;
                    }
                    else
                    {
                        newValue--;
                    }
                    Tools.UpdateControlsFromControllerSet(
                        Globals.ControllingPlayer, (ControllerSet)newValue);
                    Globals.UserInterfaceManager.ClearStringCache("controlset");
                    Globals.UserInterfaceManager.FixupTutorialMessage();
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.RightShoulder))
                {
                    int newValue = (int)Globals.ControllingPlayer.Controls.ControllerSet;
                    newValue = (newValue + 1) % 3;
                    Tools.UpdateControlsFromControllerSet(
                        Globals.ControllingPlayer, (ControllerSet)newValue);
                    Globals.UserInterfaceManager.ClearStringCache("controlset");
                    Globals.UserInterfaceManager.FixupTutorialMessage();
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.ControlsDisplay)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(GameState.Paused);
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.QuitPrompt)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    SetGameState(GameState.QuitGame);
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(GameState.Paused);
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.QuitTutorialPrompt)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    SetGameState(GameState.TutorialQuit);
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(GameState.Paused);
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.RestartPrompt)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    SetGameState(GameState.Restart);
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(GameState.Paused);
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.HighScoreDisplay)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.RightShoulder))
                {
                    Globals.UserInterfaceManager.NextHighScores();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.LeftShoulder))
                {
                    Globals.UserInterfaceManager.PreviousHighScores();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.X))
                {
                    Globals.UserInterfaceManager.ToggleGlobalHighScores();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(GameState.MainMenu);
                    PlayMenuClick();
                }

                if (Globals.UserInterfaceManager.CurrentHighScoresType ==
                    UserInterfaceManager.HighScoresType.Global)
                {
                    if (Globals.InputManager.KeyDown(Globals.ControllingPlayer.Index, Buttons.DPadDown) ||
                        Globals.InputManager.KeyDown(Globals.ControllingPlayer.Index, Buttons.LeftThumbstickDown))
                    {
                        // Auto-repeat: the first held frame sets the timer to 1, which already
                        // exceeds 0.1, so the list scrolls at once; after that it scrolls each
                        // time 0.1 s has accumulated. Releasing resets it to -1.
                        if (scoreScrollTimer < 0f)
                        {
                            scoreScrollTimer = 1f;
                        }
                        else
                        {
                            scoreScrollTimer += Globals.ElapsedTime;
                        }
                        if (scoreScrollTimer >= 0.1f)
                        {
                            Globals.UserInterfaceManager.ScrollScoreDown();
                            scoreScrollTimer = 0f;
                        }
                    }
                    else if (Globals.InputManager.KeyDown(Globals.ControllingPlayer.Index, Buttons.DPadUp) ||
                        Globals.InputManager.KeyDown(Globals.ControllingPlayer.Index, Buttons.LeftThumbstickUp))
                    {
                        if (scoreScrollTimer < 0f)
                        {
                            scoreScrollTimer = 1f;
                        }
                        else
                        {
                            scoreScrollTimer += Globals.ElapsedTime;
                        }
                        if (scoreScrollTimer >= 0.1f)
                        {
                            Globals.UserInterfaceManager.ScrollScoreUp();
                            scoreScrollTimer = 0f;
                        }
                    }
                    else
                    {
                        scoreScrollTimer = -1f;
                    }
                }

                return true;
            }

            if (Globals.State.State == GameState.HelpDisplay)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.RightShoulder))
                {
                    Globals.UserInterfaceManager.NextHelp();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.LeftShoulder))
                {
                    Globals.UserInterfaceManager.PreviousHelp();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(GameState.HowToPlayMenu);
                    PlayMenuClick();
                }
                return true;
            }

            if (Globals.State.State == GameState.SetHudPosition)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    SetGameState(Globals.State.LastState);
                    PlayMenuClick();
                    return true;
                }
                Vector2 thumbstickVector = Tools.GetThumbstickVector(
                    Globals.ControllingPlayer);
                // The stick moves the HUD position by stick length × frame time, left or right by
                // the sign of X, clamped to 0..1, so full tilt crosses the range in one second. It
                // reads the controlling player's stick and writes the game owner's preferences.
                if (thumbstickVector != Vector2.Zero)
                {
                    float originalValue = Globals.GameOwner.Preferences.HudPosition;
                    float dx = thumbstickVector.Length() * Globals.ElapsedTime;
                    if (thumbstickVector.X < 0)
                    {
                        dx = -dx;
                    }
                    Globals.GameOwner.Preferences.HudPosition = MathHelper.Clamp(
                        originalValue + dx, 0f, 1f);
                }
            }
            return false;
        }

        /// <summary>
        /// Counts idle time on the title and main menu; when it reaches AttractModeDelay, automatic
        /// attract mode starts and the caller skips the rest of the frame.
        /// </summary>
        bool CheckAttractMode()
        {
            if (Globals.State.State == GameState.SplashScreen ||
                Globals.State.State == GameState.MainMenu)
            {
                attractModeTimer += Globals.ElapsedTime;
                if (attractModeTimer >= Constants.AttractModeDelay)
                {
                    Globals.AttractModeAuto = true;
                    SetGameState(GameState.StartAttractMode);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One frame. Order: time and input refresh, sound and high scores, then early exits for
        /// the guide overlay, lost focus, a pending sign-in restart and attract-mode start. Then
        /// background, camera, AI ignore list, trial and storage checks, tutorial and join input,
        /// scheduled changes, player and UI updates, owner detection, modal dialogs, menu
        /// navigation, and finally gameplay simulation in game-update states.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // ElapsedTime and GameTime are published first because the managers and timers read
            // them during this frame.
            Globals.ElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Globals.GameTime = gameTime;
            base.Update(gameTime);
            // Falls back to the owner when nothing else controls the menus; both can still be null
            // before a pad claims the game.
            if (Globals.ControllingPlayer == null)
            {
                Globals.ControllingPlayer = Globals.GameOwner;
            }

            Globals.SoundManager.Update(gameTime);
            // High score traffic starts only after storage has loaded.
            if (Globals.StorageManager.LoadingState == LoadingState.Loaded)
            {
                highScoreComponent.Update(gameTime);
            }

            // Gamer services are skipped in logo states; elsewhere an open guide pauses effects
            // and ends the frame.
            if (!Tools.IsLogoState())
            {
                Globals.GamerServices.Update(gameTime);
                if (Guide.IsVisible)
                {
                    Globals.SoundManager.PauseEffects();
                    wasInactive = true;
                    return;
                }
            }

            if (!IsActive)
            {
                Globals.SoundManager.PauseEffects();
                wasInactive = true;
                return;
            }

            // The first normal frame after an interruption resumes the effects paused above.
            if (wasInactive)
            {
                Globals.SoundManager.ResumeEffects();
                wasInactive = false;
            }

            // Sign-in changes on the owner's pad take effect here, within the game's own update
            // rather than inside the event.
            if (restartSplash)
            {
                SetGameState(GameState.RestartSplash);
                restartSplash = false;
                return;
            }

            if (CheckAttractMode())
            {
                return;
            }

            // Outside play, tutorial and loading, the background is flagged for rebuilding each
            // frame.
            if (!Tools.IsPlayingState() && !Tools.IsTutorialState() && Globals.State.State != GameState.Loading)
            {
                nebulaBackground.RebuildBackground = true;
            }
            nebulaBackground.Update(gameTime);
            UpdateCameraValues(gameTime);
            UpdateAIIgnoreTargets();

            // Detect if we are out of trial mode
            if (Guide.IsTrialMode != lastTrialModeValue)
            {
                // A change in trial status recomputes AllowUnlock; if the purchase screen is
                // showing and the game is now full, the player is sent to the main menu.
                HandleTrialModeChange();
                lastTrialModeValue = Guide.IsTrialMode;
                if (Globals.State.State == GameState.WhyBuy)
                {
                    if (!Guide.IsTrialMode)
                    {
                        SetGameState(GameState.MainMenu);
                    }
                }
            }

            Globals.StorageManager.Update();
            // Storage failures are reported and then forced to a finished state (Loaded, Saved) so
            // the check does not fire again; either error moves to LoadComplete, which schedules
            // the main menu, with effects volume at full. A load error also ends the frame.
            if (Globals.StorageManager.LoadingState == LoadingState.Error &&
                Globals.State.State == GameState.Loading)
            {
                Globals.UserInterfaceManager.ShowTimedLabel(
                    "An error occurred during loading.");
                Globals.SoundManager.SetEffectsVolume(1f);
                SetGameState(GameState.LoadComplete);
                Globals.StorageManager.Reset();
                Globals.StorageManager.LoadingState = LoadingState.Loaded;
                Globals.StorageManager.SavingState = SavingState.Saved;
                return;
            }
            else if (Globals.StorageManager.SavingState == SavingState.Error)
            {
                Globals.UserInterfaceManager.ShowTimedLabel(
                    "An error occurred during saving.");
                Globals.SoundManager.SetEffectsVolume(1f);
                SetGameState(GameState.LoadComplete);
                Globals.StorageManager.Reset();
                Globals.StorageManager.LoadingState = LoadingState.Loaded;
                Globals.StorageManager.SavingState = SavingState.Saved;
            }

            // Successful load: sound effects follow the owner's saved preference before moving on.
            // GameOwner is dereferenced here; the title screen starts the load only once an owner
            // is identified.
            if (Globals.StorageManager.LoadingState == LoadingState.Loaded &&
                Globals.State.State == GameState.Loading)
            {
                if (Globals.GameOwner.Preferences.EffectsEnabled)
                {
                    Globals.SoundManager.EnableEffects();
                }
                else
                {
                    Globals.SoundManager.DisableEffects();
                }
                SetGameState(GameState.LoadComplete);
            }

            if (Tools.IsPausedState() || (!Tools.IsPlayingState() && !Tools.IsTutorialState()))
            {
                Globals.PlayerManager.StopTargetingCursor();
            }

            if (Tools.IsTutorialState())
            {
                TutorialUpdate(gameTime);
            }

            // In TutorialWait, A moves on to the next tutorial step after a short delay.
            if (Globals.State.State == GameState.TutorialWait)
            {
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    SetGameState(GameState.TutorialTransitionDelay);
                    PlayMenuClick();
                    return;
                }
            }
            else if (Globals.TutorialState.Waiting)
            {
                // While the tutorial waits on a timed step, A skips the wait by making the pending
                // schedule count as elapsed, so it fires at the next check.
                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A))
                {
                    Globals.TutorialState.Waiting = false;
                    Globals.State.ScheduledElapsed = Globals.State.ScheduledDelay;
                    PlayMenuClick();
                    return;
                }
            }

            if (Globals.State.State == GameState.PlayerJoin)
            {
                if (CheckForNewPlayer())
                {
                    return;
                }
            }

            // Delayed transitions fire before players and UI update, so they see the new state in
            // the same frame.
            CheckScheduledStateChange();

            Globals.PlayerManager.Update(gameTime);

            Globals.UserInterfaceManager.Update(gameTime);

            // During the logo a Start or A press claims the game and cuts to LogoTransition;
            // nothing else runs during logo states.
            if (Globals.State.State == GameState.LogoScreen ||
                Globals.State.State == GameState.StartLogoScreen)
            {
                IdentifyGameOwner();
                if (Globals.GameOwner != null && Globals.GameOwner.IndexSet)
                {
                    SetGameState(GameState.LogoTransition);
                }
                return;
            }

            // On the title screen, claiming the game starts loading that player's data.
            if (Globals.State.State == GameState.SplashScreen)
            {
                IdentifyGameOwner();
                if (Globals.GameOwner != null && Globals.GameOwner.IndexSet)
                {
                    SetGameState(GameState.StartLoad);
                }
                return;
            }

            if (Globals.State.State == GameState.Disconnect)
            {
                if (Globals.PlayerManager.PlayersReconnected())
                {
                    SetGameState(GameState.Resume);
                    return;
                }
            }

            // Modal screens consume input here before menus or gameplay see it.
            if (CheckDialogBoxInput())
            {
                return;
            }

            if (Globals.GameOwner != null)
            {
                Globals.GameOwner.HandleBackgroundChangeInput();
            }

            // Menu navigation needs a controlling player with a known pad. Start on the pause menu
            // resumes; otherwise down and up move the selection, A or a left stick press selects,
            // and B goes back.
            if (Tools.IsMenuState())
            {
                if (!Globals.ControllingPlayer.IndexSet) return;

                if (Globals.State.State == GameState.Paused)
                {
                    if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.Start))
                    {
                        PlayMenuClick();
                        SetGameState(GameState.Resume);
                        return;
                    }
                }

                if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.DPadDown) ||
                    Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.LeftThumbstickDown))
                {
                    Globals.UserInterfaceManager.MenuManager.NextMenuItem();
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.DPadUp) ||
                    Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.LeftThumbstickUp))
                {
                    Globals.UserInterfaceManager.MenuManager.PreviousMenuItem();
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.A) ||
                         Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.LeftStick))
                {
                    Globals.UserInterfaceManager.MenuManager.MenuItemSelected();
                    PlayMenuClick();
                }
                else if (Globals.InputManager.KeyPressed(Globals.ControllingPlayer.Index, Buttons.B))
                {
                    Globals.UserInterfaceManager.MenuManager.ActivatePreviousMenu();
                    PlayMenuClick();
                }
            }
            else if (Tools.IsGameUpdateState())
            {
                // During play the owner controls the menus again unless a pause below hands
                // control to the pausing player.
                Globals.ControllingPlayer = Globals.GameOwner;

                if (Globals.State.State == GameState.Playing)
                {
                    // Only time spent in Playing counts toward ShipEarliestSpawnTime.
                    Globals.State.TotalGameTime += Globals.ElapsedTime;
                }

                if (Globals.AttractModeAuto)
                {
                    if (LeaveAttractModeCheck()) return;
                }

                // A lost controller pauses into Disconnect, with the state pushed for the later
                // Resume, except in attract mode.
                if (Globals.PlayerManager.PlayersDisconnected())
                {
                    if (!Globals.AttractMode)
                    {
                        PushState();
                        PlayMenuClick();
                        SetGameState(GameState.Disconnect);
                        return;
                    }
                }
                // Any player can pause; that player then drives the pause menu.
                Player playerPause = Globals.PlayerManager.CheckPause();
                if (playerPause != null)
                {
                    Globals.ControllingPlayer = playerPause;
                    PushState();
                    PlayMenuClick();
                    SetGameState(GameState.Paused);
                    return;
                }

                Globals.PlayerManager.HandlePlayerInput();

                // Everything moves before CheckCollisions so collisions use this frame's
                // positions.
                Globals.Planet.Update(gameTime);
                Globals.Satellite.Update(gameTime);
                Globals.AsteroidManager.Update(gameTime);
                Globals.ExplosionManager.Update(gameTime);
                Globals.ProjectileManager.Update(gameTime);
                Globals.TractorBeamManager.Update(gameTime);
                Globals.PowerupManager.Update(gameTime);
                Globals.ScoreSpriteManager.Update(gameTime);
                Globals.SpriteExploderManager.Update(gameTime);
                Globals.Ship.Update(gameTime);

                Globals.ShockwaveShader.Update(gameTime);
                Globals.BigGunShader.Update(gameTime);

                CheckCollisions();

                // After ShipEarliestSpawnTime of play, one spawn roll per second. Random.Next(100)
                // gives 0..99 and has to be at least 100 − ShipChance: ShipChance 2 accepts 98 and
                // 99, a 2% chance, and a fractional 2.6 also accepts only 98 and 99. WaveShips
                // limits spawns to ShipMaxPerWave.
                if (Globals.State.TotalGameTime >= Constants.ShipEarliestSpawnTime)
                {
                    if (Globals.State.State == GameState.Playing && !Globals.State.GameOver)
                    {
                        shipSpawnTimer += Globals.ElapsedTime;
                        if (shipSpawnTimer >= 1f)
                        {
                            bool spawn = Globals.RandomNumber.Next(100) >=
                                (100f - Constants.ShipChance);
                            if (spawn && Globals.State.WaveShips < Constants.ShipMaxPerWave)
                            {
                                SpawnShip();
                                Globals.State.WaveShips++;
                            }
                            shipSpawnTimer = 0f;
                        }
                    }
                }

                // Wave flow outside the tutorial: once WaveAsteroids reaches AsteroidsPerWave, the
                // game waits for the field to clear (ship gone, no asteroids or powerups, not game
                // over) and then starts the wave transition. Before that, asteroids spawn every
                // AsteroidInterval seconds while Playing, or every half second once the game is
                // over.
                if (!Tools.IsTutorialState())
                {
                    if (Globals.State.WaitForWaveEnd)
                    {
                        if (!Globals.State.GameOver && Globals.Ship.Free &&
                            Globals.AsteroidManager.AsteroidCount == 0 &&
                            Globals.PowerupManager.PowerupCount == 0)
                        {
                            SetGameState(GameState.WaveTransitionWait);
                        }
                    }
                    else
                    {
                        if (Globals.State.WaveAsteroids >= Constants.AsteroidsPerWave)
                        {
                            Globals.State.WaveAsteroids = 0;
                            Globals.State.WaitForWaveEnd = true;
                        }
                        else if (Globals.State.State == GameState.Playing)
                        {
                            if ((Globals.State.GameOver && Globals.State.AsteroidSpawnTime >= 0.5f) ||
                                (Globals.State.AsteroidSpawnTime >= Constants.AsteroidInterval))
                            {
                                Globals.AsteroidManager.SpawnAsteroid();
                                Globals.State.AsteroidSpawnTime = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-pass stencil mask. First the 2D planet sprite is drawn with colour writes off,
        /// stamping 1 into the stencil buffer where it draws. Then the test becomes Equal 1 with
        /// colour writes restored, so the 3D planet model drawn next appears only inside the
        /// sprite's current shape. Callers disable the stencil after drawing the model.
        /// </summary>
        private void PreparePlanetStencilBuffer()
        {
            GraphicsDevice.RenderState.StencilEnable = true;
            GraphicsDevice.RenderState.StencilFunction = CompareFunction.Always;
            GraphicsDevice.RenderState.StencilPass = StencilOperation.Replace;
            GraphicsDevice.RenderState.ReferenceStencil = 1;
            GraphicsDevice.RenderState.ColorWriteChannels =
                ColorWriteChannels.None;
            spriteBatch.Begin();
            Globals.Planet.Draw(spriteBatch, null);
            spriteBatch.End();
            GraphicsDevice.RenderState.StencilEnable = true;
            GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
            GraphicsDevice.RenderState.ReferenceStencil = 1;
            GraphicsDevice.RenderState.ColorWriteChannels =
                ColorWriteChannels.Red | ColorWriteChannels.Green |
                ColorWriteChannels.Blue | ColorWriteChannels.Alpha;
        }

        /// <summary>
        /// Tutorial version of the gameplay drawing. Before the camera reaches the play position
        /// only the planet model is drawn; after that the gameplay layering is used, with the
        /// satellite and target cursor gated by tutorial flags.
        /// </summary>
        private void DrawTutorial(GameTime gameTime)
        {
            if (cameraLocation != CameraLocation.Play)
            {
                planetModel.Alpha = 1f;
                planetModel.Draw(gameTime);
                return;
            }

            float alpha = 1f;
            // After the death sequence the planet fades out: alpha = 1 − PlanetDieTime /
            // PlanetDeathTime, clamped; halfway through the death time it is 0.5.
            if (Globals.State.DeathSequenceOver)
            {
                alpha = 1f - (Globals.State.PlanetDieTime / Constants.PlanetDeathTime);
                alpha = MathHelper.Clamp(alpha, 0f, 1f);
            }

            PreparePlanetStencilBuffer();

            planetModel.Alpha = alpha;
            planetModel.Draw(gameTime);
            GraphicsDevice.RenderState.StencilEnable = false;

            if (canShowSprites)
            {
                spriteBatch.Begin();

                Globals.Planet.PlanetAlpha = alpha;
                Globals.Planet.DrawBase(spriteBatch);

                if (Globals.TutorialState.DrawSatellite)
                {
                    Globals.Satellite.Draw(gameTime);
                }

                spriteBatch.End();
            }
            // The shield is drawn between the two sprite batches, outside Begin/End.
            Globals.Planet.DrawShield(spriteBatch);
            if (canShowSprites)
            {
                spriteBatch.Begin();

                Globals.PowerupManager.DrawSprites(gameTime);
                Globals.Ship.Draw(spriteBatch, shipTexture);
                Globals.ProjectileManager.DrawProjectiles(gameTime);
                Globals.TractorBeamManager.DrawTractorBeams(gameTime);
                Globals.SpriteExploderManager.Draw(gameTime);

                spriteBatch.End();
            }
            Globals.AsteroidManager.Draw(gameTime);
            Globals.ProjectileManager.DrawSmokeTrails();
            Globals.ScoreSpriteManager.Draw(gameTime);
            Globals.ExplosionManager.Draw(gameTime);
            spriteBatch.Begin();
            Globals.ProjectileManager.DrawMissileTargets(spriteBatch);
            if (Globals.TutorialState.DrawTarget)
            {
                Globals.PlayerManager.DrawPlayerTargets();
            }
            spriteBatch.End();
        }

        private void DrawWhyBuy(GameTime gameTime)
        {
        }

        /// <summary>
        /// Renders the scene into MainRenderTarget (except in logo states), switches back to the
        /// back buffer and draws that texture through the shader pass, then the UI and the
        /// full-screen fade.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // Logo states draw only the UI over black, with no render target or post-processing.
            if (Tools.IsLogoState())
            {
                GraphicsDevice.Clear(Color.Black);
            }
            else
            {
                // Crater updates run before MainRenderTarget is bound.
                if (Tools.ShouldUpdateCraters())
                {
                    // Generate planet render target for shaders
                    Globals.Planet.UpdateCraters(spriteBatch, false);
                }

                GraphicsDevice.SetRenderTarget(0, Globals.MainRenderTarget);
                GraphicsDevice.RenderState.AlphaBlendEnable = false;
                // The stencil is cleared to 0 each frame so the mask from
                // PreparePlanetStencilBuffer starts empty.
                GraphicsDevice.Clear(
                    ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil,
                    Color.CornflowerBlue, 1f, 0);
                nebulaBackground.Draw(gameTime);
            }

            if (Globals.State.State == GameState.WhyBuy)
            {
                DrawWhyBuy(gameTime);
            }
            else if (Tools.IsTutorialState())
            {
                DrawTutorial(gameTime);
            }
            else
            if (!Tools.IsPlayingState() && !Tools.IsLogoState())
            {
                planetModel.Alpha = 1f;
                planetModel.Draw(gameTime);
            }

            if (Tools.IsPlayingState())
            {
                // The planet mask is used only once the camera is in the play position; during
                // transitions the model draws unmasked.
                if (cameraLocation == CameraLocation.Play)
                {
                    PreparePlanetStencilBuffer();
                }

                float alpha = 1f;
                if (Globals.State.DeathSequenceOver)
                {
                    alpha = 1f - (Globals.State.PlanetDieTime / Constants.PlanetDeathTime);
                    alpha = MathHelper.Clamp(alpha, 0f, 1f);
                }

                planetModel.Alpha = alpha;
                planetModel.Draw(gameTime);
                GraphicsDevice.RenderState.StencilEnable = false;

                if (canShowSprites)
                {
                    spriteBatch.Begin();

                    Globals.Planet.PlanetAlpha = alpha;
                    Globals.Planet.DrawBase(spriteBatch);
                    Globals.Satellite.Draw(gameTime);

                    spriteBatch.End();
                }
                Globals.Planet.DrawShield(spriteBatch);
                if (canShowSprites)
                {
                    spriteBatch.Begin();

                    Globals.PowerupManager.DrawSprites(gameTime);
                    Globals.Ship.Draw(spriteBatch, shipTexture);
                    Globals.ProjectileManager.DrawProjectiles(gameTime);
                    Globals.TractorBeamManager.DrawTractorBeams(gameTime);
                    Globals.SpriteExploderManager.Draw(gameTime);

                    spriteBatch.End();
                    Globals.AsteroidManager.Draw(gameTime);
                    Globals.ProjectileManager.DrawSmokeTrails();
                    Globals.ScoreSpriteManager.Draw(gameTime);
                    Globals.ExplosionManager.Draw(gameTime);

                    spriteBatch.Begin();
                    Globals.ProjectileManager.DrawMissileTargets(spriteBatch);
                    // Targeting cursors are hidden while paused.
                    if (Globals.State.State != GameState.Paused)
                    {
                        Globals.PlayerManager.DrawPlayerTargets();
                    }
                    spriteBatch.End();

                    GraphicsDevice.RenderState.AlphaBlendEnable = false;
                }
            }

            if (!Tools.IsLogoState())
            {
                // Unbinding the target makes its texture readable; the UI blur and the shaders use
                // that texture this frame.
                GraphicsDevice.SetRenderTarget(0, null);
                Globals.MainRenderTexture = Globals.MainRenderTarget.GetTexture();
                Globals.UserInterfaceManager.UpdateBlur();

                // On the purchase screen and outside play and tutorial, alphaFrame is forced to
                // -1, switching the big gun effect off.
                if (Globals.State.State == GameState.WhyBuy)
                {
                    Globals.BigGunShader.alphaFrame = -1f;
                }
                else if (!Tools.IsPlayingState() && !Tools.IsTutorialState())
                {
                    Globals.BigGunShader.alphaFrame = -1f;
                }

                // Post-process choice: big gun effect when active and sprites are shown, shockwave
                // during play, otherwise the scene drawn without effects.
                if (Globals.BigGunShader.alphaFrame >= 0 && canShowSprites)
                {
                    Globals.BigGunShader.DrawEffects();
                }
                else if (canShowSprites && Tools.IsPlayingState())
                {
                    Globals.ShockwaveShader.DrawEffects();
                }
                else
                {
                    Globals.ShockwaveShader.DrawWithNoEffects();
                }
            }

            Globals.UserInterfaceManager.Draw(gameTime);

            // Fade overlay: black with opacity 1 − screenAlpha; screenAlpha 0.25 gives a 75% black
            // cover.
            if (Globals.UserInterfaceManager.screenAlpha != 1f)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(
                    Globals.WhiteDotTexture,
                    new Rectangle(0, 0, (int)Constants.ScreenSize.X, (int)Constants.ScreenSize.Y),
                    new Color(0f, 0f, 0f, (1f - Globals.UserInterfaceManager.screenAlpha)));
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
