/*
 * Opens the modal database-connection dialog with a SQL Server panel.
 */
using RenleVan.Core.UI;
using RenleVan.Core.Layers.PainelLigacao;

namespace RenleVan.SqlServer
{
    public class LigaSQLServer : BaseCommand
    {
        private FrmLigacaoBD f;
        public override void OnClick()
        {
            
            // The form is created and given app only on the first click. Later clicks reuse it.
            if (f == null)
            {
                f = new FrmLigacaoBD(new PainelLigacaoSQLServer());
                f.app = app;
            }
            f.ShowDialog();
        }

    }
}
