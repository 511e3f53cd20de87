/*
 * Builds the read-only summary shown as the wizard's last step from the shared DadosExportacao
 * settings and the outcome held by the wizard's ctlExporta_Executa step. The text is rebuilt on
 * every entry, and the errors button opens that step's error list in FrmExceptionList.
 */
using System;
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Exportadores;

namespace RenleVan.Wizard
{
    /// <summary>
    /// Último passo: o que foi exportado, para onde, e o resultado; os erros abrem-se na lista de
    /// erros.
    /// </summary>
    public class ctlExporta_Resumo : UserControl, IPassoWizard
    {
        private DadosExportacao dados;
        private TextBox txtResumo;
        private Button btnErros;
        private ctlExporta_Executa executa;

        public ctlExporta_Resumo(DadosExportacao dados)
        {
            this.dados = dados;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            txtResumo = new TextBox();
            txtResumo.Multiline = true;
            txtResumo.ReadOnly = true;
            txtResumo.Dock = DockStyle.Fill;
            btnErros = new Button();
            btnErros.Text = "Erros...";
            btnErros.Dock = DockStyle.Bottom;
            btnErros.Click += new EventHandler(btnErros_Click);
            this.Controls.Add(txtResumo);
            this.Controls.Add(btnErros);
        }

        public string Titulo
        {
            get { return Mensagens.ResumoExportacao; }
        }

        public void Entra(FrmWizard wizard, bool avancar)
        {
            // The execution step is looked up on each entry. If none exists, executa stays null,
            // so the result reads as an error and the errors button stays hidden.
            executa = Array.Find(wizard.Passos, p => p is ctlExporta_Executa) as ctlExporta_Executa;
            // A value containing a double quote keeps only the text between its first two quotes,
            // so a"b"c becomes b.
            string projeccao = dados.Projeccao.Contains("\"") ? dados.Projeccao.Split('"')[1] : dados.Projeccao;
            txtResumo.Lines = new string[] {
                "Layer: " + dados.LyrOrigem.LayerName,
                "Formato: " + dados.Exportador.nome,
                "Destino: " + ctlExporta_EscolheFicheiro.Destino(dados.LyrInfoDestino),
                "Dados: " + (dados.SoEstrutura ? "Só a estrutura" : dados.TodosOsDados ? Mensagens.Todos : Mensagens.Seleccionados),
                Mensagens.SistemaCoordenadas + ": " + (projeccao == "" ? Mensagens.NaoDefinido : projeccao),
                "Resultado: " + (executa != null && executa.Resultado ? Mensagens.Concluido : Mensagens.Erro) };
            // btnErros_Click reads executa.Erros without a null check, so the button must stay
            // hidden whenever executa is null.
            btnErros.Visible = executa != null && executa.Erros.Count > 0;
        }

        public bool Sai()
        {
            return true;
        }

        private void btnErros_Click(object sender, EventArgs e)
        {
            new FrmExceptionList().Mostra(executa.Erros);
        }
    }
}
