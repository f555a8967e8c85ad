/*
 * Produces names made of an object's type name plus a counter. The counter lives in a single
 * instance that the Instance getter creates on first access and then reuses.
 */
using System;
using System.Windows.Forms;

namespace Pelrovan.Common.Interop.MenuManagement
{
    class ToolStripItemNamingService
{
        private int m_instances;

        private static ToolStripItemNamingService m_instance;

        internal static ToolStripItemNamingService Instance
        {
            get
            {
                ToolStripItemNamingService instance = m_instance ?? new ToolStripItemNamingService();
                m_instance = instance;

                return instance;
            }
        }

        private ToolStripItemNamingService()
        {

        }
        
        internal string GetName(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("The item can not be null");
            }

            // The counter is shared across types. Example: a ToolStripMenuItem and then a
            // ToolStripSeparator give ToolStripMenuItem0 and ToolStripSeparator1.
            return item.GetType().Name + m_instances++;
        }
    }
}
