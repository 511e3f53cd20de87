// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;

namespace RenleVan.LayerProperties
{
    public class ctlFiltros : UserControl
    {
        public IMapControl mapimage;
        public IApplicationUI app;
        public IVSVectorLayer lyr;
    }
}
