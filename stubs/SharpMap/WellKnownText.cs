// Replacement for SharpMap, written from this project's calls: reading and writing geometries as well-known text, and the WKT coordinate-system reader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SharpMap.CoordinateSystems;
using SharpMap.Geometries;

namespace SharpMap.Converters.WellKnownText
{
    /// <summary>
    /// Writes OGC WKT, e.g. "POLYGON ((0 0, 10 0, 10 10, 0 0))", with invariant-culture numbers.
    /// </summary>
    public class GeometryToWKT
    {
        public static string Write(Geometry g)
        {
            StringBuilder sb = new StringBuilder();
            Append(sb, g);
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, Geometry g)
        {
            if (g is Point)
            {
                sb.Append("POINT (");
                AppendPoint(sb, (Point)g);
                sb.Append(')');
            }
            else if (g is LineString)
            {
                sb.Append("LINESTRING ");
                AppendPoints(sb, ((LineString)g).Vertices);
            }
            else if (g is Polygon)
            {
                sb.Append("POLYGON ");
                AppendPolygon(sb, (Polygon)g);
            }
            else if (g is MultiPoint)
            {
                sb.Append("MULTIPOINT ");
                AppendPoints(sb, ((MultiPoint)g).Points);
            }
            else if (g is MultiLineString)
            {
                sb.Append("MULTILINESTRING ");
                IList<LineString> lines = ((MultiLineString)g).LineStrings;
                if (lines.Count == 0)
                    sb.Append("EMPTY");
                else
                {
                    sb.Append('(');
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (i > 0) sb.Append(", ");
                        AppendPoints(sb, lines[i].Vertices);
                    }
                    sb.Append(')');
                }
            }
            else if (g is MultiPolygon)
            {
                sb.Append("MULTIPOLYGON ");
                IList<Polygon> polys = ((MultiPolygon)g).Polygons;
                if (polys.Count == 0)
                    sb.Append("EMPTY");
                else
                {
                    sb.Append('(');
                    for (int i = 0; i < polys.Count; i++)
                    {
                        if (i > 0) sb.Append(", ");
                        AppendPolygon(sb, polys[i]);
                    }
                    sb.Append(')');
                }
            }
            else if (g is GeometryCollection)
            {
                sb.Append("GEOMETRYCOLLECTION ");
                IList<Geometry> parts = ((GeometryCollection)g).Collection;
                if (parts.Count == 0)
                    sb.Append("EMPTY");
                else
                {
                    sb.Append('(');
                    for (int i = 0; i < parts.Count; i++)
                    {
                        if (i > 0) sb.Append(", ");
                        Append(sb, parts[i]);
                    }
                    sb.Append(')');
                }
            }
            else
                throw new ArgumentException("Geometry type not supported: " + (g == null ? "null" : g.GetType().Name));
        }

        private static void AppendPoint(StringBuilder sb, Point p)
        {
            sb.Append(p.X.ToString("R", CultureInfo.InvariantCulture));
            sb.Append(' ');
            sb.Append(p.Y.ToString("R", CultureInfo.InvariantCulture));
        }

