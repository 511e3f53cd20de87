/*
 * Renders an IMapControl's map to a Bitmap; buffers can be cleared per layer or all.
 */
using System.Drawing;
using SharpMap.Layers;
using SharpMap;

namespace RenleVan.Core.MapControl
{
    public interface IMapRenderer
    {
        bool RenderingEnabled { get;set;}
        Bitmap RenderMap(IMapControl map);
        void LimpaBuffers(ILayer lyr);
        void LimpaBuffers();
    }
}
