/*
 * Layer that groups other SharpMap layers, exposed through its Layers collection.
 */
using SharpMap.Layers;
using SharpMap.Geometries;
using System.Collections.ObjectModel;

namespace RenleVan.Core.Layers
{
    public interface IVSGroupLayer : IVSLayer, ILayer, ITransformableLayer
    {
        Collection<Layer> Layers { get;}
    }
}
