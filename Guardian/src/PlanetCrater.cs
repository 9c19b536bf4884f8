/*
 * Holds one queued crater: its spot in planet texture coordinates, its size, seconds since it was
 * added, and a flag marking it for removal.
 */
using Microsoft.Xna.Framework;

namespace Guardian
{
    public class PlanetCrater
    {
        public Vector2 Position;
        public CraterSize CraterSize;
        public float Age;
        public bool Free;

        public PlanetCrater(Vector2 position, CraterSize craterSize)
        {
            this.Position = position;
            this.CraterSize = craterSize;
            this.Age = 0.0f;
            this.Free = false;
        }
    }
}
