// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Layers.PainelLigacao
{
    public class PainelLigacaoSQLServer : UserControl, IPainelLigacao
    {
        public UserControl GetControl(IPainelLigacaoOwner owner) { throw new System.NotImplementedException(); }
        public string GetConStr() { throw new System.NotImplementedException(); }
        public string GetDescription { get { throw new System.NotImplementedException(); } }
        public void ActualizaListaLayers() { throw new System.NotImplementedException(); }
    }
}
