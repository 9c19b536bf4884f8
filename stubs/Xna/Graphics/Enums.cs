// Stand-in for XNA Framework 3.1: the graphics enumerations the game uses (only the values it names, plus the defaults the stand-in needs).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Only the members the game names are declared here, while XNA's enumerations have many more.
    /// </summary>
    public enum SurfaceFormat { Unknown = -1, Color = 1 }

    public enum DepthFormat { Unknown = -1, Depth24Stencil8 = 48 }

    public enum MultiSampleType { None = 0, NonMaskable = 1, FourSamples = 4 }

    public enum TextureUsage { None = 0 }

    public enum BufferUsage { None = 0, WriteOnly = 8 }

    public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }

    public enum FillMode { Solid = 3 }

    public enum PrimitiveType { TriangleList = 4, TriangleStrip = 5 }

    public enum CompareFunction { Never = 1, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    public enum StencilOperation { Keep = 1, Replace = 3 }

    public enum Blend { Zero = 1, One = 2, SourceAlpha = 5, InverseSourceAlpha = 6 }

    [Flags]
    public enum ColorWriteChannels { None = 0, Red = 1, Green = 2, Blue = 4, Alpha = 8, All = 15 }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }

    public enum TextureAddressMode { Wrap = 1, Mirror = 2, Clamp = 3 }

    public enum TextureFilter { None = 0, Point = 1, Linear = 2 }

    public enum SpriteBlendMode { None = 0, AlphaBlend = 1, Additive = 2 }

    public enum SpriteSortMode { Deferred = 1 }

    public enum SaveStateMode { None = 0 }

    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1 }

    public enum VertexElementFormat { Vector2 = 1, Vector3 = 2, Color = 4 }

    public enum VertexElementMethod { Default = 0 }

    public enum VertexElementUsage { Position = 0, Normal = 3, TextureCoordinate = 5, Color = 10 }
}
