// Replacement for NetTopologySuite 1.x, written from this project's calls: namespaces the code imports without using a member of them.
namespace GisSharpBlog.NetTopologySuite.Operation.Union
{
    // FDividir imports this namespace; the union it needs is IGeometry.Union. A namespace exists
    // in an assembly only through a type, hence this internal marker.
    internal static class NamespaceMarker
    {
    }
}

namespace GeoAPI.CoordinateSystems.Transformations
{
    // GDIMapControl imports this namespace and uses nothing from it (see above).
    internal static class NamespaceMarker
    {
    }
}
