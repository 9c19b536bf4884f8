// Stand-in for XNA Framework 3.1: the record of strings drawn with SpriteBatch.DrawString, frame by frame, which the `look` command prints.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    internal static class DrawnText
    {
        private static readonly object sync = new object();
        private static List<string> current = new List<string>();
        private static IList<string> lastFrame = new List<string>().AsReadOnly();

        /// <summary>The strings of the last finished frame: the text, then its position rounded, e.g. "Score @ (540, 600)".</summary>
        internal static IList<string> LastFrame
        {
            get { lock (sync) return lastFrame; }
        }

        internal static void Record(string text, Vector2 position)
        {
            var entry = string.Format(CultureInfo.InvariantCulture, "{0} @ ({1}, {2})", text,
                (int)Math.Round(position.X, MidpointRounding.AwayFromZero), (int)Math.Round(position.Y, MidpointRounding.AwayFromZero));
            lock (sync)
                current.Add(entry);
        }

        /// <summary>This frame's strings become LastFrame; the next frame starts with none.</summary>
        internal static void EndFrame()
        {
            lock (sync)
            {
                lastFrame = current.AsReadOnly();
                current = new List<string>();
            }
        }
    }
}
