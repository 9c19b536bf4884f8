/*
 * Identifies a layout; each control class returns exactly one member.
 */
namespace Guardian
{
    public enum ControllerSet
    {
        Original,
        Standard,
        Set3,
    }
}
