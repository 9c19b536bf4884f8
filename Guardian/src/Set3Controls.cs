/*
 * Same mapping as StandardControls except that the right stick, not the left, moves the targeting
 * cursor. It reports ControllerSet.Set3 and the label "Controls 2".
 */
using Microsoft.Xna.Framework.Input;

namespace Guardian
{
    public class Set3Controls : IControlSet
    {
        /// <summary>
        /// Either the right trigger or A fires the primary weapon; likewise the left trigger or B
        /// fires the secondary.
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

        /// <summary>
        /// This is the only difference from StandardControls, and it leaves the left stick unused
        /// by this layout.
        /// </summary>
        private Buttons[] moveTargetingCursorButtons = new Buttons[]
        {
            Buttons.RightStick,
        };


        #region IControlSet Members

        /// <summary>
        /// The arrays are shared, not copied, so an edit by a caller alters this layout.
        /// </summary>
        public Buttons[] FirePrimaryButtons { get { return firePrimaryButtons; } }

        public Buttons[] FireSecondaryButtons { get { return fireSecondaryButtons; } }

        public Buttons[] FireTractorBeamButtons { get { return fireTractorBeamButtons; } }

        public Buttons[] CyclePrimaryWeaponButtons { get { return cyclePrimaryWeaponButtons; } }
            
        public Buttons[] CycleSecondaryWeaponButtons { get { return cycleSecondaryWeaponButtons; } }

        public Buttons[] UpdateNebulaButtons { get { return updateNebulaButtons; } }

        public Buttons[] MoveTargetingCursorButtons { get { return moveTargetingCursorButtons; } }
        
        public ControllerSet ControllerSet { get { return ControllerSet.Set3; } }

        public string Name { get { return "Controls 2"; } }

        #endregion
    }
}
