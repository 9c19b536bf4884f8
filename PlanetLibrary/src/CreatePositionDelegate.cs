using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace PlanetLibrary
{
    //
    // Delegate to re-create position from the Cube face to other objects, allows for modification of terrain.
    //
    public delegate void CreatePositionDelegate(ref Vector3 InPosition, out Vector3 OutPosition);
}
