using RenleVan.Core.Layers;
using RenleVan.Core.UI;
using RenleVan.LayerProperties;

namespace RenleVan.UI
{
    /// <summary>
    /// Selects the features of the active vector layer by an attribute query.
    /// </summary>
    class SeleccaoQuery : BaseCommand
    {
        public override void OnClick()
        {
            IVSVectorLayer vs = app.mapaActivo.TOC.LayerActivo.Vslyr as IVSVectorLayer;
            if (vs != null)
                new FrmQueryBuilder().Seleciona("", vs, app as ApplicationUI);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo | CondicoesActivo.LayerActivoVector;
        }
    }
}
