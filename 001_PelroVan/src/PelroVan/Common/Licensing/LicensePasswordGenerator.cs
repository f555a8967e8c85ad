using System;
using System.Linq;
using System.Security.Cryptography;
using Pelrovan.Common.Security.Cryptography;

/// <summary>
/// This module contains a static LicensePasswordGenerator class
/// </summary>
namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// A static class used to generate the password for a License and to validate 
    /// a given password
    /// </summary>
    /// <printdoc>
    /// <desc>
    /// This class is used to create Password hashes for Password. Hash is always one way transformations and can never be reverted back.
    /// This ensures that Passwords can be validated without ever the Password being stored or available in clear.
    /// </desc>
    /// </printdoc>
    public static class LicensePasswordGenerator
    {
        #region Methods
        
        #region Password generator
        
        /// <summary>
        /// Generates a Password from a string provided by Pelrovan.
        /// </summary>
        /// <remarks>
        /// This is used when distributed licesens are generated and must later be unlocked.
        /// </remarks>
        /// <param name="seed">Seed string</param>
        /// <returns>A Password</returns>
        public static string CreatePassword(string seed)
        {
            //We cannot use the seed by itself, since its fairly predictable.
            //The hash algorithm is kept in the Hasher, so it can be changed later.
            return Convert.ToBase64String(Hasher.CreateHash(seed));
        }

        #endregion

        #region Password validator
        
        /// <summary>
        /// Test the passwordInClear by hashing it and comparing to hash provided.
        /// </summary>
        /// <param name="passwordInClear">A password in clear</param>
        /// <param name="generatedPassword">The password to compare to</param>
        /// <returns>A boolean indicating the result of the test</returns>
        public static bool ComparePasswords(string passwordInClear, string generatedPassword)
        {
            //Hash password in clear and compare in Base64
            return Convert.ToBase64String(Hasher.CreateHash(passwordInClear)).Equals(generatedPassword, StringComparison.Ordinal);
        }

        #endregion

        #endregion
    }
}
