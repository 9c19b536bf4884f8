/*
 * Per-particle values held as a struct. A default instance has every field zero, so Free is false
 * and ModColor is transparent black.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
    public struct ParticleData
    {
        public bool Free;
        public float Age;
        public float MaxAge;
        public Vector2 Velocity;
        public Vector2 Direction;
        public Vector2 Position;
        public Vector2 Acceleration;
        public float Scaling;
        public float Rotation;
        public Color ModColor;
    }
}
