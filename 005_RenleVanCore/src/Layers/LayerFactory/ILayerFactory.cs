/*
 * Internal factory that tests a path with IsLayer and builds an IVSLayer from it.
 */
namespace RenleVan.Core.Layers.LayerFactory
{
    internal interface ILayerFactory
    {
        IVSLayer GetLayer(string LayerPath, IApplicationUI app);
        bool IsLayer(string LayerPath);
    }
}
