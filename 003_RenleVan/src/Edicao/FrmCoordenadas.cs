// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;

namespace RenleVan.Edicao
{
    public class FrmCoordenadas : Form
    {
        public SharpMap.Geometries.Point pt;
        public bool Mostra(IApplicationUI app) { throw new System.NotImplementedException(); }
    }
}
