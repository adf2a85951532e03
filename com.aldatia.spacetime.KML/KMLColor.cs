using System.Text;
using System.Drawing;

namespace com.aldatia.spacetime.KML
{
    /// <summary>
    /// Holds a GDI+ Color and converts it to and from the KML AABBGGRR form, as text or as a 4-byte
    /// {A, B, G, R} array.
    /// </summary>
    public class KMLColor
    {
        #region members

        private Color internalColor;

        #endregion

        #region constructors

        /// <summary>
        /// The default is opaque white.
        /// </summary>
        public KMLColor()
        {
            initialize("ffffffff");
        }

        public KMLColor(string kmlColor)
        {
            initialize(kmlColor);
        }

        /// <summary>
        /// Initializes a new color that begins as opaque white and changes to the parsed GDI+ format color that the KML XML serializer has deserialized.
        /// </summary>
        /// <param name="abgr">The color components for the transparency, blue, green, and red hex color component values as a Hexademical byte array ranging from 00 to ff.</param>
        public KMLColor(byte[] abgr)
        {
            initialize(abgr);
        }

        /// <summary>
        /// Initializes a new KMLColor as a copy of the given GDI+ color.
        /// </summary>
        /// <param name="c">The GDI+ color to copy.</param>
        public KMLColor(Color c)
        {
            this.internalColor = this.copy(c);
        }

        private void initialize(string kmlColor)
        {
            // HexNumber takes up to 8 digits, and values above 7fffffff wrap to negative, so
            // "ffffffff" parses to -1. Fewer digits are padded on the left, so "ff" means alpha 0
            // with red ff. More than 8 digits throw OverflowException, null throws
            // ArgumentNullException, and a "#" or "0x" prefix throws FormatException. For
            // "7f0000ff", A=0x7f, B=0x00, G=0x00, R=0xff, which is half-transparent red.
            int kmlColorInt = int.Parse(kmlColor, System.Globalization.NumberStyles.HexNumber);

            byte[] components = new byte[4];
            components[3] = (byte)(kmlColorInt & 0xff);
            components[2] = (byte)((kmlColorInt >> 8) & 0xff);
            components[1] = (byte)((kmlColorInt >> 16) & 0xff);
            // No mask is needed: the byte cast keeps the low 8 bits even when shifting a negative
            // value fills the top with ones.
            components[0] = (byte)(kmlColorInt >> 24);

            this.initialize(components);
        }

        private void initialize(byte[] abgr)
        {
            // Opaque white stays whenever the array is null or not exactly 4 bytes long; no
            // exception is raised.
            internalColor = Color.FromArgb(255, 255, 255, 255);

            if (abgr != null && abgr.Length == 4)
            {
                //note that ABGR vs ARGB ordering in GDI+ vs Hex Alpha color components.
                internalColor = Color.FromArgb(abgr[0], abgr[3], abgr[2], abgr[1]);
            }
        }

        #endregion

        #region accessors/mutators

        /// <summary>
        /// Gets or sets the ABGR KML specification of the color components as a byte array: Alpha [0], Blue [1], Green [2] and Red [3].
        /// </summary>
        public byte[] Components
        {
            get
            {
                return this.ToByteArray();
            }
            // An array of the wrong length resets the colour to opaque white.
            set
            {
                this.initialize(value);
            }
        }

        public string KMLFormat
        {
            get
            {
                return this.ToString();
            }
            // Parses like the string constructor and throws on the same input.
            set
            {
                this.initialize(value);
            }
        }

        /// <summary>
        /// Gets or sets a copy of the color in GDI+ format.
        /// </summary>
        public Color Color
        {
            get
            {
                return this.copy(this.internalColor);
            }
            set
            {
                this.internalColor = this.copy(value);
            }
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Only the 32-bit ARGB value survives, so a named colour comes back unnamed, and Color
        /// equality with, for example, Color.White is false even when the channels match.
        /// </summary>
        private Color copy(Color c)
        {
            return Color.FromArgb(c.ToArgb());
        }

        /// <summary>
        /// Converts the object back into the hexidemical ABGR (Google/KML XML order) color string that Google Earth would expect.
        /// <returns>A hexidemical string in Google/KML XML ABGR format.</returns>
        /// </summary>
        public override string ToString()
        {
            //format is artificially made for ABGR, not by-value, but by specific byte ordering gestalt.  crummy.
            //The value of the hexidemical 4 byte integer should always be AABBGGRR in hexidecimal base 16 because that's the specification Google went with.
            StringBuilder returnValue = new StringBuilder();

            // With A=0x80, B=0x00, G=0x00, R=0xff this builds "800000ff", the same order the
            // string constructor parses.
            returnValue.Append(this.internalColor.A.ToString("x2")); //use "x2" to pad w/ zeroes to maintain 8 hexidemical digits
            returnValue.Append(this.internalColor.B.ToString("x2"));
            returnValue.Append(this.internalColor.G.ToString("x2"));
            returnValue.Append(this.internalColor.R.ToString("x2"));

            return returnValue.ToString();
        }

        /// <summary>
        /// Converts the object back into the hexidemical ABGR (Google/KML XML order) color string Components array that Google Earth would expect.
        /// </summary>
        /// <returns>An array of bytes for each color component into a hexidemical string in Google/KML XML ABGR format.</returns>
        public byte[] ToByteArray()
        {
            // A fresh array on each call, in the same {A, B, G, R} order that initialize(byte[])
            // reads.
            byte[] components = new byte[4];
            components[0] = this.internalColor.A;
            components[1] = this.internalColor.B;
            components[2] = this.internalColor.G;
            components[3] = this.internalColor.R;
            return components;
        }

        #endregion
    }
}
