using System;
using System.IO;
using System.Linq;
using System.Text;
using PdbConvertor.Core;
using Xunit;

namespace PdbConvertor.Tests
{
    public class CoreTests
    {
        static readonly Encoding cp1250 = Encoding.GetEncoding(1250);

        [Theory]
        [InlineData("61 62 63", "abc")]                       // literals 0x09-0x7F
        [InlineData("02 E8 9A 61", "čša")]                    // 0x01-0x08: that many raw bytes
        [InlineData("61 62 63 80 18", "abcabc")]              // back-reference: distance 3, length 3
        [InlineData("61 80 08", "aaaa")]                      // a distance shorter than the length repeats
        [InlineData("C1 E2", " A b")]                         // 0xC0-0xFF: a space and a character
        [InlineData("61 80 2A", "a?????")]                    // a reference before the start gives '?'
        [InlineData("61 00 62", "a")]                         // a zero byte ends the text
        public void DecodeReadsEachTokenKind(string hex, string expected)
        {
            byte[] data = hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
            Assert.Equal(expected, LzCodec.decode(data, cp1250));
        }

        [Fact]
        public void UnknownVersionWithoutFormIsRefused()
        {
            string pdb = Path.GetTempFileName();
            try
            {
                new PdbDoc(null, 1, cp1250).convertText("text", pdb, true, false);
                byte[] b = File.ReadAllBytes(pdb);
                // Record 0's offset is the first entry after the 72-byte header and 6-byte list.
                int rec0 = (b[78] << 24) | (b[79] << 16) | (b[80] << 8) | b[81];
                b[rec0 + 1] = 3;
                File.WriteAllBytes(pdb, b);

                Exception ex = Assert.Throws<Exception>(() => new PdbDoc(pdb, cp1250, null).readFromFile());
                Assert.Equal("Unsupported format", ex.Message);
            }
            finally
            {
                File.Delete(pdb);
            }
        }
    }
}
