/*
 * Command that ends the Windows Forms application when clicked.
 */
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    public class AppExit : BaseCommand
    {
        public override void OnClick()
        {
            System.Windows.Forms.Application.Exit();
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.AplicacaoAberta;
        }
    }
}
