/*
 * Modal prompt for a query name; Mostra returns the typed text when the save button closes it,
 * otherwise null.
 */
using System.Windows.Forms;

namespace RenleVan
{
    public partial class FrmQueryGrava : Form
    {
        public FrmQueryGrava()
        {
            InitializeComponent();
        }

        public string Mostra()
        {
            if (ShowDialog() == DialogResult.OK)            
                return txtNome.Text;
            return null;
        }
    }
}
