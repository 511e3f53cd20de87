// Replacement for NetTopologySuite 1.x, written from this project's calls: Geometry, a wrapper of a NetTopologySuite 2.x geometry.
using System;
using GeoAPI.Geometries;
using Nts = NetTopologySuite.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    /// <summary>
    /// Base of the geometry classes. Each instance wraps one NetTopologySuite 2.x geometry
    /// (NtsGeometry); Wrap makes the matching wrapper class for any NetTopologySuite 2.x geometry.
    /// </summary>
    public abstract class Geometry : IGeometry
    {
        private readonly Nts.Geometry geometry;

        protected Geometry(Nts.Geometry geometry)
        {
            if (geometry == null)
            {
                throw new ArgumentNullException("geometry");
            }
            this.geometry = geometry;
        }

        /// <summary>
        /// The wrapped NetTopologySuite 2.x geometry.
        /// </summary>
        public Nts.Geometry NtsGeometry
        {
            get { return geometry; }
        }

        /// <summary>
        /// Wraps a NetTopologySuite 2.x geometry in the wrapper class of its kind
        /// (Point, LinearRing, LineString, Polygon, MultiPoint, MultiLineString, MultiPolygon,
        /// GeometryCollection). Null gives null.
        /// </summary>
        public static Geometry Wrap(Nts.Geometry geometry)
        {
            if (geometry == null)
            {
                return null;
            }
            if (geometry is Nts.Point)
            {
                return new Point((Nts.Point)geometry);
            }
            if (geometry is Nts.LinearRing)
            {
                return new LinearRing((Nts.LinearRing)geometry);
            }
            if (geometry is Nts.LineString)
            {
                return new LineString((Nts.LineString)geometry);
            }
            if (geometry is Nts.Polygon)
            {
                return new Polygon((Nts.Polygon)geometry);
            }
            if (geometry is Nts.MultiPoint)
            {
                return new MultiPoint((Nts.MultiPoint)geometry);
            }
            if (geometry is Nts.MultiLineString)
            {
                return new MultiLineString((Nts.MultiLineString)geometry);
            }
            if (geometry is Nts.MultiPolygon)
            {
                return new MultiPolygon((Nts.MultiPolygon)geometry);
            }
            if (geometry is Nts.GeometryCollection)
            {
                return new GeometryCollection((Nts.GeometryCollection)geometry);
            }
            throw new ArgumentException("Unsupported geometry type " + geometry.GeometryType, "geometry");
        }

        /// <summary>
        /// True when the geometry has no points.
        /// </summary>
        public bool IsEmpty
        {
            get { return geometry.IsEmpty; }
        }

        /// <summary>
        /// Shortest distance between this geometry and another (0 when they touch or overlap).
        /// </summary>
        public double Distance(IGeometry g)
        {
            return geometry.Distance(Unwrap(g));
        }

        /// <summary>
        /// The area within the distance of this geometry (a negative distance shrinks polygons).
        /// </summary>
        public IGeometry Buffer(double distance)
        {
            return Wrap(geometry.Buffer(distance));
        }

        public IGeometry Union(IGeometry other)
        {
            return Wrap(geometry.Union(Unwrap(other)));
        }

        public override string ToString()
        {
            return geometry.AsText();
        }

        internal static Nts.Geometry Unwrap(IGeometry g)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            var wrapper = g as Geometry;
            if (wrapper == null)
            {
                throw new ArgumentException("Not a GisSharpBlog.NetTopologySuite.Geometries.Geometry: " + g.GetType().FullName, "g");
            }
            return wrapper.geometry;
        }
    }
}
