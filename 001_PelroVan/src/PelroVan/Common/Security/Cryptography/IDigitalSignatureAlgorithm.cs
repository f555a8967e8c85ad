/*
 * Signs a hash that is computed beforehand, and later checks a signed hash against that hash.
 */
namespace Pelrovan.Common.Security.Cryptography
{
    public interface IDigitalSignatureAlgorithm
    {
        byte[] Sign(byte[] hash);
        bool Verify(byte[] hash, byte[] signedHash);
    }
}
