/*
 * Hosts the connection panel that an IPainelLigacao supplies. That panel reports the spatial
 * tables it finds back through ActualizaListaLayers, with this form as its owner. Adicionar adds
 * each checked entry to the active map's TOC and closes with OK. app is public and must be set
 * before Adicionar is clicked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;

namespace RenleVan.SqlServer
{
    /// <summary>
    /// Ligação a uma base de dados: o painel da base de dados em cima, as tabelas espaciais que
    /// ele encontra em baixo; Adicionar junta as escolhidas ao mapa activo.
    /// </summary>
    public class FrmLigacaoBD : Form, IPainelLigacaoOwner
    {
        public IApplicationUI app;
        private IPainelLigacao painel;
        private CheckedListBox lstLayers;
        private Button btnAdicionar;
        private Button btnFechar;

        public FrmLigacaoBD(IPainelLigacao painel)
        {
            this.painel = painel;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = painel.GetDescription;
            this.ClientSize = new Size(420, 440);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;

            UserControl ctl = painel.GetControl(this);
            ctl.Dock = DockStyle.Top;

            lstLayers = new CheckedListBox();
            lstLayers.Dock = DockStyle.Fill;
            lstLayers.CheckOnClick = true;
            lstLayers.DisplayMember = "Caminho";

            btnAdicionar = new Button();
            btnAdicionar.Text = "Adicionar";
            btnAdicionar.Click += new EventHandler(btnAdicionar_Click);
            btnFechar = new Button();
            btnFechar.Text = "Fechar";
            btnFechar.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel botoes = new FlowLayoutPanel();
            botoes.FlowDirection = FlowDirection.RightToLeft;
            botoes.Dock = DockStyle.Bottom;
            botoes.Height = 34;
            botoes.Controls.Add(btnFechar);
            botoes.Controls.Add(btnAdicionar);

            this.Controls.Add(lstLayers);
            this.Controls.Add(ctl);
            this.Controls.Add(botoes);
            this.CancelButton = btnFechar;
        }

        /// <summary>
        /// Replaces the whole list on each call; each entry is shown by its Caminho.
        /// </summary>
        public void ActualizaListaLayers(List<IVSLayerInfo2> lista)
        {
            lstLayers.Items.Clear();
            foreach (IVSLayerInfo2 info in lista)
                lstLayers.Items.Add(info);
        }

        private void btnAdicionar_Click(object sender, EventArgs e)
        {
            // Only checked entries are added. With none checked, the form still closes with OK.
            foreach (IVSLayerInfo2 info in lstLayers.CheckedItems)
                app.mapaActivo.TOC.AddData(info, true);
            DialogResult = DialogResult.OK;
        }
    }
}
