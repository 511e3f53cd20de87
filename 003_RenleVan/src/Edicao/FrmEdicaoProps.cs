// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;

namespace RenleVan.Edicao
{
    public class FrmEdicaoProps : Form
    {
        public static void Mostra(IFrmMapa mapa) { throw new System.NotImplementedException(); }
    }
}
