using System.Text;

namespace PdbConvertor.Core
{
    /// <summary>
    /// Encoding helpers that treat the first zero byte as the end of the text.
    /// </summary>
    internal static class FastAsciiBytesToString
    {
        public static string AsciiBytesToString(byte[] buffer, int offset, int maxLength, Encoding encoding)
        {
            for (int j = offset + maxLength, i = offset; i < j; i++)
            {
                // The zero byte is excluded; with nothing before it, the result is empty.
                if (buffer[i] == 0)
                {
                    // recognized ASCII-Z string. we got this:
                    // string 0xXXXXXYY000000000
                    return encoding.GetString(buffer, offset, i - offset);
                }
            }
            // no terminating zero, just convert from the offset to max length and return.
            return encoding.GetString(buffer, offset, maxLength);
        }

        public static byte[] StringToBytes(string s, Encoding useEncoding)
        {
            return useEncoding.GetBytes(s);
        }

        public static byte[] StringToBytesAsc(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }
    }
}
