// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core;

namespace RenleVan
{
    public class CtlExplorer : UserControl
    {
        public void Mostra(IApplicationUI app) { }
    }
}
