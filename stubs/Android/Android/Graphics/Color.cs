// Stand-in of Android.Graphics.Color: an ARGB colour value.
using System;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }

        public byte A { get => (byte)(argb >> 24); set => argb = (argb & 0x00FFFFFF) | (value << 24); }
        public byte R { get => (byte)(argb >> 16); set => argb = (int)((argb & 0xFF00FFFF) | (uint)(value << 16)); }
        public byte G { get => (byte)(argb >> 8); set => argb = (int)((argb & 0xFFFF00FF) | (uint)(value << 8)); }
        public byte B { get => (byte)argb; set => argb = (int)((argb & 0xFFFFFF00) | value); }
        public int ToArgb() => argb;
        // The HSL lightness, 0 to 1.
        public float GetBrightness() => (System.Math.Max(R, System.Math.Max(G, B)) + System.Math.Min(R, System.Math.Min(G, B))) / 510f;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;
        public static Color ParseColor(string colorString)
        {
            var s = colorString.TrimStart('#');
            uint v = Convert.ToUInt32(s, 16);
            if (s.Length == 6) v |= 0xFF000000;
            else if (s.Length != 8) throw new ArgumentException("Unknown color");
            return new Color((int)v);
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Green => new Color(unchecked((int)0xFF008000));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color LightSalmon => new Color(unchecked((int)0xFFFFA07A));

        public static implicit operator int(Color c) => c.argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
        public override string ToString() => $"#{(uint)argb:X8}";
    }
}
