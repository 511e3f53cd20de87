// Replacement for Qios.DevSuite.Components, written from this project's calls: a composite menu item over a ToolStripMenuItem.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace Qios.DevSuite.Components
{
    /// <summary>
    /// A menu item with a title, a free reference and child items, shown by a ToolStripMenuItem that can be put on any
    /// menu or tool strip. Clicking it raises ItemActivated.
    /// </summary>
    public class QCompositeMenuItem : Component
    {
        private readonly ToolStripMenuItem menuItem = new ToolStripMenuItem();
        private readonly QCompositeItemCollection childItems;

        public QCompositeMenuItem()
        {
            childItems = new QCompositeItemCollection(this);
            menuItem.Click += MenuItem_Click;
        }

        /// <summary>
        /// Raised when the item is clicked.
        /// </summary>
        public event QCompositeEventHandler ItemActivated;

        /// <summary>
        /// The text shown on the item.
        /// </summary>
        public string Title
        {
            get { return menuItem.Text; }
            set { menuItem.Text = value; }
        }

        /// <summary>
        /// Any object the program links to the item.
        /// </summary>
        public object SystemReference { get; set; }

        /// <summary>
        /// The items of this item's submenu, kept in step with the menu item's DropDownItems.
        /// </summary>
        public QCompositeItemCollection ChildItems
        {
            get { return childItems; }
        }

        /// <summary>
        /// The Windows Forms item that shows this item.
        /// </summary>
        public ToolStripMenuItem ToolStripItem
        {
            get { return menuItem; }
        }

        protected virtual void OnItemActivated(QCompositeEventArgs e)
        {
            QCompositeEventHandler handler = ItemActivated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            OnItemActivated(new QCompositeEventArgs());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                menuItem.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The child items of a composite menu item; every change is made to the owner's DropDownItems as well.
    /// </summary>
    public class QCompositeItemCollection : Collection<QCompositeMenuItem>
    {
        private readonly QCompositeMenuItem owner;

        internal QCompositeItemCollection(QCompositeMenuItem owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, QCompositeMenuItem item)
        {
            base.InsertItem(index, item);
            owner.ToolStripItem.DropDownItems.Insert(index, item.ToolStripItem);
        }

        protected override void SetItem(int index, QCompositeMenuItem item)
        {
            owner.ToolStripItem.DropDownItems.Remove(this[index].ToolStripItem);
            base.SetItem(index, item);
            owner.ToolStripItem.DropDownItems.Insert(index, item.ToolStripItem);
        }

        protected override void RemoveItem(int index)
        {
            owner.ToolStripItem.DropDownItems.Remove(this[index].ToolStripItem);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (QCompositeMenuItem item in this)
            {
                owner.ToolStripItem.DropDownItems.Remove(item.ToolStripItem);
            }
            base.ClearItems();
        }
    }
}
