// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;

namespace RenleVan.LayerProperties
{
    public class ctlRotulo : UserControl
    {
        public IVSVectorLayer vslyr;
        public IApplicationUI app;
    }
}
