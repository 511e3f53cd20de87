using System.Collections.Generic;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Interface a implementar pelos provider que permitam representar uma layer basead em tabelas de db 
    /// TableSchema,TableName,PkColumnName,GeometryColumnName
    /// </summary>
    public interface IVSLayerInfo2 : IVSLayerInfo
    {
        /// <summary>
        /// Lists the tables reachable through ConnectionString, one IVSLayerInfo2 per table.
        /// </summary>
        List<IVSLayerInfo2> Listar();
        /// <summary>
        /// Must be set before Listar or CreateDataSource are used, as both depend on the
        /// connection.
        /// </summary>
        string ConnectionString { get; set; }
        string TableSchema { get; }
        string TableName { get; }
        string PkColumnName { get; }
        string GeometryColumnName { get; } // coluna com a geom. a mostrar
        /// <summary>
        /// Spatial reference id of the geometry column, as passed to Init.
        /// </summary>
        int SRID { get; }  
        /// <summary>
        /// Caminho da BD ( igual que ConnectionString )
        /// </summary>
        string Caminho { get; }                  // Caminho da BD
        /// <summary>
        /// Quando o objecto é criado interactivamente pelo utilizador (não inicializado a partir do ficheiro VSP)
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="layerName"></param>
        /// <param name="pkColumnName"></param>
        /// <param name="geometryColumnName"></param>
        /// <param name="SRID"></param>
        void Init(string schema, string layerName, string pkColumnName, string geometryColumnName,int SRID);
    }
}
