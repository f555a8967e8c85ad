/*
 * Builds and maintains the items of a WinForms MenuStrip from contracts supplied by registered
 * publishers. Each contract is a list of MenuContractItem placed by a path of PathToken steps.
 * Bind, a publisher's PublisherVisibleChanged event, and the override calls all go through Update.
 * Update places each contract item under its top-level item, creating missing path items unless a
 * token is AssumeExist, sets its visibility and then regroups. Visibility per item name is kept in
 * m_actualVisibility and read by GroupifyItems, which moves group members next to each other and
 * adds, shows, hides or removes separators around them. Publishers must be added with
 * AddPublisherSource before Bind picks them up, and Update adds items to the strip passed to the
 * MenuStrip constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace Pelrovan.Common.Interop.MenuManagement
{
    public class MenuManager
    {
        /// <summary>
        /// Set only by the MenuStrip constructor, so Instance returns the latest manager built with
        /// a strip, or null if none was.
        /// </summary>
        static MenuManager m_menuManager;

        /// <summary>
        /// Keyed by contract item name; true when the item was last made visible. Seeded from the
        /// publisher's visibility in AddPublisherSource and updated by SetVisibility; GroupifyItems
        /// reads it with the indexer, so every grouped item name must already be present.
        /// </summary>
        private Dictionary<string, bool> m_actualVisibility;
        private List<IMenuContractPublisher> m_menuSources;
        /// <summary>
        /// Top-level items keyed by site; GetMainItemByText checks these keys against the text of a
        /// path's first token before it scans the strip.
        /// </summary>
        private Dictionary<string, ToolStripMenuItem> m_menuMainItems;
        /// <summary>
        /// Per-publisher strategy that takes the place of each item's own ShowStrategy in
        /// SetVisibility.
        /// </summary>
        private Dictionary<IMenuContractPublisher, MenuContractStrategy> m_showStrategyOverrides;
        /// <summary>
        /// Items of a publisher that keep their own ShowStrategy while an override is set; they are
        /// matched by reference.
        /// </summary>
        private Dictionary<IMenuContractPublisher, IEnumerable<MenuContractItem>> m_showStrategyOverridesExceptions;
        /// <summary>
        /// Separators inserted by SetSeparators, listed per group name, so they can be hidden when
        /// none of the group's members is visible in a collection.
        /// </summary>
        private Dictionary<string, List<ToolStripSeparator>> m_groupSeparators;
        private MenuStrip m_menuStrip;

        public static MenuManager Instance
        {
            get
            {
                return m_menuManager;
            }
        }

        public MenuStrip MenuStrip
        {
            get
            {
                return m_menuStrip;
            }
        }

        /// <summary>
        /// Runs the parameterless constructor first so the collections exist, then registers this
        /// instance as the static Instance.
        /// </summary>
        public MenuManager(MenuStrip menuStripToManage)
            : this()
        {
            m_menuStrip = menuStripToManage;
            m_menuManager = this;
        }

        /// <summary>
        /// Leaves m_menuStrip null and does not set Instance.
        /// </summary>
        public MenuManager()
        {
            m_menuSources = new List<IMenuContractPublisher>();
            m_menuMainItems = new Dictionary<string, ToolStripMenuItem>();
            m_showStrategyOverrides = new Dictionary<IMenuContractPublisher, MenuContractStrategy>();
            m_showStrategyOverridesExceptions = new Dictionary<IMenuContractPublisher, IEnumerable<MenuContractItem>>();
            m_actualVisibility = new Dictionary<string, bool>();
            m_groupSeparators = new Dictionary<string, List<ToolStripSeparator>>();
        }

        /// <summary>
        /// Each site may be registered once; a second call with the same site throws
        /// ArgumentException.
        /// </summary>
        public void AddMenuMainItem(string site, ToolStripMenuItem menuItem) 
        {
            if (String.IsNullOrEmpty(site))
            {
                throw new ArgumentException("Site can not be null or an empty string", "site");
            }

            if (menuItem == null)
            {
                throw new ArgumentNullException("menuItem");
            }

            if (m_menuMainItems.ContainsKey(site))
            {
                throw new ArgumentException(string.Format("The site {0} is already registered with this Menu Manager", site), site);
            }

            m_menuMainItems.Add(site, menuItem);
        }

        public void AddPublisherSource(IMenuContractPublisher source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

             // Adding the same publisher again is ignored, so its handler is attached once. Each
             // contract item name is recorded with the publisher's current visibility;
             // Dictionary.Add throws if a name is already recorded, including a name that appears
             // in another publisher's contract.
             if (!m_menuSources.Contains(source))
             {
                 bool sourceVisible = source.IsVisible();

                 List<MenuContractItem> contract = source.GetContract();
                 for (int k = 0; k < contract.Count; k++)
                 {
                     m_actualVisibility.Add(contract[k].Name, sourceVisible);
                 }

                source.PublisherVisibleChanged += new EventHandler<GenericEventArgs<bool>>(source_PublisherVisibleChanged);
                m_menuSources.Add(source);
             }
        }

        public void RemovePublisherSource(IMenuContractPublisher source)
        {
            if(source == null) 
            {
                throw new ArgumentNullException("source");
            }

            if(m_menuSources.Contains(source))
            {
                // A new delegate for the same method and target compares equal, so this detaches
                // the handler attached in AddPublisherSource.
                source.PublisherVisibleChanged -= new EventHandler<GenericEventArgs<bool>>(source_PublisherVisibleChanged);

                // Runs while the publisher is still listed; it takes its items off the menu and
                // their names out of m_actualVisibility.
                RemovePublisherItems(source);

                m_menuSources.Remove(source);
            }
        }

        /// <summary>
        /// Builds the menu from every registered publisher using each one's current IsVisible;
        /// calling it again re-runs Update, which skips items whose text is already present.
        /// </summary>
        public void Bind()
        {
            for (int i = 0; i < m_menuSources.Count; i++)
            {
                Update(m_menuSources[i], m_menuSources[i].IsVisible());
            }
        }

        public void InvokePublisherSourceShowStrategyOverride(IMenuContractPublisher publisher, MenuContractStrategy showStrategy)
        {
            if (publisher == null)
            {
                throw new ArgumentNullException("publisher");
            }

            // Replaces any earlier override for the publisher, then re-applies visibility at once
            // through Update.
            if (m_showStrategyOverrides.ContainsKey(publisher))
            {
                m_showStrategyOverrides[publisher] = showStrategy;
            }
            else
            {
                m_showStrategyOverrides.Add(publisher, showStrategy);
            }

            Update(publisher, publisher.IsVisible());
        }

        public void InvokePublisherSourceShowStrategyOverride(IMenuContractPublisher publisher, MenuContractStrategy showStrategy, IEnumerable<MenuContractItem> exceptions)
        {
            if (publisher == null)
            {
                throw new ArgumentNullException("publisher");
            }

            // A null list keeps any exceptions stored earlier for this publisher; a non-null one
            // replaces them.
            if (exceptions != null)
            {
                m_showStrategyOverridesExceptions[publisher] = exceptions;
            }
            InvokePublisherSourceShowStrategyOverride(publisher, showStrategy);
         }

        public void RevokePublisherSourceShowStrategyOverride(IMenuContractPublisher publisher)
        {
            if (publisher == null)
            {
                throw new ArgumentNullException("publisher");
            }

            // Both the exception list and the override are dropped before Update runs, so items
            // fall back to their own ShowStrategy.
            if (m_showStrategyOverridesExceptions.ContainsKey(publisher))
            {
                m_showStrategyOverridesExceptions.Remove(publisher);
            }

            if (m_showStrategyOverrides.ContainsKey(publisher))
            {
                m_showStrategyOverrides.Remove(publisher);
            }

            Update(publisher, publisher.IsVisible());
        }

        /// <summary>
        /// Detaches each contract item's menu item from its parent drop-down or, with no owner
        /// item, from the strip that owns it. Parent items made while building the path stay in
        /// place.
        /// </summary>
        private void RemovePublisherItems(IMenuContractPublisher publisher)
        {
            List<MenuContractItem> contract = publisher.GetContract();

            for (int i = 0; i < contract.Count; i++)
            {
                ToolStripMenuItem item = contract[i].GetToolStripMenuItem().OwnerItem as ToolStripMenuItem;

                if (item != null)
                {
                    item.DropDownItems.Remove(contract[i].GetToolStripMenuItem());
                }
                else if (contract[i].GetToolStripMenuItem().Owner != null)
                {
                    // an item on the menu strip itself
                    contract[i].GetToolStripMenuItem().Owner.Items.Remove(contract[i].GetToolStripMenuItem());
                }

                m_actualVisibility.Remove(contract[i].Name);
            }
        }

        private void source_PublisherVisibleChanged(object sender, GenericEventArgs<bool> e)
        {
            // The sender is cast with as, so a sender that is not a publisher reaches Update as
            // null and is ignored there.
            IMenuContractPublisher source = sender as IMenuContractPublisher;

           Update(source, e.Data);
        }

        private void Update(IMenuContractPublisher publisher, bool visible)
        {
            if (publisher == null)
            {
                return;
            }

            List<MenuContractItem> contract = publisher.GetContract();
            if (contract == null)
            {
                return;
            }

            string firstValue = String.Empty;
            MenuContractItem item = null;
            for (int i = 0; i < contract.Count; i++)
            {
                item = contract[i];
                // A null first path node marks a top-level item: it is added to the strip unless a
                // top-level item with its text is already found.
                if (item.Path.First == null)
                {
                    firstValue = item.Text;

                    if (GetMainItemByText(firstValue) == null)
                    {
                        ToolStripMenuItem newItem = item.GetToolStripMenuItem();
                        m_menuStrip.Items.Add(newItem);
                    }
                }
                else
                {
                    // Otherwise the first token names the top-level item. A missing one is
                    // created, unless the token is AssumeExist; then IndexOutOfRangeException is
                    // thrown and the rest of the contract is left unprocessed.
                    firstValue = item.Path.First.Value.Text;

                    ToolStripItem found = GetMainItemByText(firstValue);
                    if (found == null)
                    {
                        if (item.Path.First.Value.ParseStrategy == PathTokenParseStrategy.AssumeExist)
                        {
                            throw new IndexOutOfRangeException(string.Format("Could not find the specified Menu Item '{0}'", firstValue));
                        }

                        found = new ToolStripMenuItem(firstValue);
                        m_menuStrip.Items.Add(found);
                    }

                    // If the found item is not a ToolStripMenuItem the cast yields null and
                    // StartTraverseMenuItems returns without placing the item.
                    StartTraverseMenuItems(item, found as ToolStripMenuItem, visible);
                }

                // Visibility is applied even when the item was already in the menu, so every
                // Update re-applies the current strategy.
                SetVisibility(publisher, item, visible);
            }

            // Grouping runs after every item of the contract is placed and its visibility
            // recorded, because GroupifyItems reads m_actualVisibility and the positions in the
            // owning collection.
            Group(contract);
        }

        /// <summary>
        /// Depth-first over the contract tree, so children are grouped before their parent. For
        /// each item with an owner group, the group's associated items are regrouped in the
        /// collection holding the item: its parent's drop-down or, with no owner item, the strip.
        /// </summary>
        private void Group(List<MenuContractItem> menuItems)
        {
            MenuContractItem contractItem = null;
            for (int i = 0; i < menuItems.Count; i++)
            {
                contractItem = menuItems[i];

                Group(contractItem.Items);

                if (contractItem.OwnerGroup != null)
                {
                    ToolStripMenuItem item = contractItem.GetToolStripMenuItem();
                    if (item.OwnerItem != null)
                    {//O item pode ser o Root do MenuItem como seu proprietario caso ele nao pertenca a um dropdown de um item

                        ToolStripMenuItem parent = item.OwnerItem as ToolStripMenuItem;
                        if (parent != null)
                        {
                            GroupifyItems(parent.DropDownItems, contractItem.OwnerGroup.AssociatedItems);
                        }
                    }
                    else if (item.Owner != null)
                    {
                        GroupifyItems(item.Owner.Items, contractItem.OwnerGroup.AssociatedItems);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the visible group members present in the collection with their positions and
        /// sorts them. If they are not contiguous, later members are inserted slot by slot after
        /// the first. Example: members at 1 and 4 in a six-item list; i starts at 2, the member
        /// from 4 is inserted at 2 and recorded as 2, and the loop ends because every member is
        /// placed. Separators are then adjusted, and groups with no visible member here have their
        /// recorded separators hidden.
        /// </summary>
        private void GroupifyItems(ToolStripItemCollection dropDownItems, List<MenuContractItem> menuItems)
        {
            int index = 0;
            List<IndexedItem> pairs = new List<IndexedItem>();
            for (int i = 0; i < menuItems.Count; i++)
            {
                ToolStripMenuItem tool = menuItems[i].GetToolStripMenuItem();

                // The indexer throws KeyNotFoundException for a name that was never recorded.
                if (m_actualVisibility[menuItems[i].Name])
                {
                index = dropDownItems.IndexOf(tool);
                    if (index > -1 && menuItems[i].OwnerGroup != null)
                {
                        pairs.Add(new IndexedItem(menuItems[i].OwnerGroup.GroupName, index, tool));
                    }
                }
            }

            // Sorting lets the rearrangement start from the first member and lets SetSeparators
            // treat the first and last entries as the group's bounds.
            pairs.Sort((x, y) => { return x.index.CompareTo(y.index); });

            if (!IsListSequential(pairs) && pairs.Count > 0)
                {
                int nextIndex = 1;
                for (int i = pairs[0].index + 1; i < dropDownItems.Count && nextIndex < pairs.Count; i++)
                {
                    if (!dropDownItems[i].Equals(pairs[nextIndex].item))
                        {
                        dropDownItems.Insert(i, pairs[nextIndex].item);
                        // IndexedItem is a struct, so the list entry is replaced to record the new
                        // position.
                        pairs[nextIndex] = new IndexedItem(pairs[nextIndex].groupName, i, pairs[nextIndex].item);
                    }
                    nextIndex++;
                }
            }
            
            // With one item or none in the collection, no separator is placed and separators of
            // absent groups are not hidden either.
            if (dropDownItems.Count <= 1)
            {
                return;
            }

            SetSeparators(dropDownItems, pairs);

            // For each associated item whose group name matches no collected entry, every
            // separator recorded for that group is hidden.
            for (int i = 0; i < menuItems.Count; i++)
            {
                if (!pairs.Exists(search => menuItems[i].OwnerGroup != null && search.groupName.Equals(menuItems[i].OwnerGroup.GroupName, StringComparison.Ordinal)))
                {
                    if (menuItems[i].OwnerGroup != null && m_groupSeparators.ContainsKey(menuItems[i].OwnerGroup.GroupName))
                    {
                        foreach (ToolStripSeparator separator in m_groupSeparators[menuItems[i].OwnerGroup.GroupName])
                        {
                            separator.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the group's list on first use and ignores a separator already recorded for that
        /// group.
        /// </summary>
        private void AssociateSeparatorToGroup(string groupName, ToolStripSeparator separator)
        {
            if (!m_groupSeparators.ContainsKey(groupName))
            {
                m_groupSeparators.Add(groupName, new List<ToolStripSeparator>());
                m_groupSeparators[groupName].Add(separator);
            }
            else
            {
                if (!m_groupSeparators[groupName].Contains(separator))
                {
                    m_groupSeparators[groupName].Add(separator);
                }
            }
        }

        /// <summary>
        /// Picks separators by where the group lies among the collection's non-separator items. At
        /// the start it needs one after, at the end one before, in the middle one on each side, and
        /// filling everything none. A missing separator is inserted and recorded for the group, a
        /// hidden one is shown, and one on a side that needs none is removed.
        /// </summary>
        private void SetSeparators(ToolStripItemCollection dropDownItems, List<IndexedItem> indexedItems)
        {
            if (indexedItems.Count == 0)
            {
                return;
            }

            GroupItemsPosition pos = GetGroupItemsPosition(dropDownItems, indexedItems);
            switch (pos)
            {
                case GroupItemsPosition.First:
                    {
                        // The slot right after the group's last member.
                        int next = indexedItems[indexedItems.Count - 1].index + 1;
                        ToolStripSeparator separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, next);
                        if (separator == null)
                        {
                            ToolStripSeparator separatorInserted = new ToolStripSeparator();
                            dropDownItems.Insert(next, separatorInserted);

                            AssociateSeparatorToGroup(indexedItems[0].groupName, separatorInserted);

                        }
                        else if (!separator.Visible)
                        {
                            separator.Visible = true;
                        }

                        // A separator just before the first member would lead the list, so it is
                        // removed; for index -1 the helper returns null.
                        separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, indexedItems[0].index - 1);
                        if (separator != null)
                        {
                            dropDownItems.Remove(separator);
                        }
                    }

                    break;
                case GroupItemsPosition.Fill:
                    {
                        // A group that fills the collection needs no separators, so any on either
                        // side are removed.
                        ToolStripSeparator separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, indexedItems[0].index - 1);
                        if (separator != null)
                        {
                            dropDownItems.Remove(separator);
                        }

                        separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, indexedItems[indexedItems.Count - 1].index + 1);
                        if (separator != null)
                        {
                            dropDownItems.Remove(separator);
                        }
                    }

                    break;
                case GroupItemsPosition.Middle:
                    {
                        ToolStripSeparator separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, indexedItems[0].index - 1);
                        if (separator == null)
                        {
                            ToolStripSeparator separatorInserted = new ToolStripSeparator();
                            // Inserting at the first member's index puts the separator in front of
                            // it and moves every later item one place down.
                            dropDownItems.Insert(indexedItems[0].index, separatorInserted);
                            AssociateSeparatorToGroup(indexedItems[0].groupName, separatorInserted);
                        } 
                        else if(!separator.Visible)
                        {
                            separator.Visible = true;
                        }

                        // Computed from the positions collected before any insertion made above.
                        int lastItem = indexedItems[indexedItems.Count - 1].index + 1;
                        separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, lastItem);
                        if (separator == null)
                        {
                            ToolStripSeparator separatorInserted = new ToolStripSeparator();
                            dropDownItems.Insert(lastItem + 1, separatorInserted);
                            AssociateSeparatorToGroup(indexedItems[0].groupName, separatorInserted);
                        }
                        else if (!separator.Visible)
                        {
                            separator.Visible = true;
                        }
                    }
                    break;

                case GroupItemsPosition.Last:
                    {
                        ToolStripSeparator separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, indexedItems[0].index - 1);
                        if (separator == null)
                        {
                            ToolStripSeparator separatorInserted = new ToolStripSeparator();
                            dropDownItems.Insert(indexedItems[0].index, separatorInserted);
                            AssociateSeparatorToGroup(indexedItems[0].groupName, separatorInserted);
                        }
                        else if (!separator.Visible)
                        {
                            separator.Visible = true;
                        }

                        separator = SeparatorHelper.GetSeparatorAtIndex(dropDownItems, indexedItems[indexedItems.Count - 1].index + 1);
                        if (separator != null)
                        {
                            dropDownItems.Remove(separator);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Compares the group's first and last positions with those of the first and last
        /// non-separator items. A group with as many entries as there are non-separators, or one
        /// that spans both ends, is Fill. Example: non-separators at 0, 1, 3 and 4 with a group at
        /// 3 and 4: start 3 &gt; 0 and end 4 == 4, so Last. A group touching neither end is Middle.
        /// </summary>
        private GroupItemsPosition GetGroupItemsPosition(ToolStripItemCollection dropDownItems, List<IndexedItem> items)
        {
            List<IndexedToolStripItem> indexed = new List<IndexedToolStripItem>();
            for( int i = 0; i < dropDownItems.Count; i++)
            {
                if(!(dropDownItems[i] is ToolStripSeparator))
                {
                    indexed.Add(new IndexedToolStripItem(i, dropDownItems[i]));
                }
            }

            if (items.Count == indexed.Count)
            {
                return GroupItemsPosition.Fill;
            }

            int start = items[0].index;
            int end = items[items.Count - 1].index;

            int indexStart = indexed[0].index;
            int indexEnd = indexed[indexed.Count - 1].index;

            if(start == indexStart && end == indexEnd)
            {
                return GroupItemsPosition.Fill;
            }
            else if(start > indexStart && end == indexEnd)
            {
                return GroupItemsPosition.Last;
            }
            else if(start == indexStart && end < indexEnd)
            {
                return GroupItemsPosition.First;
            }
           
            return GroupItemsPosition.Middle;
        }

        private void SwapItemsAtIndexes(ToolStripItemCollection dropDownItems, int index1, int index2)
        {
            ToolStripItem item1 = dropDownItems[index1];
            ToolStripItem item2 = dropDownItems[index2];

            dropDownItems.RemoveAt(index2);
            dropDownItems.RemoveAt(index1);

            dropDownItems.Insert(index1, item2);
            dropDownItems.Insert(index2, item1);
        }

        /// <summary>
        /// Places the item under parent by following the path tokens after the first; with no token
        /// left, it goes straight into parent's drop-down unless an entry with the item's text
        /// exists.
        /// </summary>
        private void StartTraverseMenuItems(MenuContractItem item, ToolStripMenuItem parent, bool publisherVisible )
        {
            if (parent == null)
            {
                return;
            }

            LinkedListNode<PathToken> curr = item.Path.First.Next;
            ToolStripMenuItem newMenuItem = item.GetToolStripMenuItem();

            if (curr == null)
            {
                if (GetItemByText(parent.DropDownItems, item.Text) == null)
                {
                    parent.DropDownItems.Add(newMenuItem);
                }
            }
            else
            {
                ToolStripMenuItem lastParent = TraverseBuildPath(curr, parent);

                if (GetItemByText(lastParent.DropDownItems, curr.Value.Text) == null)
                {
                    lastParent.DropDownItems.Add(newMenuItem);
                }
            }
            
        }

        /// <summary>
        /// Recursively descends one drop-down per token, creating a missing entry for
        /// CreateOnNotFound and throwing IndexOutOfRangeException for AssumeExist. Example: path
        /// File, Export, Image with File as parent; Export is looked up or created under File, then
        /// Image under Export, and Image is returned.
        /// </summary>
        private ToolStripMenuItem TraverseBuildPath(LinkedListNode<PathToken> currentPos, ToolStripMenuItem parent)
        {
            if (currentPos == null)
            {
                return parent;
            }

            ToolStripItem itemFound = GetItemByText(parent.DropDownItems, currentPos.Value.Text);
            if (itemFound == null)
            {
                if (currentPos.Value.ParseStrategy == PathTokenParseStrategy.AssumeExist)
                {
                    throw new IndexOutOfRangeException(string.Format("Could not find the specified ToolStripMenuItem {0}", currentPos.Value.Text));
                }
                else
                {
                    itemFound = new ToolStripMenuItem(currentPos.Value.Text);
                    parent.DropDownItems.Add(itemFound);
                }
            }

            return TraverseBuildPath(currentPos.Next, itemFound as ToolStripMenuItem);
        }

        /// <summary>
        /// An override applies unless the item is in the publisher's exception list. With an
        /// override, a hidden publisher shows items only for ShowAlways and a visible one shows
        /// them unless Hide. Without one, a visible publisher shows everything and a hidden one
        /// shows only items whose ShowStrategy is ShowAlways.
        /// </summary>
        private void SetVisibility(IMenuContractPublisher publisher, MenuContractItem item, bool visible)
        {
            bool valueToBeSet = true;
            bool useStrategyOverride = false;
            MenuContractStrategy strategy = MenuContractStrategy.ShowAlways;
            if (m_showStrategyOverrides.ContainsKey(publisher) && !IsOverrideShowStrategyException(publisher, item))
            {
                strategy = m_showStrategyOverrides[publisher];
                useStrategyOverride = true;
            }

            if (useStrategyOverride)
            {
                if (!visible)
                {
                    valueToBeSet = strategy == MenuContractStrategy.ShowAlways;
                    item.GetToolStripMenuItem().Visible = valueToBeSet;
                    SetActualVisibility(item.Name, valueToBeSet);
                }
                else
                {
                    valueToBeSet = !(strategy == MenuContractStrategy.Hide);
                    item.GetToolStripMenuItem().Visible = valueToBeSet;
                    SetActualVisibility(item.Name, valueToBeSet);
                }
            }
            else
            {
                 if(!visible)
                {
                    valueToBeSet = item.ShowStrategy == MenuContractStrategy.ShowAlways;
                    item.GetToolStripMenuItem().Visible = valueToBeSet;
                    SetActualVisibility(item.Name, valueToBeSet);
                }
                else
                {
                    valueToBeSet = true;
                    item.GetToolStripMenuItem().Visible = valueToBeSet;
                    SetActualVisibility(item.Name, valueToBeSet);
                }
            }

            // Only direct children are set here, and they follow the override decision made for
            // the parent item rather than being checked against the exception list themselves.
            for (int j = 0; j < item.Items.Count; j++)
            {
                if (useStrategyOverride)
                {
                    if (!visible)
                    {
                        valueToBeSet = strategy == MenuContractStrategy.ShowAlways;
                        item.Items[j].GetToolStripMenuItem().Visible = valueToBeSet;
                        SetActualVisibility(item.Items[j].Name, valueToBeSet);
                    }
                    else
                    {
                        valueToBeSet = !(strategy == MenuContractStrategy.Hide);
                        item.Items[j].GetToolStripMenuItem().Visible = valueToBeSet;
                        SetActualVisibility(item.Items[j].Name, valueToBeSet);
                    }
                }
                else
                {
                    if(!visible)
                    {
                        valueToBeSet = item.Items[j].ShowStrategy == MenuContractStrategy.ShowAlways;
                        item.Items[j].GetToolStripMenuItem().Visible = valueToBeSet;
                        SetActualVisibility(item.Items[j].Name, valueToBeSet);
                    }
                    else
                    {
                        valueToBeSet = true;
                        item.Items[j].GetToolStripMenuItem().Visible = valueToBeSet;
                        SetActualVisibility(item.Items[j].Name, valueToBeSet);
                    }
                }
            }
        }

        /// <summary>
        /// With no entry for the publisher, or a null list, no item counts as an exception.
        /// </summary>
        private bool IsOverrideShowStrategyException(IMenuContractPublisher publisher, MenuContractItem item)
        {
            if (m_showStrategyOverridesExceptions.ContainsKey(publisher))
            {
                bool isException = false;
                IEnumerable<MenuContractItem> excepts = m_showStrategyOverridesExceptions[publisher];

                if (excepts == null)
                {
                    return false;
                }

                foreach (MenuContractItem itm in excepts)
                {
                    if(item == itm)
                    {
                        isException = true;
                        break;
                    }
                }

                return isException;
            }
            
            return false;
        }

        /// <summary>
        /// Adds or overwrites, so names first seen here, such as those of child items, get recorded
        /// too.
        /// </summary>
        private void SetActualVisibility(string name, bool visible)
        {
            if (!m_actualVisibility.ContainsKey(name))
            {
                m_actualVisibility.Add(name, visible);
            }
            else
            {
                m_actualVisibility[name] = visible;
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive match that skips items with null or empty text; the first match
        /// wins.
        /// </summary>
        private ToolStripItem GetItemByText(ToolStripItemCollection items, string text)
        {
            for(int i = 0; i < items.Count; i++)
            {
                string itemText = items[i].Text;
                if(!string.IsNullOrEmpty(itemText) && itemText.Equals(text, StringComparison.Ordinal))
                {
                    return items[i];
                }
            }

            return null;
        }
        
        /// <summary>
        /// Falls back to the first strip item with the same text, matched ordinally and
        /// case-sensitively.
        /// </summary>
        private ToolStripItem GetMainItemByText(string text)
        {
            // the item registered for a site comes first
            ToolStripMenuItem registered;
            if (m_menuMainItems.TryGetValue(text, out registered))
            {
                return registered;
            }

            for(int i = 0; i < m_menuStrip.Items.Count; i++)
            {
                string itemText = m_menuStrip.Items[i].Text;
                if(!string.IsNullOrEmpty(itemText) && text.Equals(itemText, StringComparison.Ordinal))
                {
                    return m_menuStrip.Items[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Empty and single-entry lists count as sequential. Example: positions 2, 3, 4 give true;
        /// 2, 4 give false.
        /// </summary>
        private bool IsListSequential(List<IndexedItem> list)
        {
            if (list.Count <= 1)
            {
                return true;
            }

            for (int i = 1; i < list.Count; i++)
            {
                if (list[i].index != list[i - 1].index + 1)
                {
                    return false;
                }
            }

            return true;
        }

        private enum GroupItemsPosition
        {
            First,
            Fill,
            Middle,
            Last
        }

        private static class SeparatorHelper
        {
            /// <summary>
            /// Returns null for -1, for an index past the end, and when the item at the index is
            /// not a separator.
            /// </summary>
            internal static ToolStripSeparator GetSeparatorAtIndex(ToolStripItemCollection dropDownItems, int index)
            {
                if(index == -1)
                {
                    return null;
                }
                if(index >= dropDownItems.Count)
                {
                    return null;
                }

                return dropDownItems[index] as ToolStripSeparator;
            }
        }

        private struct IndexedToolStripItem
        {
            internal int index;
            internal ToolStripItem item;

            internal IndexedToolStripItem(int index, ToolStripItem item)
            {
                this.index = index;
                this.item = item;
            }
        }

        /// <summary>
        /// A group member's position in the collection being grouped, with its group name, as
        /// collected by GroupifyItems.
        /// </summary>
        private struct IndexedItem
        {
            internal string groupName;
            internal int index;
            internal ToolStripMenuItem item;

            internal IndexedItem(string groupName, int index, ToolStripMenuItem item)
            {
                this.groupName = groupName;
                this.index = index;
                this.item = item;
            }
        }
    }
}
