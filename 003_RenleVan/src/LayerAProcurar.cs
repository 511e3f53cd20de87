namespace RenleVan
{
    /// <summary>
    /// Onde a procura se faz: no layer escolhido, em todos os layers vectoriais do mapa, ou só nos
    /// que estão visíveis.
    /// </summary>
    public enum LayerAProcurar
    {
        Escolhido,
        Todos,
        Visiveis
    }
}
