/*
 * Reverses byte order for big-endian fields, e.g. 0x1234 becomes 0x3412 and 0x11223344 becomes
 * 0x44332211; applying it twice restores the value.
 */
namespace PdbConvertor.Core
{
    public class Swapper
    {
        public static ushort sushort (ushort u)
        {
            return (ushort)((u >> 8 & 255) | (u << 8 & 0xFF00));
        }

        public static uint suint(uint u)
        {
            return (u << 24 & 0xFF000000)
                | (u << 8 &   0x00FF0000)
                | (u >> 24 &  0x000000FF)
                | (u >> 8 &   0x0000FF00);
        }
    }
}
