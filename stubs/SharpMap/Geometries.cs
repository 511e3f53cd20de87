// Replacement for SharpMap, written from this project's calls: the geometry classes and their bounding-box maths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using SharpMap.Converters.WellKnownBinary;
using SharpMap.Converters.WellKnownText;

namespace SharpMap.Geometries
{
    /// <summary>
    /// Kind of a geometry; the values are the OGC well-known-binary type codes.
    /// </summary>
    public enum GeometryType2
    {
        Point = 1,
        LineString = 2,
        Polygon = 3,
        MultiPoint = 4,
        MultiLineString = 5,
        MultiPolygon = 6,
        GeometryCollection = 7
    }

    /// <summary>
    /// Axis-aligned box given by its lower-left (Min) and upper-right (Max) corners. Equal boxes
    /// compare equal by value.
    /// </summary>
    public class BoundingBox : IEquatable<BoundingBox>
    {
        private Point _Min;
        private Point _Max;

        public BoundingBox(double minX, double minY, double maxX, double maxY)
        {
            _Min = new Point(minX, minY);
            _Max = new Point(maxX, maxY);
            CheckMinMax();
        }

        public BoundingBox(Point lowerLeft, Point upperRight)
            : this(lowerLeft.X, lowerLeft.Y, upperRight.X, upperRight.Y)
        {
        }

        /// <summary>
        /// Smallest box holding all the given boxes; null when the list holds none.
        /// </summary>
        public static BoundingBox Join(IEnumerable<BoundingBox> boxes)
        {
            BoundingBox res = null;
            foreach (BoundingBox b in boxes)
                res = res == null ? (b == null ? null : b.Clone()) : res.Join(b);
            return res;
        }

        public Point Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        public Point Max
        {
            get { return _Max; }
            set { _Max = value; }
        }

        public double Left { get { return _Min.X; } }
        public double Right { get { return _Max.X; } }
        public double Top { get { return _Max.Y; } }
        public double Bottom { get { return _Min.Y; } }
        public double Width { get { return Math.Abs(_Max.X - _Min.X); } }
        public double Height { get { return Math.Abs(_Max.Y - _Min.Y); } }

        public Point TopLeft { get { return new Point(Left, Top); } }
        public Point TopRight { get { return new Point(Right, Top); } }
        public Point BottomLeft { get { return new Point(Left, Bottom); } }
        public Point BottomRight { get { return new Point(Right, Bottom); } }

        /// <summary>
        /// Swaps coordinates so that Min holds the smaller ones; true when something was swapped.
        /// </summary>
        public bool CheckMinMax()
        {
            if (_Min.X <= _Max.X && _Min.Y <= _Max.Y)
                return false;
            // New corner points, so points the caller handed in as Min or Max stay unchanged.
            Point min = new Point(Math.Min(_Min.X, _Max.X), Math.Min(_Min.Y, _Max.Y));
            Point max = new Point(Math.Max(_Min.X, _Max.X), Math.Max(_Min.Y, _Max.Y));
            _Min = min;
            _Max = max;
            return true;
        }

        public bool Contains(Point p)
        {
            return p.X >= Left && p.X <= Right && p.Y >= Bottom && p.Y <= Top;
        }

        public bool Contains(BoundingBox b)
        {
            return b.Left >= Left && b.Right <= Right && b.Bottom >= Bottom && b.Top <= Top;
        }

        public bool Intersects(BoundingBox b)
        {
            if (b == null)
                return false;
            return !(b.Left > Right || b.Right < Left || b.Bottom > Top || b.Top < Bottom);
        }

        public Point GetCentroid()
        {
            return new Point((Left + Right) / 2.0, (Bottom + Top) / 2.0);
        }

        /// <summary>
        /// New box widened by x on the left and right and by y at the bottom and top.
        /// </summary>
        public BoundingBox Grow(double x, double y)
        {
            return new BoundingBox(Left - x, Bottom - y, Right + x, Top + y);
        }

        public BoundingBox Grow(double amount)
        {
            return Grow(amount, amount);
        }

        /// <summary>
        /// New box holding this box and b; a null b gives a copy of this box.
        /// </summary>
        public BoundingBox Join(BoundingBox b)
        {
            if (b == null)
                return Clone();
            return new BoundingBox(Math.Min(Left, b.Left), Math.Min(Bottom, b.Bottom),
                Math.Max(Right, b.Right), Math.Max(Top, b.Top));
        }

