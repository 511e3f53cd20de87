/*
 * Declares a disposable SharpMap provider with its own query calls: a bounding-box intersection
 * query, a read that fills a FeatureDataRow and hands back geometry as WKB bytes, and a close.
 */
using System;
using SharpMap.Data.Providers;
using SharpMap.Data;
using SharpMap.Geometries;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Interface para providers que usam IOpenDataSource
    /// </summary>
    public interface IOpenDataSourceProvider : IProvider, IDisposable
    {
        string GeometryColumn { get; }
        string ColunaOID { get; }
        bool ODSRead(FeatureDataRow dr, out byte[] wkb);
        bool ODSExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox);
        bool ODSCloseQuery();
        string GetPRJstr();
    }
}
