using System;

namespace Guardian
{
    /// <summary>
    /// Enumeration that defines the general class of available powerups
    /// </summary>
    public enum PowerupClass
    {
        /// <summary>
        /// Primary weapon upgrades
        /// </summary>
        Primary,

        /// <summary>
        /// Secondary weapon upgrades
        /// </summary>
        Secondary,

        /// <summary>
        /// Defensive upgrades
        /// </summary>
        Defense,

        /// <summary>
        /// Bonuses like Cash or Resurrect
        /// </summary>
        Bonus,

        /// <summary>
        /// Powerups that enhance energy and energy generation
        /// </summary>
        Energy,

        /// <summary>
        /// Random class powerups
        /// </summary>
        Random
    }

}
