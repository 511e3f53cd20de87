// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;

namespace RenleVan.LayerProperties
{
    public class ctlDados : UserControl
    {
        public IApplicationUI app;
        public void Carrega(IMapControl map, IVSLayer lyr) { }
    }
}
