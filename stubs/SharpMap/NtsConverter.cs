// Replacement for SharpMap, written from this project's calls: conversion between these geometries and the NetTopologySuite-1.x-named ones of stubs/NetTopologySuite1.
using System;
using System.Collections.Generic;
using SharpMap.Geometries;
using NtsGeom = GisSharpBlog.NetTopologySuite.Geometries;

namespace SharpMap.Converters.NTS
{
    public class GeometryConverter
    {
        /// <summary>
        /// The same geometry as an NTS one built with the factory. Degenerate lines and rings
        /// (too few vertices for NTS) get their last vertex repeated so they can still be built.
        /// </summary>
        public static NtsGeom.Geometry ToNTSGeometry(Geometry geometry, NtsGeom.GeometryFactory factory)
        {
            if (geometry == null)
                return null;
            if (factory == null)
                factory = new NtsGeom.GeometryFactory();
            if (geometry is Point)
            {
                Point p = (Point)geometry;
                return factory.CreatePoint(new NtsGeom.Coordinate(p.X, p.Y));
            }
            if (geometry is LinearRing)
                return ToRing((LinearRing)geometry, factory);
            if (geometry is LineString)
                return ToLine((LineString)geometry, factory);
            if (geometry is Polygon)
                return ToPolygon((Polygon)geometry, factory);
            if (geometry is MultiPoint)
            {
                List<NtsGeom.Point> pts = new List<NtsGeom.Point>();
                foreach (Point p in ((MultiPoint)geometry).Points)
                    pts.Add(factory.CreatePoint(new NtsGeom.Coordinate(p.X, p.Y)));
                return factory.CreateMultiPoint(pts.ToArray());
            }
            if (geometry is MultiLineString)
            {
                List<NtsGeom.LineString> lines = new List<NtsGeom.LineString>();
                foreach (LineString l in ((MultiLineString)geometry).LineStrings)
                    lines.Add(ToLine(l, factory));
                return factory.CreateMultiLineString(lines.ToArray());
            }
            if (geometry is MultiPolygon)
            {
                List<NtsGeom.Polygon> polys = new List<NtsGeom.Polygon>();
                foreach (Polygon p in ((MultiPolygon)geometry).Polygons)
                    polys.Add(ToPolygon(p, factory));
                return factory.CreateMultiPolygon(polys.ToArray());
            }
            if (geometry is GeometryCollection)
            {
                List<NtsGeom.Geometry> parts = new List<NtsGeom.Geometry>();
                foreach (Geometry g in (GeometryCollection)geometry)
                    parts.Add(ToNTSGeometry(g, factory));
                return factory.CreateGeometryCollection(parts.ToArray());
            }
            throw new ArgumentException("Geometry type not supported: " + geometry.GetType().Name);
        }

        private static NtsGeom.Coordinate[] ToCoordinates(IList<Point> vertices, int minCount)
        {
            List<NtsGeom.Coordinate> res = new List<NtsGeom.Coordinate>();
            foreach (Point p in vertices)
                res.Add(new NtsGeom.Coordinate(p.X, p.Y));
            // Real SharpMap passes the vertices to NTS unchanged, and NTS throws on a line with
            // exactly one vertex. Here a single vertex is repeated up to minCount, so (3,4)
            // becomes (3,4),(3,4). An empty list stays empty.
            while (res.Count > 0 && res.Count < minCount)
                res.Add(new NtsGeom.Coordinate(res[res.Count - 1].X, res[res.Count - 1].Y));
            return res.ToArray();
        }

        private static NtsGeom.LineString ToLine(LineString line, NtsGeom.GeometryFactory factory)
        {
            return factory.CreateLineString(ToCoordinates(line.Vertices, 2));
        }

