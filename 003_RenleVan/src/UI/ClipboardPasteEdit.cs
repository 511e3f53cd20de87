using RenleVan.Core.UI;

namespace RenleVan.UI
{
    /// <summary>
    /// Pastes the features on the clipboard into the layer being edited (FrmColar).
    /// </summary>
    class ClipboardPasteEdit : BaseCommand
    {
        public override void OnClick()
        {
            new FrmColar().Mostra(app as ApplicationUI);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo;
        }
    }
}
