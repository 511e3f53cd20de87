/*
 * The wizard step for the export destination. The destination lives in the shared DadosExportacao.
 * The exporter's BrowseDestino picks it, Entra shows it, and Sai refuses to leave without one and
 * stores the replace choice. The text box is read-only, so the destination changes only through
 * the browse button.
 */
using System;
using System.Windows.Forms;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;

namespace RenleVan.Wizard
{
    /// <summary>
    /// Passo do destino: o ficheiro ou a tabela, escolhidos pelo BrowseDestino do exportador, e se
    /// os dados que lá estão são substituídos.
    /// </summary>
    public class ctlExporta_EscolheFicheiro : UserControl, IPassoWizard
    {
        /// <summary>
        /// Shared with the other steps. The format step clears LyrInfoDestino when the exporter
        /// changes, so this step then shows no destination.
        /// </summary>
        private DadosExportacao dados;
        private TextBox txtDestino;
        private Button btnProcurar;
        private CheckBox chkSubstituir;

        public ctlExporta_EscolheFicheiro(DadosExportacao dados)
        {
            this.dados = dados;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            TableLayoutPanel tabela = new TableLayoutPanel();
            tabela.ColumnCount = 2;
            tabela.Dock = DockStyle.Fill;
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            txtDestino = new TextBox();
            txtDestino.ReadOnly = true;
            txtDestino.Dock = DockStyle.Fill;
            btnProcurar = new Button();
            btnProcurar.Text = "...";
            btnProcurar.Width = 30;
            btnProcurar.Click += new EventHandler(btnProcurar_Click);
            chkSubstituir = new CheckBox();
            chkSubstituir.Text = "Substituir os dados existentes";
            chkSubstituir.AutoSize = true;
            chkSubstituir.Checked = dados.Substituir;

            tabela.Controls.Add(txtDestino, 0, 0);
            tabela.Controls.Add(btnProcurar, 1, 0);
            tabela.Controls.Add(chkSubstituir, 0, 1);
            this.Controls.Add(tabela);
        }

        public string Titulo
        {
            get { return Mensagens.EscolherFicheiroExportarLayer; }
        }

        /// <summary>
        /// O caminho do shapefile ou o nome da tabela de destino ("" sem destino).
        /// </summary>
        internal static string Destino(IVSLayerInfo info)
        {
            if (info == null)
                return "";
            // A shapefile destination shows its file path; any other destination shows its layer
            // name.
            return info is VSShapeFileLayerInfo ? ((VSShapeFileLayerInfo)info).FileName : info.LayerName;
        }

        public void Entra(FrmWizard wizard, bool avancar)
        {
            txtDestino.Text = Destino(dados.LyrInfoDestino);
        }

        public bool Sai()
        {
            // Returning false keeps the wizard on this step.
            if (dados.LyrInfoDestino == null)
            {
                MessageBox.Show(Mensagens.EscolherFicheiroExportarLayer, Mensagens.ExportarLayer);
                return false;
            }
            dados.Substituir = chkSubstituir.Checked;
            return true;
        }

        private void btnProcurar_Click(object sender, EventArgs e)
        {
            // A null result, such as a cancelled browse, keeps the previous destination.
            IVSLayerInfo info = dados.Exportador.BrowseDestino(dados);
            if (info != null)
                dados.LyrInfoDestino = info;
            txtDestino.Text = Destino(dados.LyrInfoDestino);
        }
    }
}
