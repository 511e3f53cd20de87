/*
 * Kinds of interactive tracing, matching IMapControl's Track methods, plus None.
 */
namespace RenleVan.Core.MapControl
{
    internal enum TrackMode
    {
        None,
        Rectangle,
        Line,
        Polygon,
        Point
    }
}
