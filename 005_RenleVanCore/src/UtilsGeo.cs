using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharpMap;
using SharpMap.Data.Providers;
using SharpMap.Geometries;

using SharpMap.Converters.WellKnownText;
using SharpMap.CoordinateSystems;
using SharpMap.Converters.NTS;

namespace RenleVan.Core
{
    public class UtilsGeo
    {
        /// <summary>
        /// One shared factory converts every geometry to NTS in this class.
        /// </summary>
        public static GisSharpBlog.NetTopologySuite.Geometries.GeometryFactory gFact = new GisSharpBlog.NetTopologySuite.Geometries.GeometryFactory();

        /// <summary>
        /// Valida se a geometria é compativel com o tipo de geometria
        /// </summary>
        /// <param name="g1">geometria em questao</param>
        /// <param name="tipo">tipo de geometria pretendido</param>
        public static bool GeometriaCompativel(Geometry g1, GeometryType2 tipo)
        {
            if (g1 == null)
                return false;
            switch(g1.GeometryType)
            {
                case GeometryType2.LineString: if (tipo == GeometryType2.LineString || tipo == GeometryType2.MultiLineString) return true;
                    break;
                case GeometryType2.Polygon: if (tipo == GeometryType2.MultiPolygon || tipo == GeometryType2.Polygon) return true;
                    break;
                case GeometryType2.Point: if (tipo == GeometryType2.Point || tipo == GeometryType2.MultiPoint) return true;
                    break;
                default: return false;
            }
            return false;
        }

        /// <summary>
        /// Valida se a geometria é compativel para inserção num layer
        /// </summary>
        /// <param name="g1">geometria em questao</param>
        /// <param name="g2">geometria do layer</param>
        public static bool GeometriaCompativel(Geometry g1, Geometry g2)
        {
            // A null layer geometry gives false. A null g1 is handled by the overload it calls.
            if (g2 == null)
                return false;
            return GeometriaCompativel(g1, g2.GeometryType);
        }

        /// <summary>
        /// Keeps only the direct Polygon members of a collection and drops every other kind.
        /// Returns null when the input is not a collection or contains no polygons.
        /// </summary>
        public static MultiPolygon geometryCollectionToMultiPolygon(Geometry geom)
        {
            MultiPolygon nGeom = null;
            if (geom is GeometryCollection)
            {
                GeometryCollection gc = geom as GeometryCollection;
                foreach (Geometry g in gc.Collection)
                {
                    if (g is Polygon)
                    {
                        if (nGeom == null)
                            nGeom = new MultiPolygon();
                        nGeom.Polygons.Add(g as Polygon);
                    }
                }

            }
            return nGeom;
        }

        /// <summary>
        /// Matching works by substring on tipoGeom, so "MultiPolygon" also matches the polygon
        /// types. Both single and multi OGR types are accepted for each family.
        /// </summary>
        public static bool GeometriaCompativelOGR(OSGeo.OGR.wkbGeometryType g1, string tipoGeom)
        {
            switch (g1)
            {
                case OSGeo.OGR.wkbGeometryType.wkbMultiPoint: case OSGeo.OGR.wkbGeometryType.wkbPoint:
                    if (tipoGeom.Contains("Point"))
                        return true;
                    break;
                case OSGeo.OGR.wkbGeometryType.wkbPolygon: case OSGeo.OGR.wkbGeometryType.wkbMultiPolygon:
                    if (tipoGeom.Contains("Polygon"))
                        return true;
                    break;
                case OSGeo.OGR.wkbGeometryType.wkbLineString: case OSGeo.OGR.wkbGeometryType.wkbMultiLineString:
                    if (tipoGeom.Contains("LineString"))
                        return true;
                    break;

                default: return false;

            }
            return false;
        }

        /// <summary>
        /// Devolve os idx das geometrias que verdadeiramente intersectam, tendo em conta a tolerância
        /// </summary>
        /// <param name="sf">Object SharpMap Provider</param>
        /// <param name="isect">Geometria de teste</param>
        /// <param name="tolerancia">tolerancia em unidades do mapa</param>
        public static IList<long> TrueGeomsIntersectSorted(IProvider sf, Geometry isect, double tolerancia)
        {
            SortedList<double, long> lstRt = new SortedList<double, long>();
            double d;
            GisSharpBlog.NetTopologySuite.Geometries.Geometry nGeo = GeometryConverter.ToNTSGeometry(isect, gFact);
            // The search box is grown by the tolerance so that features just outside the test
            // geometry's envelope are still found.
            BoundingBox bb = isect.GetBoundingBox().Grow(tolerancia);
            Collection<long> collgeoms = sf.GetObjectIDsInView(bb);
            bool intersect;
            foreach (long geomidx in collgeoms)
            {
                
                Geometry geom = sf.GetGeometryByID(geomidx);
                // esta verificação é importante no caso de reprojecção no WMS
                // caso contrario é adquirida para grande parte do box onde apenas interessa parte
                if (geom != null && geom.GetBoundingBox().Intersects(bb))
                {
                    GisSharpBlog.NetTopologySuite.Geometries.Geometry g2 = GeometryConverter.ToNTSGeometry(geom, gFact);
                    //distancia entre as duas geometrias
                    d = g2.Distance(nGeo);
                    intersect = d < tolerancia;
                    if (intersect)
                    {
                        //prevent keys from been the same
                        while (lstRt.ContainsKey(d))
                            d+=0.0001;
                        lstRt.Add(d, geomidx);
                    }
                }
            }
            return lstRt.Values;
        }

        /// <summary>
        /// Shortest distance between the two geometries, in map units, computed in NTS.
        /// </summary>
        public static double Distance(Geometry g1, Geometry g2)
        {
            GisSharpBlog.NetTopologySuite.Geometries.Geometry nGeo1 = GeometryConverter.ToNTSGeometry(g1, gFact);
            GisSharpBlog.NetTopologySuite.Geometries.Geometry nGeo2 = GeometryConverter.ToNTSGeometry(g2, gFact);
            return nGeo1.Distance(nGeo2);
        }

        /// <summary>
        /// Devolve a geometria com um buffer da distancia pretendida
        /// </summary>
        public static Geometry Buffer(Geometry g1, double dist)
        {
            GisSharpBlog.NetTopologySuite.Geometries.Geometry g = GeometryConverter.ToNTSGeometry(g1, gFact);
            // A negative distance shrinks polygons, following NTS buffer rules.
            return GeometryConverter.ToSharpMapGeometry((GisSharpBlog.NetTopologySuite.Geometries.Geometry)g.Buffer(dist));
        }


        /// <summary>
        /// Two systems count as equal only if their WKT text is identical, so equivalent
        /// definitions written differently compare as unequal. A null on either side gives false.
        /// </summary>
        public static bool CoordinateSystemsEqual(ICoordinateSystem cs1, ICoordinateSystem cs2)
        {
            if (cs1 == null || cs2 == null)
                return false;
            return cs1.WKT == cs2.WKT;
        }
    }
}
