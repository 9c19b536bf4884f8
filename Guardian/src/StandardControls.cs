/*
 * Supplies the layout reported as Standard and labelled Default. The right trigger or A fires the
 * primary weapon and the left trigger or B the secondary; X fires the tractor beam, the shoulders
 * cycle weapons, Y updates the nebula and the left stick moves the cursor.
 */
using Microsoft.Xna.Framework.Input;

namespace Guardian
{
    public class StandardControls : IControlSet
    {
        /// <summary>
        /// A trigger and a face button are both listed, so either fires. Here the triggers fire,
        /// whereas in OriginalControls they cycle weapons.
        /// </summary>
        private Buttons[] firePrimaryButtons = new Buttons[]
        {
            Buttons.RightTrigger,
            Buttons.A,
        };

        private Buttons[] fireSecondaryButtons = new Buttons[]
        {
            Buttons.LeftTrigger,
            Buttons.B,
        };

        private Buttons[] fireTractorBeamButtons = new Buttons[]
        {
            Buttons.X,
        };

        private Buttons[] cyclePrimaryWeaponButtons = new Buttons[]
        {
            Buttons.RightShoulder,
        };

        private Buttons[] cycleSecondaryWeaponButtons = new Buttons[]
        {
            Buttons.LeftShoulder,
        };

        private Buttons[] updateNebulaButtons = new Buttons[]
        {
            Buttons.Y,
        };

        private Buttons[] moveTargetingCursorButtons = new Buttons[]
        {
            Buttons.LeftStick,
        };


        #region IControlSet Members

        /// <summary>
        /// The arrays are returned by reference, so a caller's edit to one changes this layout
        /// everywhere.
        /// </summary>
        public Buttons[] FirePrimaryButtons { get { return firePrimaryButtons; } }

        public Buttons[] FireSecondaryButtons { get { return fireSecondaryButtons; } }

        public Buttons[] FireTractorBeamButtons { get { return fireTractorBeamButtons; } }

        public Buttons[] CyclePrimaryWeaponButtons { get { return cyclePrimaryWeaponButtons; } }
            
        public Buttons[] CycleSecondaryWeaponButtons { get { return cycleSecondaryWeaponButtons; } }

        public Buttons[] UpdateNebulaButtons { get { return updateNebulaButtons; } }

        public Buttons[] MoveTargetingCursorButtons { get { return moveTargetingCursorButtons; } }
        
        public ControllerSet ControllerSet { get { return ControllerSet.Standard; } }

        public string Name { get { return "Default"; } }

        #endregion
    }
}
