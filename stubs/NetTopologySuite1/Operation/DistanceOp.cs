// Replacement for NetTopologySuite 1.x, written from this project's calls: DistanceOp.ClosestPoints over NetTopologySuite 2.x.
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;

namespace GisSharpBlog.NetTopologySuite.Operation.Distance
{
    public class DistanceOp
    {
        /// <summary>
        /// The nearest pair of points: element 0 lies on g0, element 1 on g1.
        /// </summary>
        public static ICoordinate[] ClosestPoints(IGeometry g0, IGeometry g1)
        {
            global::NetTopologySuite.Geometries.Coordinate[] points = global::NetTopologySuite.Operation.Distance.DistanceOp.NearestPoints(
                Geometry.Unwrap(g0), Geometry.Unwrap(g1));
            var result = new ICoordinate[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                result[i] = new Coordinate(points[i].X, points[i].Y);
            }
            return result;
        }
    }
}
