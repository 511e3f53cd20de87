// Replacement for SharpMap, written from this project's calls: reading and writing geometries as well-known binary.
using System;
using System.Collections.Generic;
using System.IO;
using SharpMap.Geometries;

namespace SharpMap.Converters.WellKnownBinary
{
    /// <summary>
    /// Writes OGC WKB in little-endian (NDR) byte order, two-dimensional.
    /// </summary>
    public class GeometryToWKB
    {
        public static byte[] Write(Geometry g)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                Write(w, g);
                w.Flush();
                return ms.ToArray();
            }
        }

        private static void Write(BinaryWriter w, Geometry g)
        {
            if (g == null)
                throw new ArgumentNullException("g");
            w.Write((byte)1);
            w.Write((uint)g.GeometryType);
            if (g is Point)
            {
                WritePoint(w, (Point)g);
            }
            else if (g is LineString)
            {
                WritePoints(w, ((LineString)g).Vertices);
            }
            else if (g is Polygon)
            {
                WritePolygon(w, (Polygon)g);
            }
            else if (g is GeometryCollection)
            {
                // MultiPoint, MultiLineString, MultiPolygon and GeometryCollection all write their
                // parts as complete WKB geometries.
                List<Geometry> parts = new List<Geometry>((GeometryCollection)g);
                w.Write((uint)parts.Count);
                foreach (Geometry part in parts)
                    Write(w, part);
            }
            else
                throw new ArgumentException("Geometry type not supported: " + g.GetType().Name);
        }

        private static void WritePoint(BinaryWriter w, Point p)
        {
            w.Write(p.X);
            w.Write(p.Y);
        }

        private static void WritePoints(BinaryWriter w, IList<Point> pts)
        {
            w.Write((uint)pts.Count);
            foreach (Point p in pts)
                WritePoint(w, p);
        }

        private static void WritePolygon(BinaryWriter w, Polygon p)
        {
            // A polygon with no exterior vertices is written here as zero rings. SharpMap writes
            // the ring count as one plus the interior rings in every case.
            if (p.ExteriorRing.Vertices.Count == 0)
            {
                w.Write((uint)0);
                return;
            }
            w.Write((uint)(1 + p.InteriorRings.Count));
            WritePoints(w, p.ExteriorRing.Vertices);
            foreach (LinearRing r in p.InteriorRings)
                WritePoints(w, r.Vertices);
        }
    }

    /// <summary>
    /// Reads OGC WKB in either byte order, including ISO (1000s) and PostGIS EWKB (flag bits, SRID)
    /// Z/M variants; only X and Y are kept.
    /// </summary>
    public class GeometryFromWKB
    {
        private readonly byte[] _Data;
        private int _Pos;

        private GeometryFromWKB(byte[] data)
        {
            _Data = data;
        }

        public static Geometry Parse(byte[] wkb)
        {
            if (wkb == null)
                throw new ArgumentNullException("wkb");
            return new GeometryFromWKB(wkb).ReadGeometry();
        }

        private uint ReadUInt32(bool little)
        {
            if (_Pos + 4 > _Data.Length)
                throw new FormatException("WKB ends too early");
            uint v = little
                ? (uint)(_Data[_Pos] | (_Data[_Pos + 1] << 8) | (_Data[_Pos + 2] << 16) | (_Data[_Pos + 3] << 24))
                : (uint)((_Data[_Pos] << 24) | (_Data[_Pos + 1] << 16) | (_Data[_Pos + 2] << 8) | _Data[_Pos + 3]);
            _Pos += 4;
            return v;
        }

        private double ReadDouble(bool little)
        {
            if (_Pos + 8 > _Data.Length)
                throw new FormatException("WKB ends too early");
            byte[] b = new byte[8];
            Array.Copy(_Data, _Pos, b, 0, 8);
            _Pos += 8;
            if (little != BitConverter.IsLittleEndian)
                Array.Reverse(b);
            return BitConverter.ToDouble(b, 0);
        }

        private Geometry ReadGeometry()
        {
            if (_Pos >= _Data.Length)
                throw new FormatException("WKB ends too early");
            // Any first byte other than 1 is read as big-endian here. SharpMap instead rejects a
            // byte-order value it does not recognise with an ArgumentException.
            bool little = _Data[_Pos++] == 1;
            uint type = ReadUInt32(little);
            int dims = 2;
            // This stub accepts EWKB Z, M and SRID flags and ISO 1000/2000/3000 type codes, and
            // keeps only X and Y. SharpMap's parser accepts only the plain type codes 1 to 7 and
            // throws on any other value.
            if ((type & 0x80000000) != 0) dims++;          // EWKB Z
            if ((type & 0x40000000) != 0) dims++;          // EWKB M
            if ((type & 0x20000000) != 0) ReadUInt32(little); // EWKB SRID
            type &= 0x0FFFFFFF;
            if (type >= 3000) { dims = 4; type -= 3000; }
            else if (type >= 2000) { dims = 3; type -= 2000; }
            else if (type >= 1000) { dims = 3; type -= 1000; }

            switch (type)
            {
                case 1:
                    return ReadPoint(little, dims);
                case 2:
                    return new LineString(ReadPoints(little, dims));
                case 3:
                    return ReadPolygon(little, dims);
                case 4:
                    {
                        MultiPoint mp = new MultiPoint();
                        uint n = ReadUInt32(little);
                        for (uint i = 0; i < n; i++)
                            mp.Points.Add((Point)ReadGeometry());
                        return mp;
                    }
                case 5:
                    {
                        MultiLineString ml = new MultiLineString();
                        uint n = ReadUInt32(little);
                        for (uint i = 0; i < n; i++)
                            ml.LineStrings.Add((LineString)ReadGeometry());
                        return ml;
                    }
                case 6:
                    {
                        MultiPolygon mpol = new MultiPolygon();
                        uint n = ReadUInt32(little);
                        for (uint i = 0; i < n; i++)
                            mpol.Polygons.Add((Polygon)ReadGeometry());
                        return mpol;
                    }
                case 7:
                    {
                        GeometryCollection gc = new GeometryCollection();
                        uint n = ReadUInt32(little);
                        for (uint i = 0; i < n; i++)
                            gc.Collection.Add(ReadGeometry());
                        return gc;
                    }
                default:
                    throw new FormatException("WKB geometry type " + type + " not supported");
            }
        }

        private Point ReadPoint(bool little, int dims)
        {
            double x = ReadDouble(little);
            double y = ReadDouble(little);
            for (int i = 2; i < dims; i++)
                ReadDouble(little);
            return new Point(x, y);
        }

        private List<Point> ReadPoints(bool little, int dims)
        {
            uint n = ReadUInt32(little);
            List<Point> pts = new List<Point>((int)Math.Min(n, 1 << 20));
            for (uint i = 0; i < n; i++)
                pts.Add(ReadPoint(little, dims));
            return pts;
        }

        private Polygon ReadPolygon(bool little, int dims)
        {
            Polygon p = new Polygon();
            uint rings = ReadUInt32(little);
            for (uint i = 0; i < rings; i++)
            {
                LinearRing r = new LinearRing(ReadPoints(little, dims));
                if (i == 0)
                    p.ExteriorRing = r;
                else
                    p.InteriorRings.Add(r);
            }
            return p;
        }
    }
}
