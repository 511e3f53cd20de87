/*
 * Opens the search tool on each click, creating a new FrmProcurar every time and handing it the
 * application through Executa.
 */
using System.Windows.Forms;
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    class Procurar : BaseCommand 
    {
        public override void OnClick()
        {
            FrmProcurar frmp = null ;
            if (frmp == null)
            {
                frmp = new FrmProcurar();
            }
            frmp.Executa(app);
        }

        public override void Init()
        {
            base.Init();
        }
    }
}
