/*
 * Opens the bookmark management form modally; app is cast directly, so it must be an
 * ApplicationUI.
 */
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    class BookmarkGerir : BaseCommand 
    {
        public BookmarkGerir()
            : base()
        {

        }
        public override void OnClick()
        {
            FrmBookmarks frm = new FrmBookmarks((ApplicationUI)app);
            frm.ShowDialog();
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.AplicacaoAberta | CondicoesActivo.MapaActivo;
        }
    }
}
