using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenleVan.Core.Exportadores;

namespace RenleVan.Wizard
{
    /// <summary>
    /// Passo que exporta (DadosExportacao.Executa) quando se chega a ele, com a barra de progresso;
    /// guarda o resultado e o erro que a exportação lançar.
    /// </summary>
    public class ctlExporta_Executa : UserControl, IPassoWizard
    {
        private DadosExportacao dados;
        private Label lblEstado;
        private ProgressBar pbProgresso;

        /// <summary>
        /// Se a última exportação terminou bem.
        /// </summary>
        public bool Resultado;

        /// <summary>
        /// Os erros da última exportação.
        /// </summary>
        public List<Exception> Erros = new List<Exception>();

        public ctlExporta_Executa(DadosExportacao dados)
        {
            this.dados = dados;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lblEstado = new Label();
            lblEstado.Dock = DockStyle.Top;
            lblEstado.Height = 24;
            pbProgresso = new ProgressBar();
            pbProgresso.Dock = DockStyle.Top;
            this.Controls.Add(pbProgresso);
            this.Controls.Add(lblEstado);
        }

        public string Titulo
        {
            get { return Mensagens.ExportarLayer; }
        }

        public void Entra(FrmWizard wizard, bool avancar)
        {
            if (!avancar)
                return;
            Erros.Clear();
            // The database exporters count on a 0..10000 bar; the shapefile one sets its maximum.
            pbProgresso.Maximum = 10000;
            pbProgresso.Value = 0;
            dados.Progress = pbProgresso;
            lblEstado.Text = Mensagens.ExportarLayer + " " + dados.LyrOrigem.LayerName + "...";
            Refresh();
            try
            {
                Cursor = Cursors.WaitCursor;
                Resultado = dados.Executa();
            }
            catch (Exception ex)
            {
                Resultado = false;
                Erros.Add(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            lblEstado.Text = Resultado ? Mensagens.Concluido : Mensagens.Erro;
        }

        public bool Sai()
        {
            return true;
        }
    }
}
