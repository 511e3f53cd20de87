// Placeholder until its job is written: only the members its callers use.
using RenleVan.Core.MapControl;
using RenleVan.UI;

namespace RenleVan
{
    public class HistoricoZoom
    {
        internal HistoricoAvancar cmdAvancar;
        internal HistoricoRetroceder cmdRetroceder;
        public void Adiciona(IMapControl map) { }
        public void Avancar(IMapControl map) { throw new System.NotImplementedException(); }
        public void Retroceder(IMapControl map) { throw new System.NotImplementedException(); }
    }
}
