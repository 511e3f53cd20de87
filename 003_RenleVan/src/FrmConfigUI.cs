// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;

namespace RenleVan
{
    public class FrmConfigUI : Form
    {
        public void Mostra(ApplicationUI app) { }
    }
}
