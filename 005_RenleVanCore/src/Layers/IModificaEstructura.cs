using SharpMap.Data;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Interface a implementar por providers que permitam alterar a estrutura da tabela
    /// via BDDataTable
    /// </summary>
    public interface IModificaEstructura
    {
        /// <summary>
        /// Implemented by providers that can change the table structure; the structure to apply
        /// comes in as a FeatureDataTable, and the result reports whether the change was made.
        /// </summary>
        bool ModificaEstrutura(FeatureDataTable table); 
    }
}
