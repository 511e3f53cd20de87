// Replacement for SharpMap, written from this project's calls: coordinate systems and transformations, handed on to ProjNET.
using System;
using System.Collections.Generic;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Geometries;
using PN = ProjNet.CoordinateSystems;
using PNT = ProjNet.CoordinateSystems.Transformations;

namespace SharpMap.CoordinateSystems
{
    /// <summary>
    /// Wraps ProjNET coordinate systems and transformations behind SharpMap-style types. The WKT
    /// factory builds CoordinateSystem objects that hold the ProjNET system. The transformation
    /// factory pairs two such systems into a ProjNET math transform, which is locked while in use.
    /// GeometryTransform applies that transform point by point to copies of geometries and boxes.
    /// </summary>
    public interface ICoordinateSystem
    {
        string Name { get; }
        string WKT { get; }
    }

    /// <summary>
    /// A coordinate system read from WKT. When ProjNET cannot read the WKT (some .prj dialects),
    /// the system still carries its name and text, but cannot take part in a transformation.
    /// </summary>
    public class CoordinateSystem : ICoordinateSystem
    {
        private readonly string _Name;
        private readonly string _Wkt;
        private readonly PN.CoordinateSystem _ProjNet;

        internal CoordinateSystem(string name, string wkt, PN.CoordinateSystem projNet)
        {
            _Name = name;
            _Wkt = wkt;
            _ProjNet = projNet;
        }

        public string Name
        {
            get { return _Name; }
        }

        public string WKT
        {
            get { return _Wkt; }
        }

        /// <summary>
        /// The ProjNET system, or null when the WKT could not be read by ProjNET.
        /// </summary>
        public PN.CoordinateSystem ProjNetCoordinateSystem
        {
            get { return _ProjNet; }
        }

        public override string ToString()
        {
            return _Wkt;
        }
    }

    public class CoordinateSystemFactory
    {
        public CoordinateSystemFactory()
        {
        }

        /// <summary>
        /// Reads a WKT coordinate system (PROJCS, GEOGCS, ...). Text that is not WKT throws
        /// ArgumentException.
        /// </summary>
        public ICoordinateSystem CreateFromWkt(string wkt)
        {
            if (wkt == null)
                throw new ArgumentNullException("wkt");
            string text = wkt.Trim();
            int open = text.IndexOf('[');
            if (open <= 0 || !text.EndsWith("]", StringComparison.Ordinal))
                throw new ArgumentException("Not a WKT coordinate system: '" + wkt + "'");
            // When ProjNET cannot read the text, the system built here keeps only the first quoted
            // name and the trimmed WKT, with no ProjNET system, so any transformation involving it
            // gives null. SharpMap's own factory throws on WKT it cannot parse instead.
            try
            {
                PN.CoordinateSystem cs = new PN.CoordinateSystemFactory().CreateFromWkt(text);
                return new CoordinateSystem(cs.Name, cs.WKT, cs);
            }
            catch (Exception)
            {
                // The name is the first quoted string, e.g. PROJCS["ETRS89 / Portugal TM06", ...
                string name = "";
                int q1 = text.IndexOf('"', open);
                int q2 = q1 < 0 ? -1 : text.IndexOf('"', q1 + 1);
                if (q2 > q1)
                    name = text.Substring(q1 + 1, q2 - q1 - 1);
                return new CoordinateSystem(name, text, null);
            }
        }
    }
}

namespace SharpMap.CoordinateSystems.Transformations
{
    /// <summary>
    /// Point transformation between two coordinate systems.
    /// </summary>
    public interface IMathTransform
    {
        /// <summary>
        /// Transformed copy of {x, y}.
        /// </summary>
        double[] Transform(double[] point);
        IMathTransform Inverse();
    }

    public interface ICoordinateTransformation
    {
        ICoordinateSystem SourceCS { get; }
        ICoordinateSystem TargetCS { get; }
        IMathTransform MathTransform { get; }
    }

    internal class ProjNetMathTransform : IMathTransform
    {
        private readonly PNT.MathTransform _Transform;

        public ProjNetMathTransform(PNT.MathTransform transform)
        {
            _Transform = transform;
        }

        public double[] Transform(double[] point)
        {
            double x = point[0], y = point[1];
            lock (_Transform)
                _Transform.Transform(ref x, ref y);
            return new double[] { x, y };
        }

        public IMathTransform Inverse()
        {
            return new ProjNetMathTransform(_Transform.Inverse());
        }
    }

    internal class CoordinateTransformation : ICoordinateTransformation
    {
        private readonly ICoordinateSystem _Source;
        private readonly ICoordinateSystem _Target;
        private readonly IMathTransform _Math;

        public CoordinateTransformation(ICoordinateSystem source, ICoordinateSystem target, IMathTransform math)
        {
            _Source = source;
            _Target = target;
            _Math = math;
        }

