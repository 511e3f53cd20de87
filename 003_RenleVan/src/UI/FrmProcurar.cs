// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;

namespace RenleVan.UI
{
    public class FrmProcurar : Form
    {
        public void Executa(IApplicationUI app) { throw new System.NotImplementedException(); }
    }
}
