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
        Collection<Geometry> GetGeometriesInView(BoundingBox bbox);
        Collection<long> GetObjectIDsInView(BoundingBox bbox);
        Geometry GetGeometryByID(long oid);
        void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds);
        /// <summary>
        /// Adds to ds one table with the features whose geometry meets the box.
        /// </summary>
        void ExecuteIntersectionQuery(BoundingBox box, FeatureDataSet ds);
        int GetFeatureCount();
        FeatureDataRow GetFeature(long RowID);
        BoundingBox GetExtents();
        string ConnectionID { get; }
        void Open();
        void Close();
        bool IsOpen { get; }
        int SRID { get; set; }
    }

    /// <summary>
    /// Streaming reads: FastExecuteIntersectionQuery opens a cursor, FastRead fills one row of
    /// the provider's own table layout per call until it returns false, FastCloseQuery ends it.
    /// </summary>
    public interface IFastProvider
    {
        bool FastRead(FeatureDataRow fdr);
        bool FastExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox);
        bool FastCloseQuery();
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
