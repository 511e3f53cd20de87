// Replacement for the Ribbon control library, written from this project's calls: the base ribbon item over a ToolStripItem.
using System.ComponentModel;
using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// An item of the ribbon, shown by a Windows Forms ToolStripItem (see ToolStripItem) that the program puts on a
    /// ToolStrip or in a menu. The item's state is kept in step with the ToolStripItem.
    /// </summary>
    public abstract class RibbonItem : Component
    {
        private ToolStripItem item;
        private string text;
        private bool enabled = true;
        private bool isChecked;
        private object tag;
        private string toolTip;
        private string toolTipTitle;
        private RibbonElementSizeMode maxSizeMode = RibbonElementSizeMode.Large;
        private RibbonElementSizeMode minSizeMode = RibbonElementSizeMode.Large;

        /// <summary>
        /// Raised when the item is clicked, or when OnClick is called; sender is this item.
        /// </summary>
        public event EventHandler Click;

        public virtual string Text
        {
            get { return text; }
            set
            {
                text = value;
                UpdateToolStripItem();
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// Shown as the pressed state on a tool strip button and as a check mark on a menu item.
        /// </summary>
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                UpdateToolStripItem();
            }
        }

        public object Tag
        {
            get { return tag; }
            set
            {
                tag = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// The tool tip text; shown below ToolTipTitle when both are set.
        /// </summary>
        public string ToolTip
        {
            get { return toolTip; }
            set
            {
                toolTip = value;
                UpdateToolStripItem();
            }
        }

        public string ToolTipTitle
        {
            get { return toolTipTitle; }
            set
            {
                toolTipTitle = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// Kept with the item; a tool strip tool tip has no room for an image.
        /// </summary>
        public Image ToolTipImage { get; set; }

        /// <summary>
        /// A value the program keeps with the item.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The size the item is shown in on a tool strip.
        /// </summary>
        public RibbonElementSizeMode MaxSizeMode
        {
            get { return maxSizeMode; }
            set
            {
                maxSizeMode = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// The smallest size the item may shrink to; a tool strip does not shrink items, so it is only kept.
        /// </summary>
        public RibbonElementSizeMode MinSizeMode
        {
            get { return minSizeMode; }
            set { minSizeMode = value; }
        }

        /// <summary>
        /// The Windows Forms item that shows this item, made on first use.
        /// </summary>
        public ToolStripItem ToolStripItem
        {
            get
            {
                if (item == null)
                {
                    item = CreateToolStripItem();
                    UpdateToolStripItem();
                }
                return item;
            }
        }

        /// <summary>
        /// The button whose DropDownItems hold this item, or null.
        /// </summary>
        internal RibbonButton OwnerItem { get; set; }

        internal bool HasToolStripItem
        {
            get { return item != null; }
        }

        /// <summary>
        /// Raises Click as if the item had been clicked.
        /// </summary>
        public virtual void OnClick(EventArgs e)
        {
            EventHandler handler = Click;
            if (handler != null)
            {
                handler(this, e ?? EventArgs.Empty);
            }
        }

        protected abstract ToolStripItem CreateToolStripItem();

        /// <summary>
        /// Copies the item's state to its ToolStripItem, when it has one.
        /// </summary>
        protected virtual void UpdateToolStripItem(ToolStripItem target)
        {
            target.Text = text;
            target.Enabled = enabled;
            target.Tag = tag;
            if (string.IsNullOrEmpty(toolTipTitle))
            {
                target.ToolTipText = toolTip;
            }
            else
            {
                target.ToolTipText = string.IsNullOrEmpty(toolTip) ? toolTipTitle : toolTipTitle + Environment.NewLine + toolTip;
            }
            if (target is ToolStripButton)
            {
                ((ToolStripButton)target).Checked = isChecked;
            }
            else if (target is ToolStripMenuItem)
            {
                ((ToolStripMenuItem)target).Checked = isChecked;
            }
        }

        protected void UpdateToolStripItem()
        {
            if (item != null)
            {
                UpdateToolStripItem(item);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && item != null)
            {
                item.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
