using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenleVan
{
    /// <summary>
    /// Lista os erros que os layers de um mapa notificaram: uma linha por erro com o layer e a
    /// mensagem, e o detalhe do erro escolhido por baixo.
    /// </summary>
    public class FrmErrosAplicacao : Form
    {
        private ListView lstErros;
        private TextBox txtDetalhe;
        private Button btnFechar;

        public FrmErrosAplicacao()
        {
            Text = "Erros";
            Size = new Size(600, 420);
            StartPosition = FormStartPosition.CenterParent;

            lstErros = new ListView();
            lstErros.View = View.Details;
            lstErros.FullRowSelect = true;
            lstErros.HideSelection = false;
            lstErros.Columns.Add("Layer", 150);
            lstErros.Columns.Add("Erro", 410);
            lstErros.Dock = DockStyle.Fill;
            lstErros.SelectedIndexChanged += new EventHandler(lstErros_SelectedIndexChanged);

            txtDetalhe = new TextBox();
            txtDetalhe.Multiline = true;
            txtDetalhe.ReadOnly = true;
            txtDetalhe.ScrollBars = ScrollBars.Both;
            txtDetalhe.WordWrap = false;
            txtDetalhe.Dock = DockStyle.Bottom;
            txtDetalhe.Height = 120;

            btnFechar = new Button();
            btnFechar.Text = "Fechar";
            btnFechar.DialogResult = DialogResult.OK;
            FlowLayoutPanel botoes = new FlowLayoutPanel();
            botoes.FlowDirection = FlowDirection.RightToLeft;
            botoes.Dock = DockStyle.Bottom;
            botoes.Height = 34;
            botoes.Controls.Add(btnFechar);

            Controls.Add(lstErros);
            Controls.Add(txtDetalhe);
            Controls.Add(botoes);
            AcceptButton = btnFechar;
            CancelButton = btnFechar;
        }

        /// <summary>
        /// Mostra os erros num diálogo modal. Um erro sem layer (o do desenho do mapa) fica com o
        /// layer em branco.
        /// </summary>
        public static void Mostra(List<ErroAplicacao> erros)
        {
            using (FrmErrosAplicacao f = new FrmErrosAplicacao())
            {
                foreach (ErroAplicacao erro in erros)
                {
                    ListViewItem item = new ListViewItem(erro.lyr != null ? erro.lyr.LayerName : "");
                    item.SubItems.Add(erro.ex.Message);
                    item.Tag = erro;
                    f.lstErros.Items.Add(item);
                }
                f.Text = "Erros (" + erros.Count + ")";
                f.ShowDialog();
            }
        }

        private void lstErros_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstErros.SelectedItems.Count > 0)
                txtDetalhe.Text = (lstErros.SelectedItems[0].Tag as ErroAplicacao).ex.ToString();
            else
                txtDetalhe.Text = "";
        }
    }
}
