/*
 * Outcome of a license login, with one success value and four failure reasons; each Description
 * holds a message that can be shown to the user.
 */
using System.ComponentModel;

namespace Pelrovan.Common.Licensing
{
    public enum LicenseAuthenticationStatus
    {
        [Description("Authentication OK")]
        AuthenticationOk,
        [Description("Authentication failed! Incorrect password")]
        IncorrectPassword,
        [Description("The license was not found!")]
        LicenseNotFound,
        [Description("The license has expired!")]
        LicenseExpired,
        [Description("The license is inactive!")]
        LicenseInactive
    }
}
