// Replacement for NetTopologySuite 1.x, written from this project's calls: LineSegment over NetTopologySuite 2.x.
using GeoAPI.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    /// <summary>
    /// The segment between two coordinates.
    /// </summary>
    public class LineSegment
    {
        private readonly global::NetTopologySuite.Geometries.LineSegment segment;

        public LineSegment(Coordinate p0, Coordinate p1)
        {
            segment = new global::NetTopologySuite.Geometries.LineSegment(Coordinate.ToNts(p0), Coordinate.ToNts(p1));
        }

        /// <summary>
        /// Shortest distance from the point to the segment (not to the infinite line).
        /// </summary>
        public double Distance(ICoordinate p)
        {
            return segment.Distance(Coordinate.ToNts(p));
        }
    }
}
