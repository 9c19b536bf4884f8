/*
 * Describes a vertex holding position, normal, texture coordinate and color, with the element list
 * telling the device where each field sits in stream 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlanetLibrary
{
    public struct VertexPositionNormalTextureColor
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Color Color;

        /// <summary>
        /// 36 bytes: 12 each for position and normal, 8 for the texture coordinate and 4 for the
        /// packed color, matching the offsets below.
        /// </summary>
        public static int SizeInBytes = 9 * 4;
        public static VertexElement[] VertexElements = new VertexElement[]
			{
				new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
				new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
				new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
				new VertexElement(0, 32, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
			};
    }
}
