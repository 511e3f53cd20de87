// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;

namespace RenleVan.RasterTools
{
    public class FrmCurvasNivel : Form
    {
        public void SetApp(IApplicationUI app) { }
    }
}
