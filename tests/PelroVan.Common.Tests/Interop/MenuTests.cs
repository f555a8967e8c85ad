/*
 * Tests MenuManager by registering add-ins that publish menu contracts and reading back the
 * MenuStrip it builds. The private AddIn class is its own only publisher. Item builds contract
 * items with a path and an optional group. Build registers every publisher with a manager and then
 * binds once. Texts flattens one top-level menu into a comma list, so each test compares a plain
 * string. Groups are named with fresh GUIDs, and the static MenuContractItemGroupManager hands
 * back a group by name, so each test gets its own group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Pelrovan.Common;
using Pelrovan.Common.Collections;
using Pelrovan.Common.Interop;
using Pelrovan.Common.Interop.MenuManagement;
using Xunit;

namespace PelroVan.Common.Tests.Interop
{
    public class MenuTests
    {
        /// <summary>
        /// An add-in that publishes a menu contract, as add-ins do.
        /// </summary>
        private sealed class AddIn : IAddIn, IMenuContractPublisher
        {
            /// <summary>
            /// GetContract returns this same list object each time, built from the items passed to
            /// the constructor.
            /// </summary>
            private readonly List<MenuContractItem> m_contract;
            /// <summary>
            /// Starts true, so the add-in counts as visible when it is bound; only SetVisible
            /// changes it.
            /// </summary>
            private bool m_visible = true;

            public AddIn(string name, params MenuContractItem[] contract)
            {
                Name = name;
                m_contract = contract.ToList();
                // The add-in lists itself as its single publisher, and Build walks this list to
                // register it with the manager.
                MenuContractPublishers = new NotifierList<IMenuContractPublisher> { this };
            }

            public string Name { get; private set; }
            public bool IsLicenseControlled { get { return false; } }
            public string LicenseControlId { get { return null; } }
            public NotifierList<IMenuContractPublisher> MenuContractPublishers { get; set; }
            public void ShowAddIn() { }

            public List<MenuContractItem> GetContract() { return m_contract; }
            public bool IsVisible() { return m_visible; }
            public IEnumerable<MenuContractItem> GetNonOverridableMenuContractItems() { return Enumerable.Empty<MenuContractItem>(); }
            public event EventHandler<GenericEventArgs<bool>> PublisherVisibleChanged;

            /// <summary>
            /// The event is raised without a null check, so SetVisible needs a subscriber; the
            /// tests call it only after Build has registered the add-in.
            /// </summary>
            public void SetVisible(bool visible)
            {
                m_visible = visible;
                PublisherVisibleChanged(this, new GenericEventArgs<bool>(visible));
            }
        }

        /// <summary>
        /// The path keeps the tokens in the order given; with no tokens the item sits on the strip
        /// itself, as "Help" does. A null group leaves the item ungrouped.
        /// </summary>
        private static MenuContractItem Item(string text, string group, params PathToken[] path)
        {
            var item = new MenuContractItem(text) { Path = new LinkedList<PathToken>(path) };
            if (group != null)
            {
                item.Group = MenuContractItemGroupManager.CreateOrGetGroup(group);
            }
            return item;
        }

        /// <summary>
        /// Single throws unless exactly one top-level item has that text. Separators become "-",
        /// giving strings such as "Open,Save,-,Exit".
        /// </summary>
        private static string Texts(MenuStrip strip, string main)
        {
            var top = strip.Items.Cast<ToolStripItem>().Single(i => i.Text == main) as ToolStripMenuItem;
            return string.Join(",", top.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text));
        }

        private static MenuStrip Build(params AddIn[] addIns)
        {
            return Build(new MenuManager(new MenuStrip()), addIns);
        }

        /// <summary>
        /// All publishers are added before the single Bind call, and the result is read from
        /// manager.MenuStrip.
        /// </summary>
        private static MenuStrip Build(MenuManager manager, params AddIn[] addIns)
        {
            foreach (AddIn addIn in addIns)
            {
                foreach (IMenuContractPublisher publisher in addIn.MenuContractPublishers)
                {
                    manager.AddPublisherSource(publisher);
                }
            }
            manager.Bind();
            return manager.MenuStrip;
        }

        // The menus of two add-ins merged into one strip: the grouped items stand together, set off by
        // a separator, a path that starts with a registered site goes under the item registered for it,
        // and a removed add-in takes its items along, those on the strip itself too.
        [Fact]
        public void AddInMenusAreMergedAndGrouped()
        {
            // Open and Save come from different add-ins but share this group, so they must end up
            // side by side under File.
            string io = Guid.NewGuid().ToString();
            var studio = new AddIn("Studio", Item("Open", io, new PathToken("File")), Item("Exit", null, new PathToken("File")),
                Item("Help", null));
            var converter = new AddIn("Converter", Item("Save", io, new PathToken("File")),
                Item("Convert", null, new PathToken("Tools"), new PathToken("Dataflow")));
            var manager = new MenuManager(new MenuStrip());
            var extras = new ToolStripMenuItem("Extras");
            manager.MenuStrip.Items.Add(extras);
            // Registers the existing "Extras" item as the site for paths starting with "Tools".
            // Convert's path Tools/Dataflow then puts Dataflow under Extras, and no Tools item
            // appears on the strip.
            manager.AddMenuMainItem("Tools", extras);

            MenuStrip strip = Build(manager, studio, converter);

            // Extras was added by hand first; File and Help come from the contracts.
            Assert.Equal(new[] { "Extras", "File", "Help" }, strip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal("Open,Save,-,Exit", Texts(strip, "File"));
            Assert.Equal("Dataflow", Texts(strip, "Extras"));

            // Removing Studio must take Help off the strip and Open out of File, while Save and
            // Converter's entries stay.
            manager.RemovePublisherSource(studio);
            Assert.Equal(new[] { "Extras", "File" }, strip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.DoesNotContain("Open", Texts(strip, "File"));
        }

        [Theory]
        [InlineData("a,x,b,c", "a,b,c,-,x")]
        [InlineData("a,b,x,c", "a,b,c,-,x")]
        [InlineData("x,a,y,b,c", "x,-,a,b,c,-,y")]
        [InlineData("x,a,b", "x,-,a,b")]
        public void GroupedItemsAreMovedTogether(string order, string expected)
        {
            string group = Guid.NewGuid().ToString();
            // Only a, b and c join the group; x and y stay ungrouped. Trace for "x,a,y,b,c": x
            // stays first, the grouped a, b, c follow behind a separator, and y comes after
            // another separator. The expected strings hold the grouped run together wherever its
            // first member stood.
            var items = order.Split(',').Select(t => Item(t, t.Length == 1 && t[0] < 'x' ? group : null, new PathToken("Edit"))).ToArray();

            Assert.Equal(expected, Texts(Build(new AddIn("Editor", items)), "Edit"));
        }

        [Fact]
        public void MissingPathThrowsWhenAssumedToExist()
        {
            // AssumeExist on a token with no matching menu item must throw
            // IndexOutOfRangeException, whether the token is the first in the path or one below
            // it.
            var atTop = new AddIn("A", Item("Run", null, new PathToken("Tools", PathTokenParseStrategy.AssumeExist)));
            Assert.Throws<IndexOutOfRangeException>(() => Build(atTop));

            var below = new AddIn("B", Item("Run", null, new PathToken("Tools"), new PathToken("Jobs", PathTokenParseStrategy.AssumeExist)));
            Assert.Throws<IndexOutOfRangeException>(() => Build(below));
        }

        [Theory]
        [InlineData(MenuContractStrategy.ShowAlways, true)]
        [InlineData(MenuContractStrategy.ShowOnActiveOnly, false)]
        public void HiddenAddInKeepsOnlyShowAlwaysItems(MenuContractStrategy strategy, bool shown)
        {
            MenuContractItem item = Item("Open", null, new PathToken("File"));
            item.ShowStrategy = strategy;
            // The item keeps its chosen strategy; Build binds it before the add-in is hidden.
            var addIn = new AddIn("A", item);
            Build(addIn);

            // Hiding the publisher leaves a ShowAlways item available and makes a ShowOnActiveOnly
            // item unavailable. Showing it again brings every item back.
            addIn.SetVisible(false);
            Assert.Equal(shown, item.GetToolStripMenuItem().Available);
            addIn.SetVisible(true);
            Assert.True(item.GetToolStripMenuItem().Available);
        }

        // An override with exceptions hides all the publisher's items but the excepted ones, and can be
        // given again with other exceptions.
        [Fact]
        public void OverrideExceptionsCanBeReplaced()
        {
            MenuContractItem open = Item("Open", null, new PathToken("File"));
            MenuContractItem save = Item("Save", null, new PathToken("File"));
            var addIn = new AddIn("A", open, save);
            var manager = new MenuManager(new MenuStrip());
            Build(manager, addIn);

            // Hide with an exception list hides all of the publisher's items except those listed.
            // The second call's list replaces the first rather than adding to it, so Open is
            // hidden again.
            manager.InvokePublisherSourceShowStrategyOverride(addIn, MenuContractStrategy.Hide, new[] { open });
            Assert.True(open.GetToolStripMenuItem().Available);
            Assert.False(save.GetToolStripMenuItem().Available);

            manager.InvokePublisherSourceShowStrategyOverride(addIn, MenuContractStrategy.Hide, new[] { save });
            Assert.False(open.GetToolStripMenuItem().Available);
            Assert.True(save.GetToolStripMenuItem().Available);
        }

        // An item moved to another group leaves the group it was in.
        [Fact]
        public void ItemMovedToAnotherGroupLeavesTheFormerGroup()
        {
            MenuContractItemGroup first = MenuContractItemGroupManager.CreateOrGetGroup(Guid.NewGuid().ToString());
            MenuContractItemGroup second = MenuContractItemGroupManager.CreateOrGetGroup(Guid.NewGuid().ToString());
            MenuContractItem item = Item("Open", null, new PathToken("File"));

            // Setting Group a second time must take the item out of the first group's
            // AssociatedItems.
            item.Group = first;
            item.Group = second;

            Assert.DoesNotContain(item, first.AssociatedItems);
            Assert.Same(item, second.AssociatedItems.Single());
            Assert.Same(second, item.Group);
        }

        // An add-in registered with the add-in manager is announced and found there.
        [Fact]
        public void RegisteredAddInIsAnnounced()
        {
            // Called before the test reads AddInManager.Instance.
            AddInManager.InitializeForAppDomain();
            var added = new List<IAddIn>();
            NotifierList<IAddIn> addIns = AddInManager.Instance.AddIns;
            // On ItemAdded the handler reads the new add-in at NewIndex, so it records exactly
            // what the list announced.
            ListChangedEventHandler handler = (s, e) => { if (e.ListChangedType == ListChangedType.ItemAdded) added.Add(addIns[e.NewIndex]); };
            addIns.ListChanged += handler;
            try
            {
                var addIn = new AddIn("Converter");
                addIns.Add(addIn);
                Assert.Same(addIn, added.Single());
                Assert.Same(addIn, AddInManager.Instance.AddIns.Single(a => a.Name == "Converter"));
                // AddInManager.Instance is shared by every test in the domain, so the add-in is
                // removed and, in finally, the handler is detached.
                addIns.Remove(addIn);
            }
            finally
            {
                addIns.ListChanged -= handler;
            }
        }
    }
}