        private static void AppendPoints(StringBuilder sb, IList<Point> points)
        {
            if (points.Count == 0)
            {
                sb.Append("EMPTY");
                return;
            }
            sb.Append('(');
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                AppendPoint(sb, points[i]);
            }
            sb.Append(')');
        }

        private static void AppendPolygon(StringBuilder sb, Polygon p)
        {
            if (p.ExteriorRing.Vertices.Count == 0)
            {
                sb.Append("EMPTY");
                return;
            }
            sb.Append('(');
            AppendPoints(sb, p.ExteriorRing.Vertices);
            foreach (LinearRing r in p.InteriorRings)
            {
                sb.Append(", ");
                AppendPoints(sb, r.Vertices);
            }
            sb.Append(')');
        }
    }

    /// <summary>
    /// Reads OGC WKT (also PostGIS EWKT with a leading "SRID=n;", and Z/M/ZM coordinates, of which
    /// only X and Y are kept). Multipoints are read with or without parentheses around each point.
    /// </summary>
    public class GeometryFromWKT
    {
        private readonly string _Text;
        private int _Pos;

        private GeometryFromWKT(string text)
        {
            _Text = text;
        }

        public static Geometry Parse(string wkt)
        {
            if (wkt == null)
                throw new ArgumentNullException("wkt");
            string text = wkt.Trim();
            // This stub drops a leading PostGIS "SRID=n;" prefix. SharpMap's WKT reader takes the
            // first word as the geometry type, so it fails on EWKT text.
            if (text.StartsWith("SRID=", StringComparison.OrdinalIgnoreCase))
            {
                int semi = text.IndexOf(';');
                if (semi < 0)
                    throw new FormatException("Invalid EWKT: " + wkt);
                text = text.Substring(semi + 1);
            }
            GeometryFromWKT reader = new GeometryFromWKT(text);
            Geometry g = reader.ReadGeometry();
            reader.SkipSpaces();
            if (reader._Pos < text.Length)
                throw new FormatException("Unexpected text after geometry at " + reader._Pos + ": " + wkt);
            return g;
        }

        private void SkipSpaces()
        {
            while (_Pos < _Text.Length && char.IsWhiteSpace(_Text[_Pos]))
                _Pos++;
        }

        private string ReadWord()
        {
            SkipSpaces();
            int start = _Pos;
            while (_Pos < _Text.Length && char.IsLetter(_Text[_Pos]))
                _Pos++;
            return _Text.Substring(start, _Pos - start).ToUpperInvariant();
        }

        private char Peek()
        {
            SkipSpaces();
            return _Pos < _Text.Length ? _Text[_Pos] : '\0';
        }

        private void Expect(char c)
        {
            if (Peek() != c)
                throw new FormatException("Expected '" + c + "' at position " + _Pos + " in WKT");
            _Pos++;
        }

        /// <summary>
        /// Reads the word EMPTY (returning true) or the opening parenthesis (returning false).
        /// </summary>
        private bool ReadOpenOrEmpty()
        {
            // Dimension tags such as Z, M or ZM may stand before the coordinates.
            string word = ReadWord();
            if (word == "Z" || word == "M" || word == "ZM")
                word = ReadWord();
            if (word == "EMPTY")
                return true;
            if (word.Length > 0)
                throw new FormatException("Unexpected word '" + word + "' in WKT");
            Expect('(');
            return false;
        }

        private Geometry ReadGeometry()
        {
            string type = ReadWord();
            switch (type)
            {
                case "POINT":
                    {
                        if (ReadOpenOrEmpty())
                            return new Point();
                        Point p = ReadPoint();
                        Expect(')');
                        return p;
                    }
                case "LINESTRING":
                    return new LineString(ReadPointList());
                case "LINEARRING":
                    return new LinearRing(ReadPointList());
                case "POLYGON":
                    return ReadPolygon();
                case "MULTIPOINT":
                    {
                        MultiPoint mp = new MultiPoint();
                        if (ReadOpenOrEmpty())
                            return mp;
                        do
                        {
                            if (Peek() == '(')
                            {
                                _Pos++;
                                mp.Points.Add(ReadPoint());
                                Expect(')');
                            }
                            else
                                mp.Points.Add(ReadPoint());
                        } while (ReadComma());
                        Expect(')');
                        return mp;
                    }
                case "MULTILINESTRING":
                    {
                        MultiLineString ml = new MultiLineString();
                        if (ReadOpenOrEmpty())
                            return ml;
                        do
                        {
                            ml.LineStrings.Add(new LineString(ReadPointList()));
                        } while (ReadComma());
                        Expect(')');
                        return ml;
                    }
                case "MULTIPOLYGON":
                    {
                        MultiPolygon mpol = new MultiPolygon();
                        if (ReadOpenOrEmpty())
                            return mpol;
                        do
                        {
                            mpol.Polygons.Add(ReadPolygon());
                        } while (ReadComma());
                        Expect(')');
                        return mpol;
                    }
                case "GEOMETRYCOLLECTION":
                    {
                        GeometryCollection gc = new GeometryCollection();
                        if (ReadOpenOrEmpty())
                            return gc;
                        do
                        {
                            gc.Collection.Add(ReadGeometry());
                        } while (ReadComma());
                        Expect(')');
                        return gc;
                    }
                default:
                    throw new FormatException("Geometry type '" + type + "' not supported in WKT");
            }
        }

        private bool ReadComma()
        {
            if (Peek() == ',')
            {
                _Pos++;
                return true;
            }
            return false;
        }

        private double ReadNumber()
        {
            SkipSpaces();
            int start = _Pos;
            while (_Pos < _Text.Length && (char.IsDigit(_Text[_Pos]) || "+-.eE".IndexOf(_Text[_Pos]) >= 0))
                _Pos++;
            string s = _Text.Substring(start, _Pos - start);
            double d;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                // PostGIS and SQL Server may write NaN or NULL for a missing ordinate.
                string word = ReadWord();
                if (s.Length == 0 && (word == "NAN" || word == "NULL"))
                    return double.NaN;
                throw new FormatException("Invalid number '" + s + word + "' in WKT");
            }
            return d;
        }

        /// <summary>
        /// Reads "x y [z [m]]" and keeps x and y.
        /// </summary>
        private Point ReadPoint()
        {
            double x = ReadNumber();
            double y = ReadNumber();
            char c;
            while ((c = Peek()) != ',' && c != ')' && c != '\0')
                ReadNumber();
            return new Point(x, y);
        }

        private List<Point> ReadPointList()
        {
            List<Point> pts = new List<Point>();
            if (ReadOpenOrEmpty())
                return pts;
            do
            {
                pts.Add(ReadPoint());
            } while (ReadComma());
            Expect(')');
            return pts;
        }

        private Polygon ReadPolygon()
        {
            Polygon p = new Polygon();
            if (ReadOpenOrEmpty())
                return p;
            bool first = true;
            do
            {
                LinearRing ring = new LinearRing(ReadPointList());
                if (first)
                    p.ExteriorRing = ring;
                else
                    p.InteriorRings.Add(ring);
                first = false;
            } while (ReadComma());
            Expect(')');
            return p;
        }
    }

    /// <summary>
    /// Reads a coordinate system from its WKT (the text of a .prj file); returns an
    /// ICoordinateSystem.
    /// </summary>
    public class CoordinateSystemWktReader
    {
        public static object Parse(string wkt)
        {
            return new CoordinateSystemFactory().CreateFromWkt(wkt);
        }
    }
}
