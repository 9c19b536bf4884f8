/*
 * Callback signature that takes the Sphere to set device parameters for.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlanetLibrary
{
    public delegate void SetDeviceParametersDelegate(Sphere sphere);
}
