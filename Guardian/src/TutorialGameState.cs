namespace Guardian
{

    /// <summary>
    /// The current tutorial state.
    /// </summary>
    public enum TutorialGameState
    {
        /// <summary>
        /// No tutorial yet.
        /// </summary>
        None,

        // PRIMARY WEAPON
        #region Welcome

        /// <summary>
        /// Welcome screen.
        /// </summary>
        Welcome,
        #endregion // Welcome
        #region Primary Weapon

        /// <summary>
        /// Planet primary explanation.
        /// </summary>
        Planet,

        /// <summary>
        /// Asteroid damage indicated.
        /// </summary>
        AsteroidDamage,

        /// <summary>
        /// Shields explanation.
        /// </summary>
        Shields,

        /// <summary>
        /// Satellite explanation.
        /// </summary>
        Satellite,
        
        /// <summary>
        /// Satellite-orbit explanation.
        /// </summary>
        SatelliteOrbit,
        
        /// <summary>
        /// Targeting explanation.
        /// </summary>
        Targeting,
        
        /// <summary>
        /// Target move explanation.
        /// </summary>
        TargetMove,
        
        /// <summary>
        /// Target has been moved.
        /// </summary>
        TargetMoved,
        
        /// <summary>
        /// Lined up target explanation.
        /// </summary>
        TargetTargeted,
        
        /// <summary>
        /// This means the ship line up.
        /// </summary>
        TargetLinedUp,
        
        /// <summary>
        /// The target target menu explanation.
        /// </summary>
        TargetFire,
        
        /// <summary>
        /// The asteroids are now orbiting the planet.
        /// </summary>
        TargetOrbit,
        
        /// <summary>
        /// Another targeting command.
        /// </summary>
        TargetTargeted2,

        /// <summary>
        /// Another line up.
        /// </summary>
        TargetLinedUp2,

        /// <summary>
        /// Another firing menu.
        /// </summary>
        TargetFire2,

        /// <summary>
        /// Cursor move explanation.
        /// </summary>
        TargetCursorMove,

        /// <summary>
        /// Cursor move complete.
        /// </summary>
        TargetCursorMoveDone,

        /// <summary>
        /// Target practice
        /// </summary>
        TargetPracticeStart,

        /// <summary>
        /// Target practice
        /// </summary>
        TargetPractice,

        /// <summary>
        /// Target practice
        /// </summary>
        TargetPracticeDone,

        /// <summary>
        /// The asteroids are hitting the planet!
        /// </summary>
        Base,
        #endregion // Primary Weapon
        #region Termination

        /// <summary>
        /// The asteroids are hitting the planet!
        /// </summary>
        Base2,

        /// <summary>
        /// The player needs to destroy the planet.
        /// </summary>
        DestroyPlanet,
        #endregion // Termination
        #region Explosion

        /// <summary>
        /// The ship has crashed.
        /// </summary>
        ShipCrashing,

        /// <summary>
        /// The ship has crashed.
        /// </summary>
        ShipCrashing2,

        /// <summary>
        /// The planet is exploding.
        /// </summary>
        PlanetDeathSequence,

        /// <summary>
        /// The planet is finally destroyed.
        /// </summary>
        PlanetDestroyed,
        #endregion // Explosion
        #region Secondary Weapon

        /// <summary>
        /// The player now has control of a secondary weapon.
        /// </summary>
        BaseSecondary,

        #region Secondary Weapon Training
        /// <summary>
        /// Tutorial on secondary weapons.
        /// </summary>
        SecondaryTraining1,

        /// <summary>
        /// Tutorial on secondary weapons.
        /// </summary>
        SecondaryTraining2,

        /// <summary>
        /// Tutorial on secondary weapons.
        /// </summary>
        SecondaryTraining3,

        /// <summary>
        /// Tutorial on secondary weapons.
        /// </summary>
        SecondaryTraining4,

        /// <summary>
        /// Tutorial on secondary weapons.
        /// </summary>
        SecondaryTraining5,

        /// <summary>
        /// Tutorial on secondary weapons.
        /// </summary>
        SecondaryTraining6,

        /// <summary>
        /// Tutorial on secondary weapons.
        /// </summary>
        SecondaryTraining7,
        #endregion // Secondary Weapon Training
        #region Secondary Weapon Practice

        /// <summary>
        /// Secondary practice.
        /// </summary>
        SecondaryPractice,

        /// <summary>
        /// Secondary practice.
        /// </summary>
        SecondaryPracticeDone,
        #endregion // Secondary Weapon Practice
        #region HUD

        /// <summary>
        /// The HUD display has been shown to the user.
        /// </summary>
        Hud,

        /// <summary>
        /// HUD explanation phase 2.
        /// </summary>
        Hud2,
        #endregion HUD
        #region Tractor Beam

        /// <summary>
        /// Tractor-beam explanation.
        /// </summary>
        TractorBeam1,

        /// <summary>
        /// Tractor-beam explanation.
        /// </summary>
        TractorBeam2,

        /// <summary>
        /// Tractor-beam explanation.
        /// </summary>
        TractorBeam3,

        /// <summary>
        /// Tractor-beam explanation.
        /// </summary>
        TractorBeam4,
        #endregion // Tractor Beam
        #region Weapons

        /// <summary>
        /// Weapon select.
        /// </summary>
        WeaponSelect1,

        #endregion // Weapons
        #region Miscellaneous

        /// <summary>
        /// The player has gone through the entire tutorial!
        /// </summary>
        Score1,

        /// <summary>
        /// Score overview.
        /// </summary>
        Score2,

        /// <summary>
        /// Score overview.
        /// </summary>
        Score3,
        #endregion // Miscellaneous
        #region Termination
        Final1,
        Final2,
        Final3,
        Final4,
        Final5,

        /// <summary>
        /// Menu explanation.
        /// </summary>
        Menu,
        #endregion // Termination
        #endregion // Secondary Weapon
    }
}
