// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.MapControl;

namespace RenleVan.LayerProperties
{
    public class ctlLegendProperties : UserControl
    {
        public Legend leg;
        public IMapControl mapImage;
    }
}
