// Placeholder until its job is written: only the members its callers use.

namespace RenleVan
{
    public enum LayerAProcurar
    {
        Escolhido
    }
}
