// Replacement for GrayIris.Utilities.UI.Controls, written from this project's calls: the drawer of a tab control's tabs.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GrayIris.Utilities.UI.Controls
{
    /// <summary>
    /// Draws one tab of a YaTabControl: the tab control's ActiveColor or InactiveColor as background, a BorderColor
    /// frame, the tab's image from the ImageList and the caption in TabFont.
    /// </summary>
    public class dpTabDrawer : Component
    {
        public virtual void DrawTab(Graphics g, YaTabControl tabs, int index, Rectangle bounds)
        {
            bool active = index == tabs.SelectedIndex;
            using (Brush back = new SolidBrush(active ? tabs.ActiveColor : tabs.InactiveColor))
            {
                g.FillRectangle(back, bounds);
            }
            using (Pen border = new Pen(tabs.BorderColor))
            {
                g.DrawRectangle(border, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
            Rectangle textBounds = bounds;
            textBounds.Inflate(-3, 0);
            int imageIndex = tabs.TabImageIndex(index);
            if (tabs.ImageList != null && imageIndex >= 0 && imageIndex < tabs.ImageList.Images.Count)
            {
                Image image = tabs.ImageList.Images[imageIndex];
                int y = textBounds.Y + (textBounds.Height - image.Height) / 2;
                g.DrawImage(image, textBounds.X, y, image.Width, image.Height);
                textBounds.X += image.Width + 2;
                textBounds.Width -= image.Width + 2;
            }
            TextRenderer.DrawText(g, tabs.TabPages[index].Text, tabs.TabFont, textBounds, tabs.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
        }
    }
}
