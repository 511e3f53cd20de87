// Placeholder until its job is written: only the members its callers use.
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenleVan
{
    public class FrmErrosAplicacao : Form
    {
        public static void Mostra(List<ErroAplicacao> erros) { throw new System.NotImplementedException(); }
    }
}