        public ICoordinateSystem SourceCS { get { return _Source; } }
        public ICoordinateSystem TargetCS { get { return _Target; } }
        public IMathTransform MathTransform { get { return _Math; } }
    }

    public class CoordinateTransformationFactory
    {
        public CoordinateTransformationFactory()
        {
        }

        /// <summary>
        /// Transformation from source to target through ProjNET; null when either system could
        /// not be read by ProjNET or ProjNET has no path between them (the layer is then drawn
        /// untransformed).
        /// </summary>
        public ICoordinateTransformation CreateFromCoordinateSystems(ICoordinateSystem source, ICoordinateSystem target)
        {
            CoordinateSystem s = source as CoordinateSystem;
            CoordinateSystem t = target as CoordinateSystem;
            // Gives null, rather than throwing as SharpMap does, in three cases: either system is
            // not a CoordinateSystem from this factory, either has no ProjNET system, or ProjNET
            // fails to build a path between them.
            if (s == null || t == null || s.ProjNetCoordinateSystem == null || t.ProjNetCoordinateSystem == null)
                return null;
            try
            {
                PNT.ICoordinateTransformation ct = new PNT.CoordinateTransformationFactory()
                    .CreateFromCoordinateSystems(s.ProjNetCoordinateSystem, t.ProjNetCoordinateSystem);
                return new CoordinateTransformation(source, target, new ProjNetMathTransform(ct.MathTransform));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Applies a math transform to whole geometries and boxes.
    /// </summary>
    public static class GeometryTransform
    {
        public static Point TransformPoint(Point p, IMathTransform t)
        {
            double[] r = t.Transform(new double[] { p.X, p.Y });
            return new Point(r[0], r[1]);
        }

        private static List<Point> TransformPoints(IList<Point> pts, IMathTransform t)
        {
            List<Point> res = new List<Point>(pts.Count);
            foreach (Point p in pts)
                res.Add(TransformPoint(p, t));
            return res;
        }

        private static Polygon TransformPolygon(Polygon p, IMathTransform t)
        {
            Polygon res = new Polygon(new LinearRing(TransformPoints(p.ExteriorRing.Vertices, t)));
            foreach (LinearRing r in p.InteriorRings)
                res.InteriorRings.Add(new LinearRing(TransformPoints(r.Vertices, t)));
            return res;
        }

        /// <summary>
        /// Transformed copy of the geometry.
        /// </summary>
        public static Geometry TransformGeometry(Geometry g, IMathTransform t)
        {
            if (g == null)
                return null;
            if (g is Point)
                return TransformPoint((Point)g, t);
            if (g is LinearRing)
                return new LinearRing(TransformPoints(((LinearRing)g).Vertices, t));
            if (g is LineString)
                return new LineString(TransformPoints(((LineString)g).Vertices, t));
            if (g is Polygon)
                return TransformPolygon((Polygon)g, t);
            if (g is MultiPoint)
            {
                MultiPoint res = new MultiPoint();
                res.Points = TransformPoints(((MultiPoint)g).Points, t);
                return res;
            }
            if (g is MultiLineString)
            {
                MultiLineString res = new MultiLineString();
                foreach (LineString l in ((MultiLineString)g).LineStrings)
                    res.LineStrings.Add(new LineString(TransformPoints(l.Vertices, t)));
                return res;
            }
            if (g is MultiPolygon)
            {
                MultiPolygon res = new MultiPolygon();
                foreach (Polygon p in ((MultiPolygon)g).Polygons)
                    res.Polygons.Add(TransformPolygon(p, t));
                return res;
            }
            GeometryCollection gc = new GeometryCollection();
            foreach (Geometry part in (GeometryCollection)g)
                gc.Collection.Add(TransformGeometry(part, t));
            return gc;
        }

        /// <summary>
        /// Box around the transformed box, sampled along its edges so curved edges are covered.
        /// </summary>
        public static BoundingBox TransformBox(BoundingBox b, IMathTransform t)
        {
            if (b == null)
                return null;
            const int steps = 8;
            List<BoundingBox> boxes = new List<BoundingBox>();
            for (int i = 0; i <= steps; i++)
            {
                double fx = b.Left + b.Width * i / steps;
                double fy = b.Bottom + b.Height * i / steps;
                foreach (Point p in new Point[] { new Point(fx, b.Bottom), new Point(fx, b.Top), new Point(b.Left, fy), new Point(b.Right, fy) })
                {
                    Point q = TransformPoint(p, t);
                    if (!double.IsNaN(q.X) && !double.IsNaN(q.Y) && !double.IsInfinity(q.X) && !double.IsInfinity(q.Y))
                        boxes.Add(q.GetBoundingBox());
                }
            }
            return BoundingBox.Join(boxes);
        }
    }
}
