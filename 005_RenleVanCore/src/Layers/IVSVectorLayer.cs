using SharpMap.Layers;
using Parser;
using SharpMap.Geometries;
using SharpMap.Data;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Vector layer with attribute table, selection, labels and legend.
    /// </summary>
    public interface IVSVectorLayer : IVSLayer, IVectorLayer
    {
        /// <summary>
        /// Filter used to create an alternative data source for this layer, for thematic maps.
        /// </summary>
        string Filtro { get; set; }                                  // Para aplicar a criação de um datasource alternativo para esta layer ( para tema s)
        /// <summary>
        /// ACarregarProjecto tells whether the layer is being started while a project is loaded.
        /// </summary>
        void Iniciar(IVSLayerInfo ogrl, bool ACarregarProjecto);
        void Iniciar(IVSProvider ds);
        /// <summary>
        /// Apaga a tabela de atributos,a seleccao, e os featureids associados
        /// </summary>
        void LimpaSeleccao();
        IAttributeTable TabelaAtributos { get; set; }
        void MostraTabelaAtributos();
        void FechaTabelaAtributos();
        
        /// <summary>
        /// Selecciona features que validem a expressão where,normalmente usado internamente pelo AttributeTableForm
        /// a lista de seleccao contem os fids que inicialmente foram devolvidos pela query devolvida pelo provider
        /// </summary>
        void Seleciona(string WhereClause,ComportamentoSelecao comportamento);

        /// <summary>
        /// Selecciona a partir da geometria da row selecionada
        /// </summary>
        void Seleciona( BoundingBox box, ComportamentoSelecao comportamento);

        /// <summary>
        /// Selectiona uma feature pelo OID
        /// </summary>
        /// <param name="OID"></param>
        void Seleciona(long OID, ComportamentoSelecao comportamento);

        /// <summary>
        /// Text that describes a row, for example in tool tips.
        /// </summary>
        string GetRowDescription(FeatureDataRow row);
        bool MostraToolTip { get; set; }
        Parser.TabelaInfo ti { get; }
        /// <summary>
        /// When true, editing tools may snap to this layer.
        /// </summary>
        bool UsadaParaSnap { get; set; }        // Filtro usado para snap
        ListaSeleccao Seleccao { get; }
        VectorLayerLegend LyrLeg { get;}
        VSLabelLayer LayerRotulo { get; }
        /// <summary>
        /// Retorna o provider convertido em IVSProvider
        /// </summary>
        IVSProvider DataSourceVS { get;}
    }
}
