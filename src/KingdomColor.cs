/*
 * An RGBA colour as four bytes, each zero by default.
 */
namespace SelreNix.Core
{
    public class KingdomColor
    {
        public byte R = 0;
        public byte G = 0;
        public byte B = 0;
        public byte A = 0;
    }
}
