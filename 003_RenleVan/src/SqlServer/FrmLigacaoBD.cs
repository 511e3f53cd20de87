// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;

namespace RenleVan.SqlServer
{
    public class FrmLigacaoBD : Form
    {
        public IApplicationUI app;
        public FrmLigacaoBD(IPainelLigacao painel) { }
    }
}
