/*
 * Packs bytes into a byte-oriented LZ77 format and unpacks them back into a string. Each
 * compressed byte is read by its range: 0x00 and 0x09-0x7F are literals, 0x01-0x08 give a count of
 * raw bytes that follow, 0x80-0xBF begin a two-byte back-reference, and 0xC0-0xFF stand for a
 * space followed by that byte XOR 0x80. encode looks for the longest earlier match at each
 * position and otherwise writes one of the literal forms, while decode reverses each form in one
 * pass.
 */
using System;
using System.Linq;
using System.Text;
using PdbConvertor.Core;

namespace PdbConvertor.Core
{
    class LzCodec
    {
        public static string decode(byte[] data, Encoding encoding)
        {
            // A back-reference is two input bytes that produce up to ten output bytes, so one
            // input byte yields at most five output bytes; ten per input byte plus one leaves room
            // for the trailing zero.
            byte[] output = new byte[data.Length * 10 + 1];
            int outcnt = 0;
            for (uint i = 0; i < data.Length; i++)
            {
                if (data[i] == 0)
                {
                    output[outcnt] = 0;
                    outcnt += 1;
                }
                else if ((data[i] >= 0x09) && (data[i] <= 0x7f))
                {
                    output[outcnt] = data[i];
                    outcnt += 1;
                }
                else if ((data[i] >= 0x01) && (data[i] <= 0x08))
                {
                    // For a raw run, the next copycnt bytes are copied unchanged, and the copy
                    // stops early if the data ends.
                    byte copycnt = data[i];
                    i++;
                    for (int j = 0; j < copycnt && i < data.Length; j++)
                    {
                        output[outcnt] = data[i];
                        outcnt += 1;
                        i++;
                    }
                    // Steps back one, because the copy loop has already moved past the run and the
                    // outer loop adds one.
                    i--;
                }
                else if ((data[i] >= 0x80) && (data[i] <= 0xbf))
                {
                    uint l = 0;
                    byte m = data[i];
                    i++;
                    m &= 0x3F;
                    if (i < data.Length)
                    {
                        // The distance takes 11 bits, the low six of the first byte and then the
                        // top five of the second, and the low three bits give the length minus 3.
                        // For 0x83 0x22 the distance is (3<<5)|4 = 100 and the length is 2+3 = 5.
                        l = ((uint)m << 5) | ((uint)(data[i] >> 3) & 0x1f);
                        int k = (int)(outcnt - l);
                        int n = (data[i] & 0x07) + 3;
                        if (k >= 0)
                        {
                            // Copying one byte at a time lets a distance shorter than the length
                            // repeat recent output; with distance 1 and length 5, the previous
                            // byte is written five times.
                            for (int j = 0; j < n; j++)
                            {
                                output[outcnt] = output[k + j];
                                outcnt += 1;
                            }
                        }
                        else
                        {
                            // When the distance reaches back before the start of the output, n
                            // bytes of value 63 are written in place of the copy.
                            for (int j = 0; j < n; j++)
                            {
                                output[outcnt] = 63;
                                outcnt += 1;
                            }
                        }
                    }
                }
                else if ((data[i] >= 0xc0) && (data[i] <= 0xff))
                {
                    output[outcnt] = 32;
                    outcnt += 1;
                    output[outcnt] = (byte)(data[i] ^ 0x80);
                    outcnt += 1;
                }
            }
            // AsciiBytesToString stops at the first zero byte, so a zero decoded from the data
            // also ends the returned string at that point.
            output[outcnt] = 0;
            return FastAsciiBytesToString.AsciiBytesToString(output, 0, outcnt, encoding);
        }

        public static byte[] encode(byte[] data)
        {
            // A byte escaped alone takes two bytes, the most that any input byte takes.
            byte[] output = new byte[data.Length * 2];
            int outcnt = 0;
            int i = 0;
            int maxpos = 0;
            while (i < data.Length)
            {
                // The search window reaches at most 2047 bytes back, the largest distance the
                // 11-bit field can hold.
                maxpos = Math.Max(i - 2047, 0);
                int pos = 0;
                int len = 0;
                for (int j = maxpos; j < i; j++)
                {
                    if (i == 0) break;
                    if (data[j] == data[i])
                    {
                        int start = j;
                        int cnt;
                        // A match is measured up to 10 bytes, the longest length whose value minus
                        // 3 fits in three bits. It may extend past i, which decode's byte-by-byte
                        // copy handles.
                        for (cnt = 0; cnt < 10; cnt++)
                        {
                            if ((start + cnt) >= data.Length) break;
                            if ((i + cnt) >= data.Length) break;
                            if (data[start + cnt] != data[i + cnt])
                                break;
                        }
                        if (cnt > len)
                        {
                            pos = start;
                            len = cnt;
                        }
                        // A match of 9 or 10 bytes ends the search. Otherwise the match kept is
                        // the earliest one, farthest back, among those of the greatest length.
                        if (len > 8) break;
                    }
                }
                // The shortest length a back-reference can encode is three, so shorter matches
                // fall back to literals.
                if (len < 3)
                {
                    if (data[i] == 0)
                    {
                        output[outcnt] = data[i];
                        i++;
                        outcnt++;
                    }
                    else if ((data[i] >= 128 && data[i] <= 191) || (data[i] >= 1 && data[i] <= 8) || (data[i] >= 0xc0 && data[i] <= 0xff))
                    {
                        int cnt = i;
                        while (cnt < data.Length)
                        {
                            if ((data[cnt] >= 128 && data[cnt] <= 191) || (data[cnt] >= 1 && data[cnt] <= 8) || (data[cnt] >= 0xc0 && data[cnt] <= 0xff))
                            {
                                cnt += 1;
                                if ((cnt - i) > 7)
                                    break;
                            }
                            else
                                break;
                        }
                        cnt = output[outcnt] = (byte)(cnt - i);
                        outcnt += 1;
                        for (int j = 0; j < cnt; j++)
                        {
                            output[outcnt] = data[i];
                            outcnt += 1;
                            i++;
                        }
                    }
                    else if (data[i] == 32 && i < (data.Length - 1))
                    {
                        byte ttmp = (byte)(data[i + 1] ^ 0x80);
                        if (ttmp >= 0xc0 && ttmp <= 0xff)
                        {
                            output[outcnt] = ttmp;
                            outcnt += 1;
                            i++;
                            i++;
                        }
                        else
                        {
                            output[outcnt] = data[i];
                            outcnt += 1;
                            i++;

                        }
                    }
                    else
                    {
                        output[outcnt] = data[i];
                        outcnt += 1;
                        i++;
                    }
                }
                else
                {
                    // For distance 100 and length 5, byte1 = 0x80|(100>>5) = 0x83 and byte2 =
                    // ((100<<3)&0xF8)|2 = 0x22.
                    uint relpos = (uint)(i - pos);
                    byte tlen = (byte)(len - 3);
                    byte byte1 = (byte)((((relpos >> 5) & 0x3f) | 0x80));
                    byte byte2 = (byte)((((relpos << 3) & 0xF8) | tlen));
                    i = i + len;
                    output[outcnt] = byte1;
                    outcnt++;
                    output[outcnt] = byte2;
                    outcnt++;
                }
            }
            byte[] retn = new byte[outcnt];
            Array.Copy(output, retn, outcnt);
            return retn;
        }
    }
}
