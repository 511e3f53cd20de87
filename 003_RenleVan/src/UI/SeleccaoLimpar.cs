/*
 * Clears the selection on the active map's active vector layer, then calls the application's
 * ActualizaEstadoInterface.
 */
using RenleVan.Core.Layers;
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    class SeleccaoLimpar : BaseCommand 
    {
        public override void OnClick()
        {
            IVSVectorLayer vs = null;
            
                
            // Nothing happens unless there is a map, an active layer and a vector layer behind it.
            if (app.mapaActivo != null 
                && app.mapaActivo.TOC.LayerActivo != null
                && app.mapaActivo.TOC.LayerActivo.Vslyr as IVSVectorLayer != null)
            {
                vs = app.mapaActivo.TOC.LayerActivo.Vslyr as IVSVectorLayer;
                    vs.LimpaSeleccao();
                    app.ActualizaEstadoInterface();
            }
          
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.AplicacaoAberta | CondicoesActivo.MapaActivo | CondicoesActivo.LayerActivo ;
        }
    }
}
