/*
 * Plain data classes hold the live game as public fields so that XmlSerializer can write and read
 * a saved game, with SavedGame as the root that holds every record. Fields marked XmlAttribute
 * become attributes of their element. Nested records and lists become child elements, and a null
 * reference field is left out. Vector2SaveData and RectangleSaveData turn the XNA structs into
 * attribute-only records and back. Links between objects are stored as long ID numbers rather than
 * references, so loading code has to match them up again.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
    /// <summary>
    /// Round-trips a Vector2 as two attributes: for example, (3, 4) is written as X="3" Y="4", and
    /// AsVector2 rebuilds (3, 4).
    /// </summary>
    [Serializable]
    public class Vector2SaveData
    {
        [XmlAttribute]
        public float X;
        [XmlAttribute]
        public float Y;

        public static Vector2SaveData FromVector2(Vector2 v)
        {
            Vector2SaveData ret = new Vector2SaveData();
            ret.X = v.X;
            ret.Y = v.Y;
            return ret;
        }

        public Vector2 AsVector2()
        {
            return new Vector2(X, Y);
        }
    }

    /// <summary>
    /// Width and Height are stored as W and H: for example, Rectangle(10, 20, 64, 32) gives X=10
    /// Y=20 W=64 H=32, and AsRectangle returns the same rectangle.
    /// </summary>
    [Serializable]
    public class RectangleSaveData
    {
        [XmlAttribute]
        public int X;
        [XmlAttribute]
        public int Y;
        [XmlAttribute]
        public int W;
        [XmlAttribute]
        public int H;

        public static RectangleSaveData FromRectangle(Rectangle r)
        {
            RectangleSaveData ret = new RectangleSaveData();
            ret.X = r.X;
            ret.Y = r.Y;
            ret.W = r.Width;
            ret.H = r.Height;
            return ret;
        }

        public Rectangle AsRectangle()
        {
            return new Rectangle(X, Y, W, H);
        }
    }

    /// <summary>
    /// All serialized data.
    /// </summary>

    [Serializable]
    public class TargetSaveData
    {
        /// <summary>
        /// Only a position is kept for a target.
        /// </summary>
        public Vector2SaveData TargetPosition;
    }

    [Serializable]
    public class SpriteSaveData
    {
        /// <summary>
        /// The vectors are written as child elements because they are records, while the scalars
        /// below are written as attributes.
        /// </summary>
        public Vector2SaveData Position;
        public Vector2SaveData Velocity;
        public Vector2SaveData Acceleration;

        /// <summary>
        /// ID, OwningPlayerID and TargetID are plain numbers, so an owner or target is saved by its
        /// ID and not as a copy of that object.
        /// </summary>
        [XmlAttribute]
        public long ID;
        [XmlAttribute]
        public long OwningPlayerID;
        [XmlAttribute]
        public long TargetID;

        [XmlAttribute]
        public float Rotation;
        [XmlAttribute]
        public float RotationRate;
        [XmlAttribute]
        public float Scale;
        [XmlAttribute]
        public float DieTime;
        [XmlAttribute]
        public float DeathTime;
        [XmlAttribute]
        public float Life;
        [XmlAttribute]
        public float Age;
        [XmlAttribute]
        public float Speed;
        [XmlAttribute]
        public float DelayTime;

        [XmlAttribute]
        public bool Gravity;
        [XmlAttribute]
        public bool Targeted;
        [XmlAttribute]
        public bool Offscreen;
        [XmlAttribute]
        public bool Visible;
        [XmlAttribute]
        public bool FreeWhenOffScreen;
        [XmlAttribute]
        public bool MoveWhileDying;
        [XmlAttribute]
        public bool HasTarget;
        [XmlAttribute]
        public bool IsComet;
        [XmlAttribute]
        public bool DisableMovement;
        [XmlAttribute]
        public bool Collidable;
        [XmlAttribute]
        public bool CollidablePlanet;
        [XmlAttribute]
        public bool PassedShield;
    }

    [Serializable]
    public class ShipSaveData
    {
        public SpriteSaveData SpriteData;
        /// <summary>
        /// XmlSerializer writes and reads list items in order, so the waypoint order survives a
        /// save and load.
        /// </summary>
        public List<Vector2SaveData> Waypoints;

        [XmlAttribute]
        public int CurrentWaypoint;

        /// <summary>
        /// Enum attributes are written as the member name, so renaming a ShipState member makes
        /// saves that use the old name fail to load; the same holds for the other enum fields.
        /// </summary>
        [XmlAttribute]
        public ShipState State;
    }

    [Serializable]
    public class PowerupSaveData
    {
        public SpriteSaveData SpriteData;

        [XmlAttribute]
        public PowerupType PowerupType;
        [XmlAttribute]
        public PowerupClass PowerupClass;
        [XmlAttribute]
        public int Quantity;
    }

    /// <summary>
    /// Has the same fields as PowerupSaveData but is a separate type, so the two can change
    /// independently.
    /// </summary>
    [Serializable]
    public class InventorySaveData
    {
        public SpriteSaveData SpriteData;

        [XmlAttribute]
        public PowerupType PowerupType;
        [XmlAttribute]
        public PowerupClass PowerupClass;
        [XmlAttribute]
        public int Quantity;
    }

    [Serializable]
    public class ProjectileSaveData
    {
        public SpriteSaveData SpriteData;

        [XmlAttribute]
        public PowerupType PowerupType;
    }

    [Serializable]
    public class MissileSaveData
    {
        public SpriteSaveData SpriteData;
        public Vector2SaveData InterceptPosition;
        public Vector2SaveData GoalVelocity;
        /// <summary>
        /// Saved next to SpriteData.Acceleration as a separate value.
        /// </summary>
        public Vector2SaveData Acceleration;

        [XmlAttribute]
        public float FuelTime;
        [XmlAttribute]
        public float IgnitionTime;

        [XmlAttribute]
        public bool OutOfFuel;
        [XmlAttribute]
        public bool EnginesOn;
    }

    [Serializable]
    public class ExplosionSaveData
    {
        public Vector2SaveData Position;
        public Vector2SaveData Velocity;
        /// <summary>
        /// The frame goes through RectangleSaveData so that it is stored in attribute form.
        /// </summary>
        public RectangleSaveData Frame;

        [XmlAttribute]
        public int ExplosionIndex;
        [XmlAttribute]
        public float FrameElapsed;
        [XmlAttribute]
        public float TargetScale;
        [XmlAttribute]
        public float TargetScaleProgress;
        [XmlAttribute]
        public float RadiusScale;
        [XmlAttribute]
        public float MaxRadiusScale;
        [XmlAttribute]
        public float Radius;

        [XmlAttribute]
        public bool RadiusIncrease;
        [XmlAttribute]
        public bool Collidable;
    }

    [Serializable]
    public class SatelliteSaveData
    {
        public Vector2SaveData Position;

        [XmlAttribute]
        public float Rotation;
        [XmlAttribute]
        public float Scale;
        [XmlAttribute]
        public float Angle;
        [XmlAttribute]
        public float OrbitDistance;
        [XmlAttribute]
        public float DeadTime;
        [XmlAttribute]
        public float InvulnerableTime;

        [XmlAttribute]
        public bool Launching;
        [XmlAttribute]
        public bool Crashing;
    }

    [Serializable]
    public class PlayerSaveData
    {
        [XmlAttribute]
        public long ID;
        [XmlAttribute]
        public long ActivePrimaryID;
        [XmlAttribute]
        public long ActiveSecondaryID;
        /// <summary>
        /// A null GamerTag is left out of the XML and reads back as null.
        /// </summary>
        [XmlAttribute]
        public string GamerTag;

        [XmlAttribute]
        public float WeaponCharge;
        [XmlAttribute]
        public float WeaponChargeRate;
        [XmlAttribute]
        public float WeaponChargeMax;
        [XmlAttribute]
        public float WeaponChargeRequirement;
        [XmlAttribute]
        public float WeaponFireInterval;
        [XmlAttribute]
        public float WeaponProjectileSpeed;
        [XmlAttribute]
        public float WeaponDamage;

        public TargetSaveData TargetData;
        public List<InventorySaveData> Inventory;
    }

    [Serializable]
    public class ScoreSpriteSaveData
    {
        public SpriteSaveData SpriteData;

        [XmlAttribute]
        public string Text;
        /// <summary>
        /// Color has no XmlAttribute, so it is written as a child element instead of an attribute.
        /// </summary>
        public Color TextColor;
        [XmlAttribute]
        public float MaxAge;
    }

    [Serializable]
    public class BigGunSaveData
    {
        public Vector2SaveData Center;

        [XmlAttribute]
        public float AlphaFrame;
    }

    [Serializable]
    public class ShockwaveSaveData
    {
        public Vector2SaveData Center;

        [XmlAttribute]
        public float AlphaFrame;
    }

    [Serializable]
    public class DroneParticleSaveData
    {
        public SpriteSaveData SpriteData;
        public Vector2SaveData TargetPosition;
        public Vector2SaveData OffsetPosition;

        [XmlAttribute]
        public long TargetNodeID;
        [XmlAttribute]
        public float Alpha;
        [XmlAttribute]
        public float LateralOffset;
        [XmlAttribute]
        public float LateralDirection;
        [XmlAttribute]
        public float SpawnTime;
        [XmlAttribute]
        public float SpawnTimeElapsed;

        [XmlAttribute]
        public bool Active;
        [XmlAttribute]
        public bool AtTarget;
    }

    [Serializable]
    public class DroneNodeSaveData
    {
        public SpriteSaveData SpriteData;
        public Vector2SaveData GoalVelocity;
        public Vector2SaveData InterceptPosition;

        [XmlAttribute]
        public float ChildSpawnTime;
        [XmlAttribute]
        public float NodeChance;

        [XmlAttribute]
        public bool CheckSplit;
        [XmlAttribute]
        public int ChildID;
        /// <summary>
        /// Each node holds its children as nested elements, so the saved XML nests as deep as the
        /// drone tree does.
        /// </summary>
        public List<DroneNodeSaveData> Children;
    }

    /// <summary>
    /// Bring it all together and save our game in a serializable state.
    /// </summary>
    [Serializable]
    public class SavedGame
    {
        public GameMode GameMode;
        public GameStateData State;

        /// <summary>
        /// The owning player is stored apart from the Players list.
        /// </summary>
        public PlayerSaveData GameOwnerData;
        public List<PlayerSaveData> Players;

        public SatelliteSaveData SatelliteData;
        public ShipSaveData Ship;
        public BigGunSaveData BigGun;
        public ShockwaveSaveData Shockwave;

        public List<SpriteSaveData> Asteroids;
        /// <summary>
        /// Friendly and enemy projectiles share one record type and are told apart only by the list
        /// that holds them; the same goes for Missiles and NuclearMissiles.
        /// </summary>
        public List<ProjectileSaveData> Projectiles;
        public List<ProjectileSaveData> EnemyProjectiles;
        public List<MissileSaveData> Missiles;
        public List<MissileSaveData> NuclearMissiles;
        public List<SpriteSaveData> TractorBeams;
        public List<PowerupSaveData> Powerups;
        public List<ExplosionSaveData> Explosions;
        public List<ScheduledExplosionData> ScheduledExplosions;

        public List<ScoreSpriteSaveData> ScoreSprites;
    }
}
