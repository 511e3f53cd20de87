// Placeholder until its job is written: only the members its callers use.
using System.Windows.Forms;
using RenleVan.Core.Exportadores;

namespace RenleVan.Wizard
{
    public class FrmWizard : Form
    {
        public void Mostra(Control[] passos, string titulo) { throw new System.NotImplementedException(); }
    }
    public class ctlExporta_EscolheFormato : UserControl { public ctlExporta_EscolheFormato(DadosExportacao dados) { } }
    public class ctlExporta_EscolheFicheiro : UserControl { public ctlExporta_EscolheFicheiro(DadosExportacao dados) { } }
    public class ctlExporta_Projeccao : UserControl { public ctlExporta_Projeccao(DadosExportacao dados) { } }
    public class ctlExporta_Executa : UserControl { public ctlExporta_Executa(DadosExportacao dados) { } }
    public class ctlExporta_Resumo : UserControl { public ctlExporta_Resumo(DadosExportacao dados) { } }
}
