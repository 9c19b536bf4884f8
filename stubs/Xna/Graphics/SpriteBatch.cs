// Stand-in for XNA Framework 3.1: SpriteBatch rasterises sprites into the current render target's pixels (tint, rotation, origin, flips, blending and the alpha test from RenderState); on the back buffer it draws nothing. DrawString draws no glyphs but records each string for `look`.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch
    {
        private struct Sprite
        {
            public Texture2D Texture;
            public Rectangle Source;
            public Vector2 Position;
            public float ScaleX;
            public float ScaleY;
            public Color Tint;
            public float Rotation;
            public Vector2 Origin;
            public SpriteEffects Effects;
        }

        private readonly GraphicsDevice device;
        private readonly List<Sprite> sprites = new List<Sprite>();
        private bool begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            device = graphicsDevice;
        }

        public void Begin()
        {
            Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
        }

        public void Begin(SpriteBlendMode blendMode)
        {
            Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None);
        }

        /// <summary>Sets the render states a sprite batch uses: blending from blendMode, and the alpha test (Greater than 0), which the caller may change before End.</summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            // In this stub sortMode and stateMode are ignored. Sprites are always drawn in the
            // order they were queued, when End is called, and no render state is saved or
            // restored. In XNA, Immediate draws at each call, the other sort modes reorder by
            // depth or texture, and SaveStateMode.SaveState restores the device state at End.
            if (begun)
                throw new InvalidOperationException("Begin cannot be called again until End has been successfully called.");
            begun = true;
            // Only cull, depth, blend and alpha-test states are set here. No sampler state
            // (filtering, texture addressing) is touched, whereas XNA's Begin also sets the first
            // sampler's states.
            var state = device.RenderState;
            state.CullMode = CullMode.CullCounterClockwiseFace;
            state.DepthBufferEnable = false;
            state.AlphaBlendEnable = blendMode != SpriteBlendMode.None;
            state.SourceBlend = Blend.SourceAlpha;
            state.DestinationBlend = blendMode == SpriteBlendMode.Additive ? Blend.One : Blend.InverseSourceAlpha;
            state.AlphaTestEnable = true;
            state.AlphaFunction = CompareFunction.Greater;
            state.ReferenceAlpha = 0;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// layerDepth is dropped here and in the other Draw overloads. It has no effect on order or
        /// depth in this stub, while XNA uses it for BackToFront and FrontToBack sorting.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            var source = SourceOf(texture, sourceRectangle);
            Queue(texture, source, new Vector2(destinationRectangle.X, destinationRectangle.Y),
                source.Width == 0 ? 0f : (float)destinationRectangle.Width / source.Width,
                source.Height == 0 ? 0f : (float)destinationRectangle.Height / source.Height,
                color, rotation, origin, effects);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, position, null, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, position, sourceRectangle, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale), effects, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Queue(texture, SourceOf(texture, sourceRectangle), position, scale.X, scale.Y, color, rotation, origin, effects);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            DrawString(spriteFont, text, position, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Only the text and position reach the record. The colour, rotation, origin, scale,
        /// effects and layerDepth are accepted but ignored, and the font is checked only for null.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (spriteFont == null)
                throw new ArgumentNullException("spriteFont");
            if (text == null)
                throw new ArgumentNullException("text");
            CheckBegun();
            DrawnText.Record(text, position);
        }

        /// <summary>Rasterises the queued sprites in order with the render state as it stands now.</summary>
        public void End()
        {
            if (!begun)
                throw new InvalidOperationException("Begin must be called successfully before End can be called.");
            begun = false;
            var target = device.CurrentRenderTarget;
            if (target != null && device.RenderState.ColorWriteChannels != ColorWriteChannels.None)
            {
                foreach (var sprite in sprites)
                    Rasterise(sprite, target);
            }
            sprites.Clear();
        }

        private void CheckBegun()
        {
            if (!begun)
                throw new InvalidOperationException("Begin must be called successfully before a Draw can be called.");
        }

        private static Rectangle SourceOf(Texture2D texture, Rectangle? sourceRectangle)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            return sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
        }

        private void Queue(Texture2D texture, Rectangle source, Vector2 position, float scaleX, float scaleY, Color tint, float rotation, Vector2 origin, SpriteEffects effects)
        {
            CheckBegun();
            sprites.Add(new Sprite
            {
                Texture = texture, Source = source, Position = position, ScaleX = scaleX, ScaleY = scaleY,
                Tint = tint, Rotation = rotation, Origin = origin, Effects = effects
            });
        }

        /// <summary>
        /// The sprite maps source texel (u, v) to Position + Rotate((u - Origin) * Scale); each
        /// target pixel whose centre falls inside maps back to one texel (point sampling).
        /// </summary>
        private void Rasterise(Sprite sprite, RenderTarget2D target)
        {
            // Every target pixel takes exactly one texel by point sampling, so scaled or turned
            // sprites come out without XNA's linear filtering.
            var source = sprite.Source;
            if (sprite.ScaleX == 0f || sprite.ScaleY == 0f || source.Width <= 0 || source.Height <= 0)
                return;
            float cos = (float)Math.Cos(sprite.Rotation);
            float sin = (float)Math.Sin(sprite.Rotation);

            // Bounding box of the transformed quad, clipped to the target.
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int corner = 0; corner < 4; corner++)
            {
                float lx = ((corner & 1) * source.Width - sprite.Origin.X) * sprite.ScaleX;
                float ly = ((corner >> 1) * source.Height - sprite.Origin.Y) * sprite.ScaleY;
                float wx = sprite.Position.X + lx * cos - ly * sin;
                float wy = sprite.Position.Y + lx * sin + ly * cos;
                minX = Math.Min(minX, wx); maxX = Math.Max(maxX, wx);
                minY = Math.Min(minY, wy); maxY = Math.Max(maxY, wy);
            }
            int x0 = Math.Max(0, (int)Math.Floor(minX)), x1 = Math.Min(target.Width - 1, (int)Math.Ceiling(maxX));
            int y0 = Math.Max(0, (int)Math.Floor(minY)), y1 = Math.Min(target.Height - 1, (int)Math.Ceiling(maxY));
            if (x0 > x1 || y0 > y1)
                return;

            var texture = sprite.Texture;
            bool flip = (sprite.Effects & SpriteEffects.FlipHorizontally) != 0;

            // Without rotation a column always maps to the same texel column and a row to the
            // same texel row: -1 where the pixel centre falls outside the sprite or the texture.
            bool turned = sin != 0f;
            int[] columns = null, rows = null;
            if (!turned)
            {
                columns = new int[x1 - x0 + 1];
                for (int x = x0; x <= x1; x++)
                    columns[x - x0] = TexelColumn((x + 0.5f - sprite.Position.X) * cos / sprite.ScaleX + sprite.Origin.X, source, flip, texture.Width);
                rows = new int[y1 - y0 + 1];
                for (int y = y0; y <= y1; y++)
                {
                    int row = TexelRow((y + 0.5f - sprite.Position.Y) * cos / sprite.ScaleY + sprite.Origin.Y, source, texture.Height);
                    rows[y - y0] = row < 0 ? -1 : row * texture.Width;
                }
            }

            var state = device.RenderState;
            var passes = new bool[256];
            for (int alpha = 0; alpha < 256; alpha++)
                passes[alpha] = !state.AlphaTestEnable || Passes(state.AlphaFunction, alpha, state.ReferenceAlpha);
            var texels = texture.Pixels;
            var surface = target.Surface;
            var tint = sprite.Tint;
            int tintA = tint.A, tintR = tint.R, tintG = tint.G, tintB = tint.B;
            bool plainTint = Texture2D.Pack(tint) == 0xFFFFFFFF;
            bool blend = state.AlphaBlendEnable;
            var sourceBlend = state.SourceBlend;
            var destinationBlend = state.DestinationBlend;
            var mask = state.ColorWriteChannels;
            bool plainCopy = plainTint && !blend && mask == ColorWriteChannels.All;

            // An unscaled, unturned, unflipped plain copy takes whole runs of a row at once; its
            // valid columns are one contiguous range.
            int first = -1, last = -1;
            bool runs = plainCopy && !turned && !flip && sprite.ScaleX == 1f && (AllPass(passes) || OnlyZeroFails(passes));
            if (runs)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i] < 0)
                        continue;
                    if (first < 0)
                        first = i;
                    last = i;
                }
                if (first < 0)
                    return;
            }

            for (int y = y0; y <= y1; y++)
            {
                float py = y + 0.5f - sprite.Position.Y;
                int rowStart = turned ? 0 : rows[y - y0];
                if (rowStart < 0)
                    continue;
                int index = y * target.Width + x0;
                if (runs)
                {
                    CopyRuns(texels.AsSpan(rowStart + columns[first], last - first + 1), surface.AsSpan(index + first, last - first + 1), passes[0]);
                    continue;
                }
                // A turned sprite's source offsets (u, v) step by (uStep, vStep) from pixel to pixel.
                float px0 = x0 + 0.5f - sprite.Position.X;
                float u = (px0 * cos + py * sin) / sprite.ScaleX + sprite.Origin.X, uStep = cos / sprite.ScaleX;
                float v = (py * cos - px0 * sin) / sprite.ScaleY + sprite.Origin.Y, vStep = -sin / sprite.ScaleY;
                for (int x = x0; x <= x1; x++, index++, u += uStep, v += vStep)
                {
                    int texelIndex;
                    if (turned)
                    {
                        if (u < 0f || v < 0f || u >= source.Width || v >= source.Height)
                            continue;
                        int column = source.X + (flip ? source.Width - 1 - (int)u : (int)u), row = source.Y + (int)v;
                        if (column < 0 || row < 0 || column >= texture.Width || row >= texture.Height)
                            continue;
                        texelIndex = row * texture.Width + column;
                    }
                    else
                    {
                        int column = columns[x - x0];
                        if (column < 0)
                            continue;
                        texelIndex = rowStart + column;
                    }
                    // Pixels are packed 0xAARRGGBB; Product[v << 8 | f] is v * f / 255.
                    uint texel = texels[texelIndex];
                    int a = (int)(texel >> 24);
                    if (plainCopy)
                    {
                        if (passes[a])
                            surface[index] = texel;
                        continue;
                    }
                    a = Product[a << 8 | tintA];
                    if (!passes[a])
                        continue;
                    int r = Product[(int)(texel >> 8) & 0xFF00 | tintR], g = Product[(int)texel & 0xFF00 | tintG], b = Product[(int)(texel << 8) & 0xFF00 | tintB];
                    uint old = surface[index];
                    int oldA = (int)(old >> 24), oldR = (int)(old >> 16) & 255, oldG = (int)(old >> 8) & 255, oldB = (int)old & 255;
                    if (blend)
                    {
                        int sf = sourceBlend == Blend.SourceAlpha ? a : sourceBlend == Blend.InverseSourceAlpha ? 255 - a : sourceBlend == Blend.One ? 255 : 0;
                        int df = destinationBlend == Blend.SourceAlpha ? a : destinationBlend == Blend.InverseSourceAlpha ? 255 - a : destinationBlend == Blend.One ? 255 : 0;
                        r = Product[r << 8 | sf] + Product[oldR << 8 | df];
                        g = Product[g << 8 | sf] + Product[oldG << 8 | df];
                        b = Product[b << 8 | sf] + Product[oldB << 8 | df];
                        a = Product[a << 8 | sf] + Product[oldA << 8 | df];
                        if (r > 255) r = 255;
                        if (g > 255) g = 255;
                        if (b > 255) b = 255;
                        if (a > 255) a = 255;
                    }
                    if ((mask & ColorWriteChannels.Red) == 0) r = oldR;
                    if ((mask & ColorWriteChannels.Green) == 0) g = oldG;
                    if ((mask & ColorWriteChannels.Blue) == 0) b = oldB;
                    if ((mask & ColorWriteChannels.Alpha) == 0) a = oldA;
                    surface[index] = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | (uint)b;
                }
            }
        }

        /// <summary>Copies a row of texels, leaving out those with alpha 0 unless they pass the test too.</summary>
        private static void CopyRuns(Span<uint> texels, Span<uint> surface, bool zeroPasses)
        {
            if (zeroPasses)
            {
                texels.CopyTo(surface);
                return;
            }
            int i = 0;
            while (i < texels.Length)
            {
                int hole = texels.Slice(i).IndexOfAnyInRange(0u, 0x00FFFFFFu);
                int run = hole < 0 ? texels.Length - i : hole;
                texels.Slice(i, run).CopyTo(surface.Slice(i));
                i += run;
                if (i >= texels.Length)
                    break;
                int next = texels.Slice(i).IndexOfAnyExceptInRange(0u, 0x00FFFFFFu);
                i = next < 0 ? texels.Length : i + next;
            }
        }

        private static bool AllPass(bool[] passes)
        {
            return Array.IndexOf(passes, false) < 0;
        }

        private static bool OnlyZeroFails(bool[] passes)
        {
            return !passes[0] && Array.IndexOf(passes, false, 1) < 0;
        }

        /// <summary>The texture column for offset u into the source rectangle, or -1 outside it or the texture.</summary>
        private static int TexelColumn(float u, Rectangle source, bool flip, int textureWidth)
        {
            if (u < 0f || u >= source.Width)
                return -1;
            int column = source.X + (flip ? source.Width - 1 - (int)u : (int)u);
            return column < textureWidth && column >= 0 ? column : -1;
        }

        private static int TexelRow(float v, Rectangle source, int textureHeight)
        {
            if (v < 0f || v >= source.Height)
                return -1;
            int row = source.Y + (int)v;
            return row < textureHeight && row >= 0 ? row : -1;
        }

        /// <summary>Product[value << 8 | factor] is value * factor / 255, rounded.</summary>
        private static readonly int[] Product = MakeProducts();

        private static int[] MakeProducts()
        {
            var products = new int[65536];
            for (int i = 0; i < products.Length; i++)
                products[i] = ((i >> 8) * (i & 255) + 127) / 255;
            return products;
        }

        private static bool Passes(CompareFunction function, int alpha, int reference)
        {
            switch (function)
            {
                case CompareFunction.Never: return false;
                case CompareFunction.Less: return alpha < reference;
                case CompareFunction.Equal: return alpha == reference;
                case CompareFunction.LessEqual: return alpha <= reference;
                case CompareFunction.Greater: return alpha > reference;
                case CompareFunction.NotEqual: return alpha != reference;
                case CompareFunction.GreaterEqual: return alpha >= reference;
                default: return true;
            }
        }
    }
}
