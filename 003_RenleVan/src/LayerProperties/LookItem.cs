// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;

namespace RenleVan.LayerProperties
{
    public class LookItem : UserControl
    {
    }
}
