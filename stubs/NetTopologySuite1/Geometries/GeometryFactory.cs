// Replacement for NetTopologySuite 1.x, written from this project's calls: GeometryFactory, building wrapped geometries from coordinates.
using System;
using Nts = NetTopologySuite.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    /// <summary>
    /// Builds geometries from coordinates (floating precision, no SRID), each wrapping a
    /// NetTopologySuite 2.x geometry.
    /// </summary>
    public class GeometryFactory
    {
        internal static readonly Nts.GeometryFactory Default = new Nts.GeometryFactory();

        public Point CreatePoint(Coordinate coordinate)
        {
            return new Point(coordinate.X, coordinate.Y);
        }

        public LineString CreateLineString(Coordinate[] coordinates)
        {
            return new LineString(Default.CreateLineString(Coordinate.ToNts(coordinates)));
        }

        /// <summary>
        /// A ring from its vertices; an open list of vertices is closed by repeating the first one.
        /// </summary>
        public LinearRing CreateLinearRing(Coordinate[] coordinates)
        {
            Nts.Coordinate[] points = Coordinate.ToNts(coordinates);
            // An open ring is closed here by appending a copy of its first vertex.
            // NetTopologySuite's own CreateLinearRing instead throws an ArgumentException when the
            // points do not form a closed line.
            if (points.Length > 0 && !points[0].Equals2D(points[points.Length - 1]))
            {
                Array.Resize(ref points, points.Length + 1);
                points[points.Length - 1] = points[0].Copy();
            }
            return new LinearRing(Default.CreateLinearRing(points));
        }

        public Polygon CreatePolygon(LinearRing shell, LinearRing[] holes)
        {
            Nts.LinearRing[] ntsHoles = new Nts.LinearRing[holes == null ? 0 : holes.Length];
            for (int i = 0; i < ntsHoles.Length; i++)
            {
                ntsHoles[i] = (Nts.LinearRing)holes[i].NtsGeometry;
            }
            return new Polygon(Default.CreatePolygon((Nts.LinearRing)shell.NtsGeometry, ntsHoles));
        }

        public MultiPoint CreateMultiPoint(Point[] points)
        {
            var ntsPoints = new Nts.Point[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                ntsPoints[i] = (Nts.Point)points[i].NtsGeometry;
            }
            return new MultiPoint(Default.CreateMultiPoint(ntsPoints));
        }

        public MultiLineString CreateMultiLineString(LineString[] lineStrings)
        {
            var ntsLines = new Nts.LineString[lineStrings.Length];
            for (int i = 0; i < lineStrings.Length; i++)
            {
                ntsLines[i] = (Nts.LineString)lineStrings[i].NtsGeometry;
            }
            return new MultiLineString(Default.CreateMultiLineString(ntsLines));
        }

        public MultiPolygon CreateMultiPolygon(Polygon[] polygons)
        {
            var ntsPolygons = new Nts.Polygon[polygons.Length];
            for (int i = 0; i < polygons.Length; i++)
            {
                ntsPolygons[i] = (Nts.Polygon)polygons[i].NtsGeometry;
            }
            return new MultiPolygon(Default.CreateMultiPolygon(ntsPolygons));
        }

        public GeometryCollection CreateGeometryCollection(Geometry[] geometries)
        {
            var ntsGeometries = new Nts.Geometry[geometries.Length];
            for (int i = 0; i < geometries.Length; i++)
            {
                ntsGeometries[i] = geometries[i].NtsGeometry;
            }
            return new GeometryCollection(Default.CreateGeometryCollection(ntsGeometries));
        }
    }
}
