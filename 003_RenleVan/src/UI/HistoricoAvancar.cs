/*
 * Moves the active map forward in its zoom history by passing the map control to the form's
 * historicoZoom.
 */
using System.Windows.Forms;
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    class HistoricoAvancar : BaseCommand
    {
        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                FrmMapa f = app.mapaActivo as FrmMapa;
                f.historicoZoom.Avancar(f.mapControl1);
            }
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerActivo;
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Writes m_Enabled directly rather than through base.Enabled, and changes the
                // button only when the associated component is a RibbonButton.
                m_Enabled = value;
                if (AssociatedComponent is RibbonButton)
                    (AssociatedComponent as RibbonButton).Enabled = value;
            }
        }
    }
}
