namespace RenleVan.LayerProperties
{
    /// <summary>
    /// How FrmQueryBuilder works: Constroi returns the query it builds (a layer filter),
    /// Executa selects the features that match it.
    /// </summary>
    public enum ModoQueryBuilder
    {
        Constroi,
        Executa
    }
}
