/*
 * Converts between SecureString and ordinary strings. Reading out copies the protected characters
 * into an unmanaged BSTR and builds a managed string from it. The BSTR is always zeroed and freed,
 * even when building the string throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace System.Security
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Returns the insecure string which is encapsulated by the secure string.
        /// </summary>
        /// <param name="secureString"></param>
        /// <returns></returns>
        public static string ToInsecureString(this SecureString secureString)
        {
            // Marshal.SecureStringToBSTR throws ArgumentNullException for a null secureString, so
            // no BSTR is allocated in that case.
            IntPtr insecureHandle = Marshal.SecureStringToBSTR(secureString);
            try
            {
                return Marshal.PtrToStringBSTR(insecureHandle);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(insecureHandle);
            }
        }

        /// <summary>
        /// Returns a new secure string that encapsulates the specified string.
        /// </summary>
        /// <param name="insecureString"></param>
        /// <returns></returns>
        public static SecureString ToSecureString(this string insecureString)
        {
            SecureString secureString = new SecureString();
            for (int i = 0; i < insecureString.Length; i++)
            {
                secureString.AppendChar(insecureString[i]);
            }
            // Read-only, so the returned instance cannot be appended to or cleared; a null
            // insecureString throws NullReferenceException at the Length read.
            secureString.MakeReadOnly();

            return secureString;
        }
    }
}
