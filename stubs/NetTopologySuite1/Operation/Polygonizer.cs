// Replacement for NetTopologySuite 1.x, written from this project's calls: Polygonizer over NetTopologySuite 2.x.
using System.Collections.Generic;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;

namespace GisSharpBlog.NetTopologySuite.Operation.Polygonize
{
    /// <summary>
    /// Builds the polygons enclosed by noded linework (for example a cutting line unioned with
    /// a polygon's boundary).
    /// </summary>
    public class Polygonizer
    {
        private readonly global::NetTopologySuite.Operation.Polygonize.Polygonizer polygonizer =
            new global::NetTopologySuite.Operation.Polygonize.Polygonizer();

        private List<IGeometry> polygons;

        /// <summary>
        /// Adds the lines of a geometry (of any kind) to the linework.
        /// </summary>
        public void Add(IGeometry g)
        {
            polygonizer.Add(Geometry.Unwrap(g));
            polygons = null;
        }

        /// <summary>
        /// The polygons formed by the linework added so far (each a Polygon).
        /// </summary>
        public IList<IGeometry> Polygons
        {
            get
            {
                if (polygons == null)
                {
                    polygons = new List<IGeometry>();
                    foreach (global::NetTopologySuite.Geometries.Geometry polygon in polygonizer.GetPolygons())
                    {
                        polygons.Add(Geometry.Wrap(polygon));
                    }
                }
                return polygons;
            }
        }
    }
}
