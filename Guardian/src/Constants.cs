/*
 * Holds the game's tuning values in one static class grouped by subsystem, with no behavior of its
 * own. Members declared const are fixed at compile time and copied into every caller. The static
 * fields can be reassigned at runtime, and every later read sees the new value. The only value
 * computed from another is MenuBounds, which is built from MenuPosition when the type is first
 * initialized.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
public static class Constants
{
    // Variables for external modification (via config file, Marketplace, etc)
    public static int AsteroidsPerWave = 30;
    public static float AttractModeDelay = 60.0f;

    // Main flag to disable nebula animation
    public const bool DisableNebulaAnimation = false;

    // Screen dimensions
    public static Vector2 ScreenCenter = new Vector2(640.0f, 360.0f);
    /// <summary>
    /// ScreenCenter is exactly half of this size (1280 / 2 = 640, 720 / 2 = 360). The two are
    /// independent fields, so changing one does not update the other.
    /// </summary>
    public static Vector2 ScreenSize = new Vector2(1280.0f, 720.0f); // Texture size of the background image
    
    // General constants
    public const int AsteroidTextureCount = 16;
    public const int StartingWave = 1;
    public const int StartingWaveTrialMode = 1;
    public const float MaxScoreSpriteAge = 4.0f;
    public const float CometDeathTime = 2.4f;
    public const float ScoreSpriteFontSize = 20.0f;
    public const int MaxExplosions = 150;
    public const int MaxScheduledExplosions = 50;
    
    // Tutorial constants
    public const int TutorialMessageY = 587;
    public const int TutorialMessageWidth = 900;
    
    // Menu constants
    public const int MenuItemSeparation = 60;
    public static Vector2 MenuPosition = new Vector2(140.0f, 175.0f);
    /// <summary>
    /// Built once, when the class is initialized, as a box 10 pixels up and left of MenuPosition:
    /// (140 - 10, 175 - 10) = (130, 165), 400 wide and 330 tall. Static initializers run in
    /// declaration order, so MenuPosition must stay above this line. Assigning MenuPosition later
    /// does not move these bounds.
    /// </summary>
    public static Rectangle MenuBounds = new Rectangle((int)MenuPosition.X - 10, (int)MenuPosition.Y - 10, 400, 330);
    public static Vector2 TextShadowOffset = new Vector2(2.0f, 2.0f);
    public static Vector2 MenuTextShadowOffset = new Vector2(3.0f, 3.0f);
    
    // Planet constants
    public const float PlanetSize = 200.0f;
    public const float InitialPopulation = 12.1f;
    public const float PlanetDeathTime = 2.0f;
    public const float GravitationalAcceleration = 9.18f;
    /// <summary>
    /// Holds the same coordinates as ScreenCenter in a separate field. Vector2 is a struct, so each
    /// field is its own copy, and moving one leaves the other where it was.
    /// </summary>
    public static Vector2 PlanetPosition = new Vector2(640.0f, 360.0f);
    public static Point PlanetDataSize = new Point(512, 512); // Size of the data used to display the planet's surface
    
    // Shield constants
    public const float ShieldSize = 220.0f;
    public const float BasicShieldChargeRate = 0.0025f;
    
    // Asteroid behavior constants
    public const float CometLife = 3.0f;
    public const float AsteroidLife = 1.0f;
    public const float BonusAsteroidLife = 3.0f;
    public const float CometChance = 8.0f;
    public const float CometSpeed = 35.0f;
    public const float BonusAsteroidSpeed = 35.0f;
    public const float AsteroidDeathTime = 1.1f;
    public const float GameOverAsteroidSpeed = 120.0f;
    public const float GameOverAsteroidInterval = 0.5f;
    
    /// <summary>
    /// Unlike the const entries around them, the fields from here through AsteroidEarliestBonusTime
    /// are static and can be overwritten at runtime. AsteroidCollisionRadius and the two scales
    /// below are const again.
    /// </summary>
    public static float InitialAsteroidSpeed = 10.0f;
    public static float LargeAsteroidChance = 5.0f;
    public static float BonusAsteroidChance = 10.0f;
    public static float AsteroidSpeedMultiplier = 1.07f;
    public static float AsteroidInterval = 2.5f;
    public static float MaxAsteroidSpeed = 28.0f;
    public static float AsteroidEarliestBonusTime = 90.0f;
    public const float AsteroidCollisionRadius = 18.0f;
    public const float AsteroidSmallScale = 0.8f;
    public const float AsteroidLargeScale = 1.3f;
    
    // Projectile constants
    public const float LaserCanonChargeRequirement = 0.125f; // How full a shield must be before the canon can fire (1/8th)
    public const float LaserCanonFireInterval = 0.15f;       // Maximum firing rate
    public const float LaserCanonProjectileSpeed = 175.0f;
    public const float LaserCanonDamage = 1.0f;

    public const float PlasmaCanonChargeRequirement = 0.2f;  // How full a shield must be before the canon can fire (1/5th)
    public const float PlasmaCanonFireInterval = 0.24f;      // Maximum firing rate

    public const float PlasmaCanonProjectileSpeed = 275.0f;
    public const float PlasmaCanonDamage = 3.0f;

    public const float RailGunChargeRequirement = 0.6666667f;    // How full a shield must be before the canon can fire (2/3rds)
    public const float RailGunFireInterval = 2.5f;          // Maximum firing rate
    
    // Satellite constants
    public const float SatelliteOrbitDistanceLaunch = 10.0f;
    public const float SatelliteOrbitDistanceCrash = 10.0f;
    public const float SatelliteOrbitDistanceMax = 142.0f;
    public const float SatelliteLaunchSpeed = 28.0f;
    public const float SatelliteCrashSpeed = 14.0f;
    public const float SatelliteDeathWait = 3.0f;
    public const float SatelliteInvulnerableWait = 10.0f;
    public const float SatelliteFireOffset = 14.0f;
    /// <summary>
    /// This is the only satellite value declared static rather than const, so it alone can be
    /// changed at runtime.
    /// </summary>
    public static float SatelliteOrbitSpeed = 60.0f;
    
    // Target constants
    public const float TargetSpeed = 4500.0f;
    public const float TargetAcceleration = 5500.0f;
    public const int TargetWidth = 32;
    
    // Drone constants
    public const float DroneTurnRate = 5.2359877f;
    public const float DroneAcceleration = 500.0f;
    public const float DroneMaxSpeed = 50.0f;
    public const float DroneParticleSpeed = 200.0f;
    public const int MaxActiveDrones = 20;
    
    // Missile constants
    public const float MissileLaunchSpeed = 60.0f;
    public const float MissileTurnRate = 2.5307274f;
    public const float MissileAcceleration = 250.0f;
    public const float MissileMaxSpeed = 250.0f;
    public const float MissileFuelTime = 6.0f;
    public const int MaxActiveMissiles = 20;
    public const int MaxActiveNuclearMissiles = 10;
    
    // Ship constants
    public const float ShipDeathTime = 1.1f;
    public const float ShipWaypointCount = 3.0f;
    public const float ShipInitialMoveSpeed = 10.0f;
    public const float ShipMoveSpeedMultiplier = 1.05f;	
    public const float ShipMaxMoveSpeed = 30.0f;
    public const float ShipInitialFireTime = 1.5f;
    public const float ShipMinFireInterval = 1.0f;
    public const float ShipInitialFireInterval = 5.0f;
    /// <summary>
    /// From here through ShipEarliestSpawnTime the ship values are static and writable. The ship
    /// entries above them are const.
    /// </summary>
    public static float ShipFireIntervalMultiplier = 0.925f;
    public static int ShipMaxPerWave = 4;
    public static float ShipChance = 2.0f;
    public static float ShipEarliestSpawnTime = 30.0f;
    
    // Tractor beam constants
    public const float TractorBeamPullSpeed = 50.0f;
    public const float TractorBeamPickupRadius = 30.0f;
    public const float TractorBeamLockOnRadius = 200.0f;
    public const float TractorBeamMaxInstances = 4.0f;
}	
}
