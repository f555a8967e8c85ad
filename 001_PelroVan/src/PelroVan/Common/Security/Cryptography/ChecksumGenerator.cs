/*
 * Checksum of a product key's body (the part before its last '-'): CRC-32 of the UTF-8 text.
 */
using System.Text;

namespace Pelrovan.Common.Security.Cryptography
{
    public static class ChecksumGenerator
    {
        public static uint CalculateChecksum(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
