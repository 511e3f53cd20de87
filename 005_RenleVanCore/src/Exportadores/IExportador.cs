using RenleVan.Core.Layers;
using SharpMap.Geometries;

namespace RenleVan.Core.Exportadores
{
    /// <summary>
    /// Classe que representa um exportador, que tem de implementar alguns metodos e propriedades elementares tais como o nome do mesmo e as formas de seleccao do destino
    /// </summary>
    public interface IExportador
    {
        /// <summary>
        /// Nome do exportador (acrescentado depois do Exportador)
        /// </summary>
        string nome { get; }

        /// <summary>
        /// Lets the user choose the destination for an export. The return value describes that
        /// destination.
        /// </summary>
        IVSLayerInfo2 BrowseDestino(DadosExportacao dados);
        /// <summary>
        /// Tells callers whether this exporter can reproject the data.
        /// </summary>
        bool suportaProj { get; }
        /// <summary>
        /// Runs the export and reports success as a bool.
        /// </summary>
        bool Executa(DadosExportacao dados);

        /// <summary>
        /// Indica se é o  idenitificador da coluna geometria
        /// </summary>
        string ColunaGeom { get; set; }
        /// <summary>
        /// Devolve se é o idenificador da coluna OID geometrica a usar
        /// </summary>
        string ColunaOID { get; set; }
    }

}
