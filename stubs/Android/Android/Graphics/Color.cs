// Stand-in for Android.Graphics.Color: an ARGB colour.
using System.Globalization;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        /// <summary>
        /// A colour written as in resources: #RGB, #ARGB, #RRGGBB or #AARRGGBB.
        /// </summary>
        internal static Color ParseColor(string text)
        {
            // Unlike Android's parseColor, this takes #RGB, #ARGB and colours without the #.
            var hex = text.Trim().TrimStart('#');
            if (hex.Length <= 4)
            {
                var expanded = "";
                foreach (var c in hex)
                {
                    expanded += new string(c, 2);
                }
                hex = expanded;
            }
            if (hex.Length == 6)
            {
                hex = "FF" + hex;
            }
            return new Color(unchecked((int)uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
        }

        internal SKColor ToSKColor() => new SKColor(R, G, B, A);

        public override string ToString() => "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
    }
}
