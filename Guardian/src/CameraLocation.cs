/*
 * Where the camera is. The explicit values 0 to 3 keep each member's integer fixed even if members
 * are reordered.
 */
namespace Guardian
{
    public enum CameraLocation
    {
		/// <summary>
		/// Indicates that we are at a location in space for the menu
		/// </summary>
		Menu = 0,

		/// <summary>
		/// Indicates that we are positioned above the planetoid
		/// </summary>
		Center = 1,

		/// <summary>
		/// Indicates that we are at our perpendicular angle to the planet
		/// </summary>
		Play = 2,
		
		/// <summary>
		/// We are in a transition state
		/// </summary>
		Transition = 3,
    }
}
