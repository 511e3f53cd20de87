// Replacement for SharpMap, written from this project's calls: the data-provider contracts the project's providers implement, and the shapefile type codes.
using System.Collections.ObjectModel;
using SharpMap.Data;
using SharpMap.Geometries;

namespace SharpMap.Data.Providers
{
    /// <summary>
    /// A source of features (shapefile, database table). The layers and renderers query it by box.
    /// </summary>
    public interface IProvider
    {
        Collection<long> GetObjectIDsInView(BoundingBox bbox);
        Geometry GetGeometryByID(long oid);
        /// <summary>
        /// Adds to ds one table with the features whose geometry meets the box.
        /// </summary>
        void ExecuteIntersectionQuery(BoundingBox box, FeatureDataSet ds);
        FeatureDataRow GetFeature(long RowID);
        BoundingBox GetExtents();
        void Open();
        void Close();
        bool IsOpen { get; }
        int SRID { get; set; }
    }

    /// <summary>
    /// Marks a provider with streaming reads of its own (FastExecuteIntersectionQuery, FastRead,
    /// FastCloseQuery), which the project calls on the provider itself.
    /// </summary>
    public interface IFastProvider
    {
    }

    /// <summary>
    /// Shape types as stored in the shapefile header (the values are the file codes).
    /// </summary>
    public enum ShapeType
    {
        Null = 0,
        Point = 1,
        PolyLine = 3,
        Arc = 3,
        Polygon = 5,
        MultiPoint = 8,
        PointZ = 11,
        ArcZ = 13,
        PolygonZ = 15,
        MultiPointZ = 18,
        PointM = 21,
        ArcM = 23,
        PolygonM = 25,
        MultiPointM = 28
    }
}
