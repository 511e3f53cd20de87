/*
 * The wizard step that chooses the exporter from the application's ListaExportadores, and how much
 * data to export. The constructor requires dados.app to implement IApplicationUI2. Sai checks that
 * an exporter is chosen and then writes every choice into the shared DadosExportacao.
 */
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Exportadores;

namespace RenleVan.Wizard
{
    /// <summary>
    /// Passo do formato: o exportador, e o que exportar (só a estrutura, todos os registos ou só
    /// os seleccionados).
    /// </summary>
    public class ctlExporta_EscolheFormato : UserControl, IPassoWizard
    {
        private DadosExportacao dados;
        private ListBox lstFormatos;
        private RadioButton rbEstrutura;
        private RadioButton rbTodos;
        private RadioButton rbSeleccionados;

        public ctlExporta_EscolheFormato(DadosExportacao dados)
        {
            this.dados = dados;
            InitializeComponent();
            foreach (IExportador exp in (dados.app as IApplicationUI2).ListaExportadores)
                lstFormatos.Items.Add(exp);
            rbTodos.Checked = true;
        }

        private void InitializeComponent()
        {
            lstFormatos = new ListBox();
            lstFormatos.Dock = DockStyle.Fill;

            rbEstrutura = new RadioButton();
            rbEstrutura.Text = "Só a estrutura";
            rbTodos = new RadioButton();
            rbTodos.Text = Mensagens.Todos;
            rbSeleccionados = new RadioButton();
            rbSeleccionados.Text = Mensagens.Seleccionados;
            FlowLayoutPanel opcoes = new FlowLayoutPanel();
            opcoes.Dock = DockStyle.Fill;
            opcoes.Controls.AddRange(new Control[] { rbEstrutura, rbTodos, rbSeleccionados });
            GroupBox grpDados = new GroupBox();
            grpDados.Text = "Dados a exportar";
            grpDados.Dock = DockStyle.Bottom;
            grpDados.Height = 56;
            grpDados.Controls.Add(opcoes);

            this.Controls.Add(lstFormatos);
            this.Controls.Add(grpDados);
        }

        public string Titulo
        {
            get { return Mensagens.EscolherFormatoExportar; }
        }

        /// <summary>
        /// Entra resets nothing, so returning to this step keeps the earlier choices on the
        /// controls.
        /// </summary>
        public void Entra(FrmWizard wizard, bool avancar)
        {
        }

        public bool Sai()
        {
            IExportador exp = lstFormatos.SelectedItem as IExportador;
            if (exp == null)
            {
                MessageBox.Show(Mensagens.EscolherFormatoExportar, Mensagens.ExportarLayer);
                return false;
            }
            // Another format needs its own destination.
            if (exp != dados.Exportador)
                dados.LyrInfoDestino = null;
            dados.Exportador = exp;
            dados.SoEstrutura = rbEstrutura.Checked;
            dados.TodosOsDados = !rbSeleccionados.Checked;
            return true;
        }
    }
}
