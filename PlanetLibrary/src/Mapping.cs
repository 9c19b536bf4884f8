/*
 * Maps a point on the surface of the cube with sides at -1 and 1 onto the unit sphere.
 */
using System;

namespace PlanetLibrary
{
    class Mapping
    {
        /// <summary>
        /// Example: the corner (1,1,1) gives sqrt(1/3) ≈ 0.577 on each axis, which has length 1.
        /// </summary>
        public static Microsoft.Xna.Framework.Vector3 CubeToSphereMapping(float x, float y, float z)
        {
            return new Microsoft.Xna.Framework.Vector3(
                x * (float)Math.Sqrt(1.0f - (y * y) * 0.5f - (z * z) * 0.5f + (y * y) * (z * z) / 3.0f),
                y * (float)Math.Sqrt(1.0f - (z * z) * 0.5f - (x * x) * 0.5f + (z * z) * (x * x) / 3.0f),
                z * (float)Math.Sqrt(1.0f - (x * x) * 0.5f - (y * y) * 0.5f + (x * x) * (y * y) / 3.0f));
        }
    }
}
