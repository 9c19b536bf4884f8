namespace Guardian
{
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Represents a single sprite in a sprite slide show.
    /// </summary>
    public struct SpritePiece
    {
        /// <summary>
        /// The piece's position.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// The piece's velocity.
        /// </summary>
        public Vector2 Velocity;

        /// <summary>
        /// The source rectangle from the texture.
        /// </summary>
        public Rectangle SourceRectangle;

        /// <summary>
        /// The velocity of the rotation.
        /// </summary>
        public float RotationRate;

        /// <summary>
        /// The angle of the fragment.
        /// </summary>
        public float Angle;

        /// <summary>
        /// The age of the piece.
        /// </summary>
        public float Age;

        /// <summary>
        /// The maximum age of the piece.
        /// </summary>
        public float MaxAge;
    }
}
