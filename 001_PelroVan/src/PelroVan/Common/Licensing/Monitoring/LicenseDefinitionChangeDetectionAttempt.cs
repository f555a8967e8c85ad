/*
 * Outcome of one check for license changes; Undefined is the zero default.
 */
using System.Xml.Serialization;

namespace Pelrovan.Common.Licensing.Monitoring
{
    public enum LicenseDefinitionChangeDetectionAttempt
    {
        Undefined = 0,
        Completed,
        Failed,
        Aborted
    }
}
