/*
 * Holds shared program state in static fields: per-frame timing, render targets and shaders, the
 * sprite sheet, icons and fonts, and one manager or sprite per game subsystem. It also keeps the
 * high-score lists for each difficulty and mode, plus the current game and tutorial state.
 * RandomNumber and TargetTexture are created when the class initializes. Every other field starts
 * at its default (null, false or zero) and must be assigned before it is read. All members are
 * public and static, so any code can read or replace them, and every part of the running game sees
 * the same values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;
using PlanetLibrary;

namespace Guardian
{
// Static player and program data
public static class Globals
{
    // Graphics data
    public static float ElapsedTime;
    public static GameTime GameTime;
    public static RenderTarget2D MainRenderTarget;
    public static Texture2D MainRenderTexture;
    public static bool AttractMode;
    public static bool AttractModeAuto;
    public static ShockwaveShader ShockwaveShader;
    public static BigGunShader BigGunShader;

    // Sprites and related data
    public static SpriteSheet SpriteSheet;
    public static Texture2D WhiteDotTexture;
    public static SpriteDefinition EscapePodTexture;
    public static Player ControllingPlayer;
    public static Player GameOwner;
    
    // Icons
    public static SpriteDefinition IconLaserCanon;
    public static SpriteDefinition IconPlasmaCanon;
    public static SpriteDefinition IconRailGun;
    public static SpriteDefinition IconMissile;
    public static SpriteDefinition IconNuclearMissile;
    public static SpriteDefinition IconBigGun;
    public static SpriteDefinition IconShield;
    public static SpriteDefinition IconPrimaryPower;
    public static SpriteDefinition IconPrimaryRate;
    public static SpriteDefinition IconPrimaryMax;
    public static SpriteDefinition IconShieldPower;
    public static SpriteDefinition IconShieldRate;
    public static SpriteDefinition IconShieldMax;

    // Manager support
    public static GuardianGame Game;
    public static GamerServicesComponent GamerServices;

    // Characteristics
    public static Rectangle TitleSafeArea;
    public static Rectangle ActionSafeArea;
    public static Vector2 InventoryPosition;
    public static int MaxPlayers;

    // High score support
    public static int LastHighScoreIndex;
    public static int LastGlobalHighScoreIndex;
    public static int LastCooperativeHighScoreIndex;

    /// <summary>
    /// There are eight lists: one per difficulty for solo play and one per difficulty for
    /// cooperative play. Each stays null until assigned.
    /// </summary>
    public static List<HighScore> HighScoresEasy;
    public static List<HighScore> HighScoresNormal;
    public static List<HighScore> HighScoresHard;
    public static List<HighScore> HighScoresLegendary;
    public static List<HighScore> HighScoresCooperativeEasy;
    public static List<HighScore> HighScoresCooperativeNormal;
    public static List<HighScore> HighScoresCooperativeHard;
    public static List<HighScore> HighScoresCooperativeLegendary;
    
    // Text support
    public static SpriteFont Arial14;
    public static SpriteFont Arial16;
    public static SpriteFont ControllerFont;
    
    // Sound support
    public static SoundManager SoundManager;
    
    // User interface support
    public static UserInterfaceManager UserInterfaceManager;
    
    // Content support
    public static StorageManager StorageManager;

    // Engine support
    public static SpriteExploderManager SpriteExploderManager;
    public static IInputManager InputManager;
    
    // Sprites
    public static Random RandomNumber = new Random();
    public static SatelliteSprite Satellite;
    public static ShipSprite Ship;
    /// <summary>
    /// Created at type initialization, so it starts as an empty list rather than null and entries
    /// can be added straight away.
    /// </summary>
    public static List<SpriteDefinition> TargetTexture = new List<SpriteDefinition>();
    public static PlanetSprite Planet;
    public static AsteroidManager AsteroidManager;
    public static ProjectileManager ProjectileManager;
    public static TractorBeamManager TractorBeamManager;
    public static PowerupManager PowerupManager;
    public static ExplosionManager ExplosionManager;
    public static ScoreSpriteManager ScoreSpriteManager;
    public static PlayerManager PlayerManager;
    
    // Game state
    public static MusicState MusicState;
    public static GameStateData State;
    /// <summary>
    /// TutorialStateData is a class, so other variables assigned from this field share the same
    /// object. Its copy constructor gives an independent snapshot instead.
    /// </summary>
    public static TutorialStateData TutorialState;
    public static Tutorial TutorialData;

    // Save game data
    public static bool SavedGameSingleExists;
    public static bool SavedGameCooperativeExists;
    
    // Misc
    public static bool AllowUnlock;
    public static bool ShowInventory;
    public static bool BuyBackToMenu;
    /// <summary>
    /// This flag is separate from TutorialStateData.AllowTargetMove; nothing here keeps the two in
    /// step.
    /// </summary>
    public static bool AllowTargetMove;
}
}
