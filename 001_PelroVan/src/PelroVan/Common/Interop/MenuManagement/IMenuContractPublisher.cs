using System;
using System.Collections.Generic;

namespace Pelrovan.Common.Interop.MenuManagement
{
    /// <summary>
    /// An interface for all PelroVan AddIns exposing a menu
    /// contract to be handled and extended by other AddInss.
    /// </summary>
    public interface IMenuContractPublisher 
    {

        /// <summary>
        /// Gets the current contract.
        /// </summary>
        /// <returns></returns>
        List<MenuContractItem> GetContract();

        /// <summary>
        /// Gives a hint to the AddIn manager
        /// if the addIn is visible as a 
        /// component (not using AddInDisplay)
        /// </summary>
        /// <returns></returns>
        bool IsVisible();

        /// <summary>
        /// Gives AddIns that use this the
        /// ability to add or remove menus
        /// in the AddInmanager etc.
        /// </summary>
        event EventHandler<GenericEventArgs<bool>> PublisherVisibleChanged;

        /// <summary>
        /// Gets the set of non-OverridableMenuContractItems.
        /// </summary>		
        /// <returns>An IEnumerable containing the items</returns>
        IEnumerable<MenuContractItem> GetNonOverridableMenuContractItems();
        
    }
}
