/*
 * Toggles the attribute table of the active map's active layer: it is shown when the layer has
 * none open and closed otherwise.
 */
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    public class AttributeTable : BaseCommand
    {
        public override void OnClick()
        {
            // Nothing happens unless there is a map, an active layer and a vector layer behind it;
            // other layer types are ignored.
            if (app.mapaActivo != null 
                && app.mapaActivo.TOC.LayerActivo != null
                && (app.mapaActivo.TOC.LayerActivo.Vslyr as RenleVan.Core.Layers.IVSVectorLayer != null))
            {
                RenleVan.Core.Layers.IVSVectorLayer lyr = app.mapaActivo.TOC.LayerActivo.Vslyr as RenleVan.Core.Layers.IVSVectorLayer;
                if (lyr.TabelaAtributos == null)
                {
                    lyr.MostraTabelaAtributos();
                }
                else
                {
                    lyr.FechaTabelaAtributos();
                }
            }
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo | CondicoesActivo.LayerActivo;
        }
    }
}
