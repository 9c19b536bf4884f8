// Stand-in for XNA Framework 3.1: textures and render targets keep their pixels in memory; SetData/GetData round-trip and a render target's texture takes its pixels when it is resolved.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : IDisposable
    {
        protected Texture(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public void Dispose()
        {
        }
    }

    public class Texture2D : Texture
    {
        /// <summary>Pixels in rows, Width by Height, each packed as 0xAARRGGBB (the Color surface format).</summary>
        internal readonly uint[] Pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : this(graphicsDevice, width, height, new uint[Math.Max(width, 0) * Math.Max(height, 0)])
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            Format = format;
        }

        internal Texture2D(GraphicsDevice graphicsDevice, int width, int height, uint[] pixels)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
            Format = SurfaceFormat.Color;
            Pixels = pixels;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            Copy(data, true);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Copy(data, false);
        }

        internal static uint Pack(Color color)
        {
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }

        internal static Color Unpack(uint pixel)
        {
            return new Color((byte)(pixel >> 16), (byte)(pixel >> 8), (byte)pixel, (byte)(pixel >> 24));
        }

        /// <summary>Color elements map one to a pixel; other element types see the pixels as bytes B, G, R, A (the Color surface format's layout).</summary>
        private void Copy<T>(T[] data, bool write) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (typeof(T) == typeof(Color))
            {
                var colors = (Color[])(object)data;
                if (colors.Length != Pixels.Length)
                    throw new ArgumentException("The array holds " + colors.Length + " colours; the texture has " + Pixels.Length + " pixels.");
                for (int i = 0; i < Pixels.Length; i++)
                {
                    if (write)
                        Pixels[i] = Pack(colors[i]);
                    else
                        colors[i] = Unpack(Pixels[i]);
                }
                return;
            }
            Span<byte> bytes = MemoryMarshal.AsBytes(data.AsSpan());
            Span<byte> pixelBytes = MemoryMarshal.AsBytes(Pixels.AsSpan());
            if (bytes.Length != pixelBytes.Length)
                throw new ArgumentException("The array holds " + bytes.Length + " bytes; the texture needs " + pixelBytes.Length + ".");
            if (write)
                bytes.CopyTo(pixelBytes);
            else
                pixelBytes.CopyTo(bytes);
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format)
        {
        }
    }

    /// <summary>
    /// Drawing goes to the target's own surface; when the device moves to another target the
    /// surface is resolved into the texture that GetTexture returns, so a draw may read the
    /// target's previous texture while it rebuilds the surface.
    /// </summary>
    public class RenderTarget2D : IDisposable
    {
        internal readonly uint[] Surface;
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
            Surface = new uint[width * height];
        }

        public int Width { get { return texture.Width; } }
        public int Height { get { return texture.Height; } }
        public bool IsContentLost { get { return false; } }

        public Texture2D GetTexture()
        {
            return texture;
        }

        internal void Fill(Color color)
        {
            Array.Fill(Surface, Texture2D.Pack(color));
        }

        internal void Resolve()
        {
            Array.Copy(Surface, texture.Pixels, Surface.Length);
        }

        public void Dispose()
        {
        }
    }
}
