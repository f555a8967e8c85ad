/*
 * Choices run from ignoring the change, through notifying, to replacing the locally stored copy
 * with or without a notice.
 */
namespace Pelrovan.Common.Licensing.Monitoring
{
    /// <summary>
    /// Used by the PelroVan License Monitor to decide what to do
    /// when it detects a change to a stored license definition.
    /// </summary>
    public enum LicenseDefinitionChangedAction
    {
        None,
        NotifyOnly,
        NotityAndOverwriteLocalCopy,
        OverwriteLocalCopy 
    }
}
