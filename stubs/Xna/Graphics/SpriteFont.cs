// Stand-in for XNA Framework 3.1: SpriteFont built from a .spritefont description; its Size and Spacing give the metrics MeasureString reports (no glyphs are drawn).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class SpriteFont
    {
        /// <summary>Size in points, as pixels at 96 dots per inch.</summary>
        private readonly float emSize;

        private SpriteFont(float size, float spacing)
        {
            emSize = size * 96f / 72f;
            Spacing = spacing;
            LineSpacing = (int)Math.Ceiling(emSize * 1.15f);
        }

        public int LineSpacing { get; private set; }
        public float Spacing { get; private set; }

        /// <summary>Reads the description's Size (required) and Spacing (default 0).</summary>
        internal static SpriteFont FromDescription(string path)
        {
            var document = XDocument.Load(path);
            var size = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "Size");
            if (size == null)
                throw new FormatException("The font description has no Size.");
            var spacing = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "Spacing");
            return new SpriteFont(float.Parse(size.Value.Trim(), CultureInfo.InvariantCulture),
                spacing == null ? 0f : float.Parse(spacing.Value.Trim(), CultureInfo.InvariantCulture));
        }

        /// <summary>Width of the widest line (characters by their class of width, plus Spacing between them); height of LineSpacing a line.</summary>
        public Vector2 MeasureString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            if (text.Length == 0)
                return Vector2.Zero;
            float widest = 0f, width = 0f;
            int lines = 1, inLine = 0;
            foreach (char c in text)
            {
                if (c == '\r')
                    continue;
                if (c == '\n')
                {
                    lines++;
                    width = 0f;
                    inLine = 0;
                    continue;
                }
                width += CharacterWidth(c) + (inLine > 0 ? Spacing : 0f);
                inLine++;
                widest = Math.Max(widest, width);
            }
            return new Vector2(widest, lines * LineSpacing);
        }

        private float CharacterWidth(char c)
        {
            if (" .,:;'!|iljtfrI()[]".IndexOf(c) >= 0)
                return emSize * 0.28f;
            if ("mwMW@%".IndexOf(c) >= 0)
                return emSize * 0.85f;
            if (char.IsUpper(c))
                return emSize * 0.67f;
            return emSize * 0.55f;
        }
    }
}
