using System.Windows.Forms;
using SharpMap.Geometries;
using RenleVan.Core.MapControl;
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    /// <summary>
    /// Mede no mapa: cada clique acrescenta um vértice a uma linha, e a barra de estado mostra o
    /// último segmento, o comprimento e a área enquanto a linha cresce. Um duplo clique acaba a
    /// linha, Escape desiste dela.
    /// </summary>
    class Medir : BaseTool
    {
        public override void OnClick()
        {
            // As with Dicas, the map's own tool is turned off so that only this one gets the mouse.
            if (app.mapaActivo != null)
                app.mapaActivo.MapImage.ActiveTool = null;
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo;
        }

        public override void OnMouseDown(Point WorldPos, MouseEventArgs ImagePos)
        {
            IMapControl map = app.mapaActivo.MapImage;
            // The clicks that add vertices come here too while the line is tracked; only the
            // first one starts it, and not the double click that ends one. The map raises
            // MapMeasured as the line grows.
            if (ImagePos.Button == MouseButtons.Left && ImagePos.Clicks == 1 && !map.IsTracking)
                map.TrackLine(WorldPos);
        }
    }
}
