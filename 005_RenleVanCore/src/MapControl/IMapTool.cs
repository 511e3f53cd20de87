/*
 * Tool driven by a map control: each mouse handler receives the control, the WinForms event args
 * and the matching world point, and MapCursor gives the cursor to show.
 */
using System.Windows.Forms;
using SharpMap.Geometries;

namespace RenleVan.Core.MapControl
{
    public interface IMapTool
    {
        void MouseDown(IMapControl mapControl, MouseEventArgs e, Point pt);
        void MouseUp(IMapControl mapControl, MouseEventArgs e, Point pt);
        void MouseMove(IMapControl mapControl, MouseEventArgs e, Point pt);
        void MouseWheel(IMapControl mapControl, MouseEventArgs e, Point pt);
        void MouseEnter(IMapControl mapControl);
        void MouseLeave(IMapControl mapControl);

        Cursor MapCursor { get; }
    }
}
