// Stand-in for XNA Framework 3.1: vertex and index buffers keep the data given to SetData, vertex declarations keep their elements; nothing is drawn from them.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer : IDisposable
    {
        /// <summary>
        /// The device, size and usage are not used in this stub, and SetData keeps an array of any
        /// length, while XNA sets aside a buffer of sizeInBytes on the device.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
        }

        /// <summary>A copy of the array last given to SetData.</summary>
        internal Array Data { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            Data = (T[])data.Clone();
        }

        /// <summary>
        /// Dispose does nothing here, while XNA frees the buffer's device memory.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class IndexBuffer
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
        {
        }

        /// <summary>A copy of the array last given to SetData.</summary>
        internal Array Data { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            Data = (T[])data.Clone();
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Format = elementFormat;
            Method = elementMethod;
            Usage = elementUsage;
            UsageIndex = usageIndex;
        }

        internal readonly short Stream;
        internal readonly short Offset;
        internal readonly VertexElementFormat Format;
        internal readonly VertexElementMethod Method;
        internal readonly VertexElementUsage Usage;
        internal readonly byte UsageIndex;
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");
            Elements = (VertexElement[])elements.Clone();
        }

        internal VertexElement[] Elements { get; private set; }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }
}
