/*
 * Tab control whose background is painted by the base class and then covered with AliceBlue over
 * the clip rectangle.
 */
using System.Windows.Forms;
using System.Drawing;

namespace RenleVan
{
    public class TabControlVS : TabControl
    {

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            pevent.Graphics.FillRectangle(Brushes.AliceBlue, pevent.ClipRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
    }
}
