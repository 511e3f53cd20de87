// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core.Layers;

namespace RenleVan.LayerProperties
{
    public class ctlListaAtributos : UserControl
    {
        public IVSVectorLayer lyr;
    }
}
