/*
 * Supplies one fixed gamepad layout. A fires the primary weapon, B or Y the secondary and X the
 * tractor beam; the triggers cycle weapons, the right shoulder updates the nebula and the left
 * stick moves the targeting cursor.
 */
using Microsoft.Xna.Framework.Input;

namespace Guardian
{
    public class OriginalControls : IControlSet
    {
        private Buttons[] firePrimaryButtons = new Buttons[]
        {
            Buttons.A,
        };

        /// <summary>
        /// With two buttons listed, either one fires the secondary weapon.
        /// </summary>
        private Buttons[] fireSecondaryButtons = new Buttons[]
        {
            Buttons.B,
            Buttons.Y,
        };

        private Buttons[] fireTractorBeamButtons = new Buttons[]
        {
            Buttons.X,
        };

        private Buttons[] cyclePrimaryWeaponButtons = new Buttons[]
        {
            Buttons.RightTrigger,
        };

        private Buttons[] cycleSecondaryWeaponButtons = new Buttons[]
        {
            Buttons.LeftTrigger,
        };

        private Buttons[] updateNebulaButtons = new Buttons[]
        {
            Buttons.RightShoulder,
        };

        private Buttons[] moveTargetingCursorButtons = new Buttons[]
        {
            Buttons.LeftStick,
        };


        #region IControlSet Members

        /// <summary>
        /// Each property returns its array itself, not a copy, so changing an element changes this
        /// layout for every caller.
        /// </summary>
        public Buttons[] FirePrimaryButtons { get { return firePrimaryButtons; } }

        public Buttons[] FireSecondaryButtons { get { return fireSecondaryButtons; } }

        public Buttons[] FireTractorBeamButtons { get { return fireTractorBeamButtons; } }

        public Buttons[] CyclePrimaryWeaponButtons { get { return cyclePrimaryWeaponButtons; } }
            
        public Buttons[] CycleSecondaryWeaponButtons { get { return cycleSecondaryWeaponButtons; } }

        public Buttons[] UpdateNebulaButtons { get { return updateNebulaButtons; } }

        public Buttons[] MoveTargetingCursorButtons { get { return moveTargetingCursorButtons; } }
        
        public ControllerSet ControllerSet { get { return ControllerSet.Original; } }

        /// <summary>
        /// Name and ControllerSet are independent values: the label is "Controls 3" while the enum
        /// is Original.
        /// </summary>
        public string Name { get { return "Controls 3"; } }

        #endregion
    }
}
