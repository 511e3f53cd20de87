namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Comportamento a aplicar a seleccao existente
    /// </summary>
    public enum ComportamentoSelecao : int
    {
        /// <summary>
        /// Clears the existing selection before applying the new one.
        /// </summary>
        Limpa = 0,
        Adiciona = 1,
        Remove = 2,
    }
}
