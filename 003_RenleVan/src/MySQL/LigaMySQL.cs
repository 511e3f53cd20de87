/*
 * On click, shows a modal FrmLigacaoBD built around a PainelLigacaoMySQL panel, creating the form
 * once and reusing it afterwards.
 */
using RenleVan.Core.Layers;
using RenleVan.SqlServer;

namespace RenleVan.MySQL
{
    public class LigaMySQL : RenleVan.Core.UI.BaseCommand
    {
        FrmLigacaoBD f;
        public override void OnClick()
        {
            if (f == null)
            {
                f = new FrmLigacaoBD(new PainelLigacaoMySQL());
                // Set only at creation, so the form keeps the app value from the first click.
                f.app = app;
            }
            f.ShowDialog();
        }
    }
}