        public BoundingBox Clone()
        {
            return new BoundingBox(Left, Bottom, Right, Top);
        }

        public bool Equals(BoundingBox other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return Left == other.Left && Right == other.Right && Top == other.Top && Bottom == other.Bottom;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BoundingBox);
        }

        public override int GetHashCode()
        {
            return Left.GetHashCode() ^ (Right.GetHashCode() * 7) ^ (Top.GetHashCode() * 13) ^ (Bottom.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1} {2},{3}", Left, Bottom, Right, Top);
        }
    }

    /// <summary>
    /// Base of every geometry. ToString gives the WKT that GeometryFromWKT.Parse reads back.
    /// </summary>
    public abstract class Geometry
    {
        public abstract GeometryType2 GeometryType { get; }

        /// <summary>
        /// Every coordinate of the geometry, in order.
        /// </summary>
        internal abstract IEnumerable<Point> AllPoints();

        /// <summary>
        /// Box of the current vertices; null for an empty geometry. It is worked out on each call,
        /// so vertices edited in place are always reflected.
        /// </summary>
        public virtual BoundingBox GetBoundingBox()
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            bool any = false;
            foreach (Point p in AllPoints())
            {
                any = true;
                if (p.X < minX) minX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.X > maxX) maxX = p.X;
                if (p.Y > maxY) maxY = p.Y;
            }
            return any ? new BoundingBox(minX, minY, maxX, maxY) : null;
        }

        /// <summary>
        /// Called after vertices were edited in place. GetBoundingBox derives the box from the
        /// vertices on every call, so there is no stored box that could be left stale; the parts of
        /// a collection are reset with it.
        /// </summary>
        public virtual void ResetBounding()
        {
        }

        public string AsText()
        {
            return GeometryToWKT.Write(this);
        }

        public byte[] AsBinary()
        {
            return GeometryToWKB.Write(this);
        }

        public override string ToString()
        {
            return AsText();
        }
    }

    /// <summary>
    /// A position. Two points are Equal when their coordinates are equal; == stays reference
    /// equality.
    /// </summary>
    public class Point : Geometry, IEquatable<Point>
    {
        private double _X;
        private double _Y;

        public Point()
        {
        }

        public Point(double x, double y)
        {
            _X = x;
            _Y = y;
        }

        public double X
        {
            get { return _X; }
            set { _X = value; }
        }

        public double Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        public override GeometryType2 GeometryType
        {
            get { return GeometryType2.Point; }
        }

        internal override IEnumerable<Point> AllPoints()
        {
            yield return this;
        }

        public Point Clone()
        {
            return new Point(_X, _Y);
        }

        /// <summary>
        /// Position of the point in the image of the given map, in pixels.
        /// </summary>
        public PointF TransformToImage(Map m)
        {
            return m.WorldToImage(this);
        }

        public double Distance(Point p)
        {
            double dx = _X - p.X, dy = _Y - p.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override BoundingBox GetBoundingBox()
        {
            return new BoundingBox(_X, _Y, _X, _Y);
        }

        public bool Equals(Point other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return _X == other.X && _Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Point);
        }

        public override int GetHashCode()
        {
            return _X.GetHashCode() ^ (_Y.GetHashCode() * 31);
        }
    }

    /// <summary>
    /// A line through its vertices, which callers edit in place through Vertices.
    /// </summary>
    public class LineString : Geometry
    {
        private IList<Point> _Vertices;

        public LineString()
        {
            _Vertices = new List<Point>();
        }

        public LineString(IEnumerable<Point> vertices)
        {
            _Vertices = new List<Point>(vertices);
        }

        public IList<Point> Vertices
        {
            get { return _Vertices; }
            set { _Vertices = value ?? new List<Point>(); }
        }

        public override GeometryType2 GeometryType
        {
            get { return GeometryType2.LineString; }
        }

        internal override IEnumerable<Point> AllPoints()
        {
            return _Vertices;
        }

        public Point StartPoint
        {
            get { return _Vertices.Count > 0 ? _Vertices[0] : null; }
        }

        public Point EndPoint
        {
            get { return _Vertices.Count > 0 ? _Vertices[_Vertices.Count - 1] : null; }
        }

        public double Length
        {
            get
            {
                double len = 0;
                for (int i = 1; i < _Vertices.Count; i++)
                    len += _Vertices[i - 1].Distance(_Vertices[i]);
                return len;
            }
        }
    }

    /// <summary>
    /// A closed line used as a polygon ring.
    /// </summary>
    public class LinearRing : LineString
    {
        public LinearRing()
        {
        }

        public LinearRing(IEnumerable<Point> vertices)
            : base(vertices)
        {
        }

        /// <summary>
        /// Signed shoelace area: positive when the vertices run counter-clockwise.
        /// </summary>
        internal double SignedArea()
        {
            IList<Point> v = Vertices;
            double sum = 0;
            for (int i = 0; i < v.Count; i++)
            {
                Point a = v[i], b = v[(i + 1) % v.Count];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum / 2.0;
        }

        public double Area
        {
            get { return Math.Abs(SignedArea()); }
        }

        public bool IsCCW()
        {
            return SignedArea() > 0;
        }

        /// <summary>
        /// Even-odd test of whether the point lies inside the ring.
        /// </summary>
        public bool IsPointWithin(Point p)
        {
            IList<Point> v = Vertices;
            bool inside = false;
            for (int i = 0, j = v.Count - 1; i < v.Count; j = i++)
            {
                if (((v[i].Y > p.Y) != (v[j].Y > p.Y)) &&
                    (p.X < (v[j].X - v[i].X) * (p.Y - v[i].Y) / (v[j].Y - v[i].Y) + v[i].X))
                    inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>
    /// An exterior ring with optional holes.
    /// </summary>
    public class Polygon : Geometry
    {
        private LinearRing _ExteriorRing;
        private IList<LinearRing> _InteriorRings;

        public Polygon()
            : this(new LinearRing())
        {
        }

        public Polygon(LinearRing exteriorRing)
            : this(exteriorRing, new List<LinearRing>())
        {
        }

        public Polygon(LinearRing exteriorRing, IList<LinearRing> interiorRings)
        {
            _ExteriorRing = exteriorRing ?? new LinearRing();
            _InteriorRings = interiorRings ?? new List<LinearRing>();
        }

        public LinearRing ExteriorRing
        {
            get { return _ExteriorRing; }
            set { _ExteriorRing = value ?? new LinearRing(); }
        }

        public IList<LinearRing> InteriorRings
        {
            get { return _InteriorRings; }
            set { _InteriorRings = value ?? new List<LinearRing>(); }
        }

        public int NumInteriorRing
        {
            get { return _InteriorRings.Count; }
        }

        public override GeometryType2 GeometryType
        {
            get { return GeometryType2.Polygon; }
        }

        internal override IEnumerable<Point> AllPoints()
        {
            foreach (Point p in _ExteriorRing.Vertices)
                yield return p;
            foreach (LinearRing r in _InteriorRings)
                foreach (Point p in r.Vertices)
                    yield return p;
        }

        public override BoundingBox GetBoundingBox()
        {
            return _ExteriorRing.GetBoundingBox();
        }

        public double Area
        {
            get
            {
                double a = _ExteriorRing.Area;
                foreach (LinearRing r in _InteriorRings)
                    a -= r.Area;
                return a;
            }
        }

        /// <summary>
        /// True when the point is inside the exterior ring and in none of the holes.
        /// </summary>
        public bool IsPointWithin(Point p)
        {
            if (!_ExteriorRing.IsPointWithin(p))
                return false;
            foreach (LinearRing r in _InteriorRings)
                if (r.IsPointWithin(p))
                    return false;
            return true;
        }

        /// <summary>
        /// Area-weighted centre of the exterior ring (vertex average for a degenerate ring).
        /// </summary>
        public Point Centroid
        {
            get
            {
                IList<Point> v = _ExteriorRing.Vertices;
                if (v.Count == 0)
                    return null;
                double a = 0, cx = 0, cy = 0;
                for (int i = 0; i < v.Count; i++)
                {
                    Point p0 = v[i], p1 = v[(i + 1) % v.Count];
                    double f = p0.X * p1.Y - p1.X * p0.Y;
                    a += f;
                    cx += (p0.X + p1.X) * f;
                    cy += (p0.Y + p1.Y) * f;
                }
                if (Math.Abs(a) < 1e-300)
                {
                    double sx = 0, sy = 0;
                    foreach (Point p in v) { sx += p.X; sy += p.Y; }
                    return new Point(sx / v.Count, sy / v.Count);
                }
                return new Point(cx / (3 * a), cy / (3 * a));
            }
        }
    }

    /// <summary>
    /// Any mix of geometries; enumerating it yields its parts.
    /// </summary>
    public class GeometryCollection : Geometry, IEnumerable<Geometry>
    {
        private IList<Geometry> _Geometries;

        public GeometryCollection()
        {
            _Geometries = new List<Geometry>();
        }

        /// <summary>
        /// The parts. For the typed collections (MultiPoint, MultiLineString, MultiPolygon) this
        /// is a copy of their typed list, so they are edited through Points, LineStrings or
        /// Polygons.
        /// </summary>
        public virtual IList<Geometry> Collection
        {
            get { return _Geometries; }
            set { _Geometries = value ?? new List<Geometry>(); }
        }

        public override GeometryType2 GeometryType
        {
            get { return GeometryType2.GeometryCollection; }
        }

        internal override IEnumerable<Point> AllPoints()
        {
            foreach (Geometry g in this)
                if (g != null)
                    foreach (Point p in g.AllPoints())
                        yield return p;
        }

        public override void ResetBounding()
        {
            foreach (Geometry g in this)
                if (g != null)
                    g.ResetBounding();
        }

        public virtual IEnumerator<Geometry> GetEnumerator()
        {
            return _Geometries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MultiPoint : GeometryCollection
    {
        private IList<Point> _Points = new List<Point>();

        public MultiPoint()
        {
        }

        public MultiPoint(IEnumerable<double[]> points)
        {
            foreach (double[] p in points)
                _Points.Add(new Point(p[0], p[1]));
        }

        public IList<Point> Points
        {
            get { return _Points; }
            set { _Points = value ?? new List<Point>(); }
        }

        public override IList<Geometry> Collection
        {
            get { return new List<Geometry>(_Points); }
            set { _Points = ToTyped<Point>(value); }
        }

        public override GeometryType2 GeometryType
        {
            get { return GeometryType2.MultiPoint; }
        }

        public override IEnumerator<Geometry> GetEnumerator()
        {
            foreach (Point p in _Points)
                yield return p;
        }

        internal static IList<T> ToTyped<T>(IList<Geometry> parts) where T : Geometry
        {
            List<T> res = new List<T>();
            if (parts != null)
                foreach (Geometry g in parts)
                    res.Add((T)g);
            return res;
        }
    }

    public class MultiLineString : GeometryCollection
    {
        private IList<LineString> _LineStrings = new List<LineString>();

        public MultiLineString()
        {
        }

        public IList<LineString> LineStrings
        {
            get { return _LineStrings; }
            set { _LineStrings = value ?? new List<LineString>(); }
        }

        public override IList<Geometry> Collection
        {
            get { return new List<Geometry>(_LineStrings); }
            set { _LineStrings = MultiPoint.ToTyped<LineString>(value); }
        }

        public new LineString this[int index]
        {
            get { return _LineStrings[index]; }
        }

        public override GeometryType2 GeometryType
        {
            get { return GeometryType2.MultiLineString; }
        }

        public override IEnumerator<Geometry> GetEnumerator()
        {
            foreach (LineString l in _LineStrings)
                yield return l;
        }
    }

    public class MultiPolygon : GeometryCollection
    {
        private IList<Polygon> _Polygons = new List<Polygon>();

        public MultiPolygon()
        {
        }

        public IList<Polygon> Polygons
        {
            get { return _Polygons; }
            set { _Polygons = value ?? new List<Polygon>(); }
        }

        public override IList<Geometry> Collection
        {
            get { return new List<Geometry>(_Polygons); }
            set { _Polygons = MultiPoint.ToTyped<Polygon>(value); }
        }

        public override GeometryType2 GeometryType
        {
            get { return GeometryType2.MultiPolygon; }
        }

        public override IEnumerator<Geometry> GetEnumerator()
        {
            foreach (Polygon p in _Polygons)
                yield return p;
        }
    }
}
