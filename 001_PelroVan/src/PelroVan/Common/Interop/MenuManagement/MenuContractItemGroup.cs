using System.Collections.Generic;

namespace Pelrovan.Common.Interop.MenuManagement
{
    /// <summary>
    /// Represents a group where all menu items participating in a group should be treated as one.
    /// </summary>
    public class MenuContractItemGroup
    {
        private string m_groupName;

        public string GroupName
        {
            get { return m_groupName; }
            internal set { m_groupName = value; }
        }

        public List<MenuContractItem> AssociatedItems
        {
            get { return MenuContractItemGroupManager.GetAssociatedItems(this); }
        }

        internal MenuContractItemGroup(string groupName)
        {
            m_groupName = groupName;
        }
    }
}
