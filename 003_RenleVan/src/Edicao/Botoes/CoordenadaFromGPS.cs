// Placeholder until its job is written: only the members its callers use.
using RenleVan.Core.UI;

namespace RenleVan.Edicao.Botoes
{
    public class CoordenadaFromGPS : BaseCommand { }
}
