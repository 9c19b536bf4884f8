/*
 * Callback signature that takes the Sphere whose shader parameters are to be set.
 */
using Microsoft.Xna.Framework;

namespace PlanetLibrary
{
    public delegate void SetShaderParametersDelegate(Sphere sphere);
}
