// Replacement for the Ribbon control library, written from this project's calls: the ribbon button and its drop-down items.
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// A ribbon button. On a tool strip it is a ToolStripButton, or a ToolStripDropDownButton when Style is DropDown;
    /// inside another button's DropDownItems it is a ToolStripMenuItem.
    /// </summary>
    public class RibbonButton : RibbonItem
    {
        private readonly RibbonItemCollection dropDownItems;
        private RibbonButtonStyle style;
        private RibbonArrowDirection dropDownArrowDirection = RibbonArrowDirection.Down;
        private Size dropDownArrowSize;
        private Image image;
        private Image smallImage;

        public RibbonButton()
        {
            dropDownItems = new RibbonItemCollection(this);
        }

        public RibbonButton(string text)
            : this()
        {
            Text = text;
        }

        /// <summary>
        /// Raised when the mouse enters the button; sender is this button.
        /// </summary>
        public event MouseEventHandler MouseEnter;

        /// <summary>
        /// Decides the kind of tool strip item, so it is set before the item is first shown.
        /// </summary>
        public RibbonButtonStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        public RibbonArrowDirection DropDownArrowDirection
        {
            get { return dropDownArrowDirection; }
            set
            {
                dropDownArrowDirection = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// Size of the drop-down arrow; sets the width of a split button's arrow part.
        /// </summary>
        public Size DropDownArrowSize
        {
            get { return dropDownArrowSize; }
            set
            {
                dropDownArrowSize = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// The image shown in Large size mode (and in the others when there is no SmallImage).
        /// </summary>
        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// The image shown in Medium size mode and in menus.
        /// </summary>
        public Image SmallImage
        {
            get { return smallImage; }
            set
            {
                smallImage = value;
                UpdateToolStripItem();
            }
        }

        /// <summary>
        /// The items of the button's drop-down, kept in step with the tool strip item's DropDownItems.
        /// </summary>
        public RibbonItemCollection DropDownItems
        {
            get { return dropDownItems; }
        }

        protected virtual void OnMouseEnter(MouseEventArgs e)
        {
            MouseEventHandler handler = MouseEnter;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// A new, empty tool strip item of the kind this button is shown as.
        /// </summary>
        protected virtual ToolStripItem NewToolStripItem()
        {
            if (OwnerItem != null)
            {
                return new ToolStripMenuItem();
            }
            if (style == RibbonButtonStyle.DropDown)
            {
                return new ToolStripDropDownButton();
            }
            return new ToolStripButton();
        }

        protected override ToolStripItem CreateToolStripItem()
        {
            ToolStripItem created = NewToolStripItem();
            ToolStripSplitButton split = created as ToolStripSplitButton;
            if (split != null)
            {
                split.ButtonClick += Item_Click;
            }
            else
            {
                created.Click += Item_Click;
            }
            created.MouseEnter += Item_MouseEnter;
            ToolStripDropDownItem dropDown = created as ToolStripDropDownItem;
            if (dropDown != null)
            {
                foreach (RibbonItem child in dropDownItems)
                {
                    dropDown.DropDownItems.Add(child.ToolStripItem);
                }
            }
            return created;
        }

        protected override void UpdateToolStripItem(ToolStripItem target)
        {
            base.UpdateToolStripItem(target);
            bool small = OwnerItem != null || MaxSizeMode == RibbonElementSizeMode.Medium;
            target.Image = small ? (smallImage ?? image) : (image ?? smallImage);
            if (OwnerItem == null)
            {
                target.TextImageRelation = small ? TextImageRelation.ImageBeforeText : TextImageRelation.ImageAboveText;
                target.ImageScaling = small ? ToolStripItemImageScaling.SizeToFit : ToolStripItemImageScaling.None;
            }
            ToolStripDropDownItem dropDown = target as ToolStripDropDownItem;
            if (dropDown != null)
            {
                if (dropDownArrowDirection == RibbonArrowDirection.Right)
                {
                    dropDown.DropDownDirection = ToolStripDropDownDirection.Right;
                }
                else if (dropDownArrowDirection == RibbonArrowDirection.Left)
                {
                    dropDown.DropDownDirection = ToolStripDropDownDirection.Left;
                }
                else
                {
                    dropDown.DropDownDirection = ToolStripDropDownDirection.Default;
                }
            }
            ToolStripSplitButton split = target as ToolStripSplitButton;
            if (split != null && dropDownArrowSize.Width > 0)
            {
                // the arrow with three pixels on each side
                split.DropDownButtonWidth = dropDownArrowSize.Width + 6;
            }
        }

        private void Item_Click(object sender, EventArgs e)
        {
            if (Enabled)
            {
                OnClick(e);
            }
        }

        private void Item_MouseEnter(object sender, EventArgs e)
        {
            Point p = Control.MousePosition;
            ToolStripItem item = (ToolStripItem)sender;
            if (item.Owner != null)
            {
                p = item.Owner.PointToClient(p);
                p.Offset(-item.Bounds.X, -item.Bounds.Y);
            }
            OnMouseEnter(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
        }
    }

    /// <summary>
    /// The drop-down items of a ribbon button; every change is made to the button's tool strip item as well.
    /// </summary>
    public class RibbonItemCollection : Collection<RibbonItem>
    {
        private readonly RibbonButton owner;

        internal RibbonItemCollection(RibbonButton owner)
        {
            this.owner = owner;
        }

        private ToolStripItemCollection ShownItems
        {
            get
            {
                ToolStripDropDownItem dropDown = owner.HasToolStripItem ? owner.ToolStripItem as ToolStripDropDownItem : null;
                return dropDown == null ? null : dropDown.DropDownItems;
            }
        }

        protected override void InsertItem(int index, RibbonItem item)
        {
            base.InsertItem(index, item);
            item.OwnerItem = owner;
            if (ShownItems != null)
            {
                ShownItems.Insert(index, item.ToolStripItem);
            }
        }

        protected override void SetItem(int index, RibbonItem item)
        {
            Hide(this[index]);
            base.SetItem(index, item);
            item.OwnerItem = owner;
            if (ShownItems != null)
            {
                ShownItems.Insert(index, item.ToolStripItem);
            }
        }

        protected override void RemoveItem(int index)
        {
            Hide(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (RibbonItem item in this)
            {
                Hide(item);
            }
            base.ClearItems();
        }

        private void Hide(RibbonItem item)
        {
            item.OwnerItem = null;
            if (ShownItems != null && item.HasToolStripItem)
            {
                ShownItems.Remove(item.ToolStripItem);
            }
        }
    }
}
