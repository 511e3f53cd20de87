// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core.Layers;

namespace RenleVan.LayerProperties
{
    public class CtlRaster : UserControl
    {
        public void Carrega(IVSRasterLayer lyr) { }
    }
}
