namespace RenleVan.Core.Layers
{
    /// <summary>
    /// A layer of a WMS server. The layer properties dialog shows only the Dados tab for one;
    /// this program has no WMS layer of its own.
    /// </summary>
    public interface IVSWMSLayer : IVSLayer
    {
    }
}
