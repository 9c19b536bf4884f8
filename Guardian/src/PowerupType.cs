/*
 * Individual powerup kinds, separate from PowerupClass and numbered by declaration order from
 * LaserCanon 0 to Random 17. Random is the value PowerupManager.SpawnPowerup(position) passes
 * alongside PowerupClass.Random.
 */
using System;

namespace Guardian
{
    /// <summary>
    /// Enumerations that defines the all possible types of available powerups
    /// Primary upgrades include:  LaserCanon, PlasmaCanon, Lightning, FlakCannon, RailGun
    /// Secondary upgrades include:  Missiles, NuclearMissiles, ShockWaves
    /// Defense upgrades:  Drones, EscapePod, Shield
    /// Bonus:  Cash, MaxEnergy, EscapePod
    /// Energy upgrades: PrimaryEnergy, ShieldEnergy
    /// </summary>
    public enum PowerupType
    {
        LaserCanon,
        Missile,
        NuclearMissile,
        ShockWave,
        FlakCannon,
        RailGun,
        PlasmaCanon,
        Drones,
        LightningGun,
        EscapePod,
        Shield,
        ShieldEnergy,
        ShieldChargeRate,
        ShieldMaxEnergy,
        PrimaryEnergy,
        PrimaryChargeRate,
        PrimaryMaxEnergy,
        Random
    }

}
