// Stand-in for XNA Framework 3.1: GraphicsDevice keeps render and sampler state and the current render target; Clear fills a render target's pixels, the back buffer and 3-D primitives show nothing.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public float AspectRatio
        {
            get { return Height == 0 ? 0f : (float)Width / Height; }
        }
    }

    public class RenderState
    {
        public RenderState()
        {
            AlphaFunction = CompareFunction.Always;
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
            CullMode = CullMode.CullCounterClockwiseFace;
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            FillMode = FillMode.Solid;
            StencilFunction = CompareFunction.Always;
            StencilPass = StencilOperation.Keep;
            ColorWriteChannels = ColorWriteChannels.All;
        }

        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public FillMode FillMode { get; set; }
        public bool StencilEnable { get; set; }
        public CompareFunction StencilFunction { get; set; }
        public StencilOperation StencilPass { get; set; }
        public int ReferenceStencil { get; set; }
        public ColorWriteChannels ColorWriteChannels { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MinFilter { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[16];

        public SamplerState this[int index]
        {
            get
            {
                if (states[index] == null)
                    states[index] = new SamplerState { AddressU = TextureAddressMode.Wrap, AddressV = TextureAddressMode.Wrap, MagFilter = TextureFilter.Point, MinFilter = TextureFilter.Point };
                return states[index];
            }
        }
    }

    public sealed class VertexStream
    {
        internal VertexBuffer VertexBuffer { get; private set; }
        internal int OffsetInBytes { get; private set; }
        internal int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] streams = new VertexStream[16];

        public VertexStream this[int index]
        {
            get { return streams[index] ?? (streams[index] = new VertexStream()); }
        }
    }

    public class GraphicsDevice
    {
        private readonly PresentationParameters presentationParameters;
        private readonly RenderState renderState = new RenderState();
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
        private readonly VertexStreamCollection vertices = new VertexStreamCollection();
        private RenderTarget2D renderTarget;

        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            this.presentationParameters = presentationParameters;
            Viewport = new Viewport { Width = presentationParameters.BackBufferWidth, Height = presentationParameters.BackBufferHeight };
        }

        public PresentationParameters PresentationParameters { get { return presentationParameters; } }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get { return renderState; } }
        public SamplerStateCollection SamplerStates { get { return samplerStates; } }
        public VertexStreamCollection Vertices { get { return vertices; } }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>The render target drawing goes to, or null for the back buffer.</summary>
        internal RenderTarget2D CurrentRenderTarget { get { return renderTarget; } }

        /// <summary>Resolves the target set before (its texture takes its pixels) and sends drawing to the given one; null means the back buffer.</summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            // Only index 0 is accepted here, while XNA takes further indices for multiple render
            // targets on devices that support them.
            if (renderTargetIndex != 0)
                throw new ArgumentOutOfRangeException("renderTargetIndex");
            if (this.renderTarget != null)
                this.renderTarget.Resolve();
            this.renderTarget = renderTarget;
            if (renderTarget != null)
                Viewport = new Viewport { Width = renderTarget.Width, Height = renderTarget.Height };
            else
                Viewport = new Viewport { Width = presentationParameters.BackBufferWidth, Height = presentationParameters.BackBufferHeight };
        }

        /// <summary>
        /// Only a render target gets filled. With the back buffer current this does nothing, while
        /// XNA clears the back buffer.
        /// </summary>
        public void Clear(Color color)
        {
            if (renderTarget != null)
                renderTarget.Fill(color);
        }

        /// <summary>
        /// Depth and stencil are not cleared here, while XNA also clears those buffers when
        /// DepthBuffer or Stencil is set in options.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
            if ((options & ClearOptions.Target) != 0)
                Clear(color);
        }

        /// <summary>
        /// This draws nothing in the stub, while XNA renders the primitives from the bound vertex
        /// streams, indices and declaration.
        /// </summary>
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        /// <summary>
        /// This draws nothing here, while XNA renders the given vertices.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>
        /// This does nothing here, while XNA shows the back buffer on screen.
        /// </summary>
        internal void Present()
        {
        }
    }
}
