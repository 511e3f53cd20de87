using System;
using System.Collections.Generic;
using SharpMap.Data.Providers;
using SharpMap.CoordinateSystems;
using Parser;
using SharpMap.Data;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Interface para todos os providers de dados 
    /// </summary>
    public interface IVSProvider : IProvider, IDisposable
    {
        /// <summary>
        /// LayerInfo and Layer link the provider back to its description and to the layer drawing
        /// it.
        /// </summary>
        IVSLayerInfo LayerInfo { get; set; }
        void CarregaLookupSQL(Parser.CampoInfo cp);
        IVSVectorLayer Layer { get; set; }  
        /// <summary>
        /// Extra filter applied when the provider serves a query.
        /// </summary>
        string DefinitionQuery { get; set; }            // para aplicar a query quando estiver numa query
        string ColunaOID {get;set;}                     // Coluna do OID
        /// <summary>
        /// Name;Orgname;DriverOrConString
        /// </summary>
        string Caminho { get; }                       // Caminho da BD, ficheiro, directoria o que seja
        /// <summary>
        /// Returns the column layout of the table behind this provider.
        /// </summary>
        TabelaInfo GetTabelaInfo();
        /// <summary>
        /// Runs a select with a where clause plus any trailing clause text, such as ordering.
        /// </summary>
        FeatureDataSet ExecuteSelect(string whereClause, string resto);
        /// <summary>
        /// Character used to quote string literals in queries built for this provider.
        /// </summary>
        char CaracterString { get; }
        OSGeo.OGR.wkbGeometryType TipoGeometria { get; }
        ICoordinateSystem CoordinateSystem { get; }
        void CopiaRow(FeatureDataRow newRow,FeatureDataRow oldRow);
        /// <summary>
        /// When true, the feature cache is kept limited; LimpaCache empties it.
        /// </summary>
        bool LimitarCache { get; set; }
        void LimpaCache();
        /// <summary>
        /// Restricts the features returned to the given feature ids.
        /// </summary>
        void SetFeatureIDFilter(List<int> filtro);
        string DriverName { get; }
        FeatureCacheItem GetCacheItem(long OID);
        FeatureDataTable GetNewTable();
    }
}
