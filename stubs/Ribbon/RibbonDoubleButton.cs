// Replacement for the Ribbon control library, written from this project's calls: a button with a split menu.
using Qios.DevSuite.Components;

namespace System.Windows.Forms
{
    /// <summary>
    /// A ribbon button in two parts: on a tool strip a ToolStripSplitButton (the button raises Click, the arrow opens
    /// DropDownItems), plus a menu (bt2) with the same title whose ChildItems the program fills, for a menu elsewhere.
    /// </summary>
    public class RibbonDoubleButton : RibbonButton
    {
        /// <summary>
        /// The split menu; its Title follows Text and its SystemReference is this button.
        /// </summary>
        public readonly QCompositeMenuItem bt2 = new QCompositeMenuItem();

        public RibbonDoubleButton()
        {
            bt2.SystemReference = this;
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                bt2.Title = value;
            }
        }

        protected override ToolStripItem NewToolStripItem()
        {
            return OwnerItem == null ? new ToolStripSplitButton() : base.NewToolStripItem();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                bt2.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
