// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using SharpMap.Data;
using RenleVan.Core.Layers;

namespace RenleVan.Edicao
{
    public class FrmEditar : Form
    {
        public void DoEdit(IVSVectorLayer vslyr, FeatureDataRow row, bool fazUpdate) { throw new System.NotImplementedException(); }
    }
}
