/*
 * One-way hash for license checksums and license passwords: SHA-256 over the UTF-8 text.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Pelrovan.Common.Security.Cryptography
{
    public static class Hasher
    {
        public static byte[] CreateHash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        public static bool CompareHash(byte[] hash, byte[] otherHash)
        {
            return hash != null && otherHash != null && hash.SequenceEqual(otherHash);
        }
    }
}
