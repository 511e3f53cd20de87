// Replacement for GeoAPI (NetTopologySuite 1.x interfaces), written from this project's calls: ICoordinate and IGeometry.
namespace GeoAPI.Geometries
{
    /// <summary>
    /// A planar coordinate, as handed out by DistanceOp.ClosestPoints.
    /// </summary>
    public interface ICoordinate
    {
        double X { get; set; }

        double Y { get; set; }
    }

    /// <summary>
    /// A geometry seen through its interface. Every instance is a
    /// GisSharpBlog.NetTopologySuite.Geometries.Geometry.
    /// </summary>
    public interface IGeometry
    {
        /// <summary>
        /// Point-set union of this geometry and another (lines are noded where they cross).
        /// </summary>
        IGeometry Union(IGeometry other);
    }
}
