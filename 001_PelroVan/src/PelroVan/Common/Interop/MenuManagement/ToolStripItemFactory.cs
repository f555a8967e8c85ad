/*
 * Builds a ToolStripMenuItem from a MenuContractItem with its text, click handler and name, and
 * adds each child's menu item to the drop-down. For any other requested type it returns null.
 */
using System;
using System.Windows.Forms;

namespace Pelrovan.Common.Interop.MenuManagement
{
    internal static class ToolStripItemFactory
    {
        internal static T CreateToolStripItem<T>(MenuContractItem source) where T : ToolStripItem
        {
            if (typeof(ToolStripMenuItem).Equals(typeof(T)))
            {
                ToolStripMenuItem menu = new ToolStripMenuItem(source.Text, null, source.ClickEventHandler);
                menu.Name = source.Name;
                for (int i = 0; i < source.Items.Count; i++)
                {
                    menu.DropDownItems.Add(source.Items[i].GetToolStripMenuItem());
                }

                return menu as T;
            }

            return null;
        }
    }
}