        private static NtsGeom.LinearRing ToRing(LineString ring, NtsGeom.GeometryFactory factory)
        {
            List<Point> v = new List<Point>(ring.Vertices);
            // Real SharpMap copies ring vertices unchanged, and NTS rejects a ring that is not
            // closed or has fewer than four positions. Here the ring is closed first, then padded
            // before its closing vertex. For example, A,B becomes A,B,A and then A,B,B,A.
            if (v.Count > 0 && !v[0].Equals(v[v.Count - 1]))
                v.Add(v[0]);
            // A closed ring needs four positions: repeat the last open vertex before closing it.
            while (v.Count > 0 && v.Count < 4)
                v.Insert(v.Count - 1, v[v.Count - 2 < 0 ? 0 : v.Count - 2]);
            return factory.CreateLinearRing(ToCoordinates(v, 0));
        }

        private static NtsGeom.Polygon ToPolygon(Polygon p, NtsGeom.GeometryFactory factory)
        {
            List<NtsGeom.LinearRing> holes = new List<NtsGeom.LinearRing>();
            foreach (LinearRing r in p.InteriorRings)
                holes.Add(ToRing(r, factory));
            return factory.CreatePolygon(ToRing(p.ExteriorRing, factory), holes.ToArray());
        }

        /// <summary>
        /// The same geometry as one of these classes (Point, LineString, LinearRing, Polygon,
        /// the three multi-geometries or GeometryCollection).
        /// </summary>
        public static Geometry ToSharpMapGeometry(NtsGeom.Geometry geometry)
        {
            if (geometry == null)
                return null;
            if (geometry is NtsGeom.Point)
            {
                NtsGeom.Point p = (NtsGeom.Point)geometry;
                return geometry.IsEmpty ? new Point() : new Point(p.X, p.Y);
            }
            if (geometry is NtsGeom.LinearRing)
                return new LinearRing(ToPoints(((NtsGeom.LinearRing)geometry).Coordinates));
            if (geometry is NtsGeom.LineString)
                return new LineString(ToPoints(((NtsGeom.LineString)geometry).Coordinates));
            if (geometry is NtsGeom.Polygon)
                return ToPolygon((NtsGeom.Polygon)geometry);
            if (geometry is NtsGeom.MultiPoint)
            {
                MultiPoint mp = new MultiPoint();
                foreach (NtsGeom.Geometry g in ((NtsGeom.MultiPoint)geometry).Geometries)
                    mp.Points.Add((Point)ToSharpMapGeometry(g));
                return mp;
            }
            if (geometry is NtsGeom.MultiLineString)
            {
                MultiLineString ml = new MultiLineString();
                foreach (NtsGeom.Geometry g in ((NtsGeom.MultiLineString)geometry).Geometries)
                    ml.LineStrings.Add((LineString)ToSharpMapGeometry(g));
                return ml;
            }
            if (geometry is NtsGeom.MultiPolygon)
            {
                MultiPolygon mpol = new MultiPolygon();
                foreach (NtsGeom.Geometry g in ((NtsGeom.MultiPolygon)geometry).Geometries)
                    mpol.Polygons.Add((Polygon)ToSharpMapGeometry(g));
                return mpol;
            }
            if (geometry is NtsGeom.GeometryCollection)
            {
                GeometryCollection gc = new GeometryCollection();
                foreach (NtsGeom.Geometry g in ((NtsGeom.GeometryCollection)geometry).Geometries)
                    gc.Collection.Add(ToSharpMapGeometry(g));
                return gc;
            }
            throw new ArgumentException("Geometry type not supported: " + geometry.GetType().Name);
        }

        private static List<Point> ToPoints(NtsGeom.Coordinate[] coords)
        {
            List<Point> res = new List<Point>(coords.Length);
            foreach (NtsGeom.Coordinate c in coords)
                res.Add(new Point(c.X, c.Y));
            return res;
        }

        private static Polygon ToPolygon(NtsGeom.Polygon p)
        {
            if (p.IsEmpty)
                return new Polygon();
            Polygon res = new Polygon(new LinearRing(ToPoints(p.ExteriorRing.Coordinates)));
            foreach (NtsGeom.LinearRing r in p.InteriorRings)
                res.InteriorRings.Add(new LinearRing(ToPoints(r.Coordinates)));
            return res;
        }
    }
}
