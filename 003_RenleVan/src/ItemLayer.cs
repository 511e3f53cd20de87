/*
 * Pairs a TOC layer control with a search mode, for use as an item in a list.
 */
using RenleVan.Core.UI;
using RenleVan.Core.Layers;
using SharpMap.Layers;
using RenleVan.Core;

namespace RenleVan
{
    internal class ItemLayer
    {
        public CtlLayerTOC layer;
        public LayerAProcurar tipoProcura = LayerAProcurar.Escolhido;
        public ItemLayer(CtlLayerTOC layer, LayerAProcurar tipoProcura)
        {
            this.layer = layer;
            this.tipoProcura = tipoProcura;
        }
        public override string ToString()
        {
            // In Escolhido mode the item shows the layer's name. Any other mode shows the enum
            // name.
            string cr = tipoProcura.ToString();
            if (tipoProcura == LayerAProcurar.Escolhido)
            {
                cr = layer.Vslyr.LayerName;
            }
            return cr;
        }
    }
}
