/*
 * Contract every add-in implements: a display name, a way to open its main form, license gating,
 * and a shared list of menu contract publishers that it can read or replace.
 */
using Pelrovan.Common.Collections;
using Pelrovan.Common.Interop.MenuManagement;

namespace Pelrovan.Common.Interop
{
    /// <summary>
    /// Interface for all PelroVan addins.
    /// </summary>
    public interface IAddIn
    {

        /// <summary>
        /// Tells whether the add-in is under license control; LicenseControlId gives the identifier
        /// used for that check.
        /// </summary>
        bool IsLicenseControlled { get; }
        string LicenseControlId { get; }

        /// <summary>
        /// Collection of public menu contracts exposed by PelroVan AddIns, from
        /// which other AddIns may extend or modify.
        /// </summary>
        NotifierList<IMenuContractPublisher> MenuContractPublishers { get; set; }

        /// <summary>
        /// Readonly property containing the name of the PelroVan AddIn.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Displays the main form of the PelroVan AddIn.
        /// </summary>
        void ShowAddIn();
    }
}
