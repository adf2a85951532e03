/*
 * Holds one colour as four byte channels, alpha first, matching the constructor's argument order.
 */
namespace MapLib
{
    public struct ByteColor
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public ByteColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }
    }
}
