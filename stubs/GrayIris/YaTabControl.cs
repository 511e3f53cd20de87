// Replacement for GrayIris.Utilities.UI.Controls, written from this project's calls: the tab control and its page.
using System.Drawing;
using System.Windows.Forms;

namespace GrayIris.Utilities.UI.Controls
{
    /// <summary>
    /// When the tab strip shows scroll buttons: Auto when the tabs do not fit, Never (the tabs wrap to more rows).
    /// </summary>
    public enum YaScrollButtonStyle
    {
        Auto,
        Never
    }

    /// <summary>
    /// A tab page; its ImageIndex picks the tab's image from the tab control's ImageList.
    /// </summary>
    public class YaTabPage : TabPage
    {
    }

    /// <summary>
    /// A tab control with its own tab colours, drawn by TabDrawer when one is set (by the system otherwise).
    /// </summary>
    public class YaTabControl : TabControl
    {
        private Color activeColor = SystemColors.Window;
        private Color inactiveColor = SystemColors.Control;
        private Color borderColor = SystemColors.ControlDark;
        private int imageIndex = -1;
        private YaScrollButtonStyle scrollButtonStyle = YaScrollButtonStyle.Auto;
        private DockStyle tabDock = DockStyle.Top;
        private dpTabDrawer tabDrawer;
        private Font tabFont;

        /// <summary>
        /// Background of the selected tab.
        /// </summary>
        public Color ActiveColor
        {
            get { return activeColor; }
            set
            {
                activeColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Background of the other tabs.
        /// </summary>
        public Color InactiveColor
        {
            get { return inactiveColor; }
            set
            {
                inactiveColor = value;
                Invalidate();
            }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The image of tabs whose page has no ImageIndex of its own; -1 for none.
        /// </summary>
        public int ImageIndex
        {
            get { return imageIndex; }
            set
            {
                imageIndex = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Never makes the tabs wrap to more rows instead of scrolling.
        /// </summary>
        public YaScrollButtonStyle ScrollButtonStyle
        {
            get { return scrollButtonStyle; }
            set
            {
                scrollButtonStyle = value;
                Multiline = value == YaScrollButtonStyle.Never;
            }
        }

        /// <summary>
        /// The side the tabs are on.
        /// </summary>
        public DockStyle TabDock
        {
            get { return tabDock; }
            set
            {
                tabDock = value;
                switch (value)
                {
                    case DockStyle.Bottom:
                        Alignment = TabAlignment.Bottom;
                        break;
                    case DockStyle.Left:
                        Alignment = TabAlignment.Left;
                        break;
                    case DockStyle.Right:
                        Alignment = TabAlignment.Right;
                        break;
                    default:
                        Alignment = TabAlignment.Top;
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the tabs; null leaves them to the system.
        /// </summary>
        public dpTabDrawer TabDrawer
        {
            get { return tabDrawer; }
            set
            {
                tabDrawer = value;
                DrawMode = value == null ? TabDrawMode.Normal : TabDrawMode.OwnerDrawFixed;
                Invalidate();
            }
        }

        /// <summary>
        /// The font of the tab captions; the control's Font when not set.
        /// </summary>
        public Font TabFont
        {
            get { return tabFont ?? Font; }
            set
            {
                tabFont = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The space around the control, the same on every side, in pixels.
        /// </summary>
        public new int Margin
        {
            get { return base.Margin.All; }
            set { base.Margin = new Padding(value); }
        }

        /// <summary>
        /// The image index of a tab: its page's own, else the control's ImageIndex.
        /// </summary>
        internal int TabImageIndex(int index)
        {
            int pageImage = TabPages[index].ImageIndex;
            return pageImage >= 0 ? pageImage : imageIndex;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (tabDrawer != null && e.Index >= 0 && e.Index < TabCount)
            {
                tabDrawer.DrawTab(e.Graphics, this, e.Index, e.Bounds);
            }
            base.OnDrawItem(e);
        }
    }
}
