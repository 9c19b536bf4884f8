/*
 * Contract for OriginalControls, StandardControls and Set3Controls. Each action returns an array
 * so that several buttons can trigger it; ControllerSet identifies the layout and Name gives its
 * label.
 */
using Microsoft.Xna.Framework.Input;

namespace Guardian
{
    /// <summary>
    /// Describes a mapping of gamepad buttons to game actions
    /// </summary>
    public interface IControlSet
    {
        Buttons[] FirePrimaryButtons { get; }

        Buttons[] FireSecondaryButtons { get; }

        Buttons[] FireTractorBeamButtons { get; }

        Buttons[] CyclePrimaryWeaponButtons { get; }

        Buttons[] CycleSecondaryWeaponButtons { get; }

        Buttons[] UpdateNebulaButtons { get; }

        Buttons[] MoveTargetingCursorButtons { get; }

        ControllerSet ControllerSet { get; }

        string Name { get; }
    }
}
