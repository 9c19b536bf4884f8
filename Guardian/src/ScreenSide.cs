/*
 * Four screen edges; Top is the default value 0.
 */
namespace Guardian
{
    public enum ScreenSide
    {
        Top,
        Bottom,
        Left,
        Right,
    }
}
