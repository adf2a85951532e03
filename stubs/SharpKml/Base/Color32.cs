// Stand-in for SharpKml.Base.Color32 of the SharpKml library (not served): a KML colour, written as hex "aabbggrr".
using System;
using System.Globalization;

namespace SharpKml.Base
{
    public struct Color32
    {
        private readonly uint _abgr;

        public Color32(byte alpha, byte blue, byte green, byte red)
        {
            _abgr = ((uint)alpha << 24) | ((uint)blue << 16) | ((uint)green << 8) | red;
        }

        private Color32(uint abgr)
        {
            _abgr = abgr;
        }

        internal static Color32 Parse(string text)
        {
            return new Color32(uint.Parse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return _abgr.ToString("x8", CultureInfo.InvariantCulture);
        }
    }
}
