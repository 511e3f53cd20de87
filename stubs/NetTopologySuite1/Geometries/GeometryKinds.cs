// Replacement for NetTopologySuite 1.x, written from this project's calls: the geometry kinds (Point, LineString, LinearRing, Polygon, collections).
using Nts = NetTopologySuite.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    public class Point : Geometry
    {
        public Point(double x, double y)
            : base(GeometryFactory.Default.CreatePoint(new Nts.Coordinate(x, y)))
        {
        }

        internal Point(Nts.Point point)
            : base(point)
        {
        }

        public double X
        {
            get { return ((Nts.Point)NtsGeometry).X; }
        }

        public double Y
        {
            get { return ((Nts.Point)NtsGeometry).Y; }
        }
    }

    public class LineString : Geometry
    {
        internal LineString(Nts.LineString line)
            : base(line)
        {
        }

        /// <summary>
        /// The vertices, in order (a copy).
        /// </summary>
        public Coordinate[] Coordinates
        {
            get { return Coordinate.FromNts(NtsGeometry.Coordinates); }
        }
    }

    /// <summary>
    /// A closed line string (first vertex equal to the last).
    /// </summary>
    public class LinearRing : LineString
    {
        internal LinearRing(Nts.LinearRing ring)
            : base(ring)
        {
        }
    }

    public class Polygon : Geometry
    {
        internal Polygon(Nts.Polygon polygon)
            : base(polygon)
        {
        }

        public LinearRing ExteriorRing
        {
            // Every read wraps the shell in a new LinearRing, so two reads never give the same
            // object, while NetTopologySuite hands back its one stored shell each time.
            get { return new LinearRing((Nts.LinearRing)((Nts.Polygon)NtsGeometry).ExteriorRing); }
        }

        public LinearRing[] InteriorRings
        {
            get
            {
                Nts.LineString[] holes = ((Nts.Polygon)NtsGeometry).InteriorRings;
                var result = new LinearRing[holes.Length];
                for (int i = 0; i < holes.Length; i++)
                {
                    result[i] = new LinearRing((Nts.LinearRing)holes[i]);
                }
                return result;
            }
        }
    }

    public class GeometryCollection : Geometry
    {
        internal GeometryCollection(Nts.GeometryCollection collection)
            : base(collection)
        {
        }

        /// <summary>
        /// The member geometries, each wrapped in its own class.
        /// </summary>
        public Geometry[] Geometries
        {
            get
            {
                // Every read builds a new array of new wrappers, so writing into it changes
                // nothing, while NetTopologySuite returns its own stored member array.
                var collection = (Nts.GeometryCollection)NtsGeometry;
                var result = new Geometry[collection.NumGeometries];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = Wrap(collection.GetGeometryN(i));
                }
                return result;
            }
        }
    }

    public class MultiPoint : GeometryCollection
    {
        internal MultiPoint(Nts.MultiPoint multiPoint)
            : base(multiPoint)
        {
        }
    }

    public class MultiLineString : GeometryCollection
    {
        internal MultiLineString(Nts.MultiLineString multiLine)
            : base(multiLine)
        {
        }
    }

    public class MultiPolygon : GeometryCollection
    {
        internal MultiPolygon(Nts.MultiPolygon multiPolygon)
            : base(multiPolygon)
        {
        }
    }
}
