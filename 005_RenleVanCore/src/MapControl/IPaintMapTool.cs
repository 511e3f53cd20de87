/*
 * Map tool that also paints over the map through MapPaint, matching MapPaintHandler's arguments.
 */
using System.Drawing;

namespace RenleVan.Core.MapControl
{
    public interface IPaintMapTool:IMapTool
    {
        void MapPaint(IMapControl mapControl,Graphics g, Bitmap bmpToDaw);
    }
}
