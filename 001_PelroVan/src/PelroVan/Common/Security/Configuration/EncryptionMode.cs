/*
 * Chooses the encryption source; values start at 1, so zero is not a named mode.
 */
namespace Pelrovan.Common.Security.Configuration
{
    public enum EncryptionMode 
    {
        EncryptionKey = 1,
        Certificate 
    }
}
