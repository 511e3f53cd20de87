/*
 * Receiver of a panel's layer list, given as IVSLayerInfo2 entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenleVan.Core.Layers
{
    public interface IPainelLigacaoOwner
    {
        void ActualizaListaLayers(List<IVSLayerInfo2> lista);
    }
}
