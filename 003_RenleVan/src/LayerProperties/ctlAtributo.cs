// Placeholder until its job is written: only the members its callers use.
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenleVan.LayerProperties
{
    public class ctlAtributo : UserControl
    {
        public List<LookItem> lookItemns;
        public string sqlExpression;
    }
}
