// Replacement for NetTopologySuite 1.x, written from this project's calls: Coordinate (x, y).
using GeoAPI.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    /// <summary>
    /// A planar coordinate.
    /// </summary>
    public class Coordinate : ICoordinate
    {
        /// <summary>
        /// Only X and Y are kept. NetTopologySuite's Coordinate also carries a Z ordinate, which
        /// this stub lacks.
        /// </summary>
        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        internal static global::NetTopologySuite.Geometries.Coordinate ToNts(ICoordinate c)
        {
            return new global::NetTopologySuite.Geometries.Coordinate(c.X, c.Y);
        }

        internal static global::NetTopologySuite.Geometries.Coordinate[] ToNts(Coordinate[] coordinates)
        {
            var result = new global::NetTopologySuite.Geometries.Coordinate[coordinates.Length];
            for (int i = 0; i < coordinates.Length; i++)
            {
                result[i] = ToNts(coordinates[i]);
            }
            return result;
        }

        internal static Coordinate[] FromNts(global::NetTopologySuite.Geometries.Coordinate[] coordinates)
        {
            var result = new Coordinate[coordinates.Length];
            for (int i = 0; i < coordinates.Length; i++)
            {
                result[i] = new Coordinate(coordinates[i].X, coordinates[i].Y);
            }
            return result;
        }
    }
}
