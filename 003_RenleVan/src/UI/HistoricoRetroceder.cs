/*
 * Moves the active map back in its zoom history by passing the map control to the form's
 * historicoZoom.
 */
using System.Windows.Forms;
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    class HistoricoRetroceder : BaseCommand
    {
        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                FrmMapa f = app.mapaActivo as FrmMapa;
                f.historicoZoom.Retroceder(f.mapControl1);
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
                // The field is set without calling the base setter, and any component that is not
                // a RibbonButton is left untouched.
                m_Enabled = value;
                if (AssociatedComponent is RibbonButton)
                    (AssociatedComponent as RibbonButton).Enabled = value;
            }
        }
    }
}
