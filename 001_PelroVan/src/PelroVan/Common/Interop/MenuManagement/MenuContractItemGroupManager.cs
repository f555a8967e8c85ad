using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrovan.Common.Interop.MenuManagement
{
    /// <summary>
    /// Handles menu item group management. Group relations between PelroVan menu items are handled here.
    /// </summary>
    public class MenuContractItemGroupManager
    {
        #region Private Fields

        private static MenuContractItemGroupManager m_managerInstance;

        #endregion

        #region Private Properties

        private static MenuContractItemGroupManager Instance
        {
            get
            {
                MenuContractItemGroupManager instance = m_managerInstance ?? new MenuContractItemGroupManager();
                m_managerInstance = instance;
                return instance;
            }
        }

        #endregion

        #region Protected Fields

        protected Dictionary<string, MenuContractItemGroup> m_groups;
        protected Dictionary<string, List<MenuContractItem>> m_associations;

        #endregion

        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="MenuContractItemGroupManager" /> class.
        /// </summary>
        protected MenuContractItemGroupManager()
        {
            this.m_groups = new Dictionary<string, MenuContractItemGroup>();
            this.m_associations = new Dictionary<string, List<MenuContractItem>>();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The group instance.</returns>
        protected virtual MenuContractItemGroup GetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentException("GroupName can not be null or an empty string", "groupName");
            }

            if (m_groups.ContainsKey(groupName))
            {
                return m_groups[groupName];
            }
            else
            {
                MenuContractItemGroup newGroup = new MenuContractItemGroup(groupName);
                m_groups.Add(groupName, newGroup);
                return newGroup;
            }
        }

        /// <summary>
        /// Sets the group association.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="group">The group.</param>
        protected virtual void SetGroupAssociation(MenuContractItem item, MenuContractItemGroup group)
        {

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            else if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (item.OwnerGroup != group)
            {
                RemoveGroupAssociation(item);
            }

            if (!m_associations.ContainsKey(group.GroupName))
            {
                List<MenuContractItem> groupItems = new List<MenuContractItem>();
                groupItems.Add(item);
                m_associations.Add(group.GroupName, groupItems);
                item.OwnerGroup = group;
            }
            else if (m_associations[group.GroupName].Find((search) => (search.Name.Equals(item.Name, StringComparison.Ordinal))) == null)
            {
                m_associations[group.GroupName].Add(item);
                item.OwnerGroup = group;
            }
            else
            {
                item.OwnerGroup = group;
            }
        }


        /// <summary>
        /// Removes a group association. 
        /// </summary>
        /// <param name="item">The item to remove the association from.</param>
        protected virtual void RemoveGroupAssociation(MenuContractItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }


            MenuContractItemGroup associatedGroup = GetGroupAssociation(item);

            if (associatedGroup != null)
            {
                m_associations[associatedGroup.GroupName].Remove(item);
                item.OwnerGroup = null;
            }
        }

        /// <summary>
        /// Removes a group association. 
        /// </summary>
        /// <param name="item">The item to remove the association from.</param>
        /// <param name="group">The associated group.</param>
        protected virtual void RemoveGroupAssociation(MenuContractItem item, MenuContractItemGroup group)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            else if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (m_associations.ContainsKey(group.GroupName))
            {
                m_associations[group.GroupName].Remove(item);
                item.OwnerGroup = null;
            }
        }


        /// <summary>
        /// Gets the group association.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        protected MenuContractItemGroup GetGroupAssociation(MenuContractItem item)
        {
            return item.OwnerGroup;
        }

        protected List<MenuContractItem> GetAssociatedItemsToGroup(MenuContractItemGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (!m_associations.ContainsKey(group.GroupName))
            {
                return new List<MenuContractItem>();
            }
            else
            {
                return m_associations[group.GroupName];
            }
        }


        #endregion

        #region Static Interface

        #region Public

        /// <summary>
        /// Creates or gets a group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>A new group instance if not previously existent, otherwise the existing group instance.</returns>
        public static MenuContractItemGroup CreateOrGetGroup(string groupName)
        {
            return Instance.GetGroup(groupName);
        }

        #endregion

        #region Internal


        /// <summary>
        /// Creates an association between a item and a group.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="group">The group.</param>
        internal static void SetAssociation(MenuContractItem item, MenuContractItemGroup group)
        {
            Instance.SetGroupAssociation(item, group);
        }

        /// <summary>
        /// Gets the group assocation of a MenuContractItem.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The MenuContractItemGroup</returns>
        internal static MenuContractItemGroup GetAssociation(MenuContractItem item)
        {
            return Instance.GetGroupAssociation(item);
        }

        internal static List<MenuContractItem> GetAssociatedItems(MenuContractItemGroup group)
        {
            return Instance.GetAssociatedItemsToGroup(group);
        }

        internal static void RemoveAssociation(MenuContractItem item, MenuContractItemGroup group)
        {
            Instance.RemoveGroupAssociation(item, group);
        }

        internal static void RemoveAssociation(MenuContractItem item)
        {
            Instance.RemoveGroupAssociation(item);
        }

        #endregion

        #endregion
    }
}
