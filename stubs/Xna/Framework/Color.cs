// Stand-in for XNA Framework 3.1 (maths): Color, a 32-bit RGBA colour; serialises as R, G, B, A properties.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private byte r;
        private byte g;
        private byte b;
        private byte a;

        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }
        public byte A { get { return a; } set { a = value; } }

        public Color(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>Components from 0 to 1, clamped to that range.</summary>
        public Color(float r, float g, float b, float a)
        {
            this.r = ToByte(r);
            this.g = ToByte(g);
            this.b = ToByte(b);
            this.a = ToByte(a);
        }

        public Color(Vector4 vector)
            : this(vector.X, vector.Y, vector.Z, vector.W)
        {
        }

        /// <summary>The colour's red, green and blue with a new alpha from 0 to 1.</summary>
        public Color(Color rgb, float a)
        {
            r = rgb.r;
            g = rgb.g;
            b = rgb.b;
            this.a = ToByte(a);
        }

        private static byte ToByte(float value)
        {
            if (float.IsNaN(value) || value <= 0f)
                return 0;
            if (value >= 1f)
                return 255;
            return (byte)Math.Round(value * 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(r / 255f, g / 255f, b / 255f, a / 255f);
        }

        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }

        public bool Equals(Color other) { return this == other; }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return (a << 24) | (r << 16) | (g << 8) | b; }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", r, g, b, a);
        }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color LightGreen { get { return new Color(144, 238, 144, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color Magenta { get { return new Color(255, 0, 255, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
    }
}
