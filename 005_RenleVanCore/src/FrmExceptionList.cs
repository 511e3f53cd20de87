/*
 * A modal dialog that lists exceptions, numbered from 1 and showing their messages. The full text
 * of the selected exception, including its stack trace, appears in a box below the list. The
 * constructor builds the layout, and Mostra refills the list and blocks until the dialog closes.
 * The selection handler reads each exception back from its item's Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenleVan.Core
{
    /// <summary>
    /// Lista os erros de uma operação (por exemplo de uma exportação): uma linha por erro com a
    /// mensagem, e o detalhe do erro escolhido por baixo.
    /// </summary>
    public class FrmExceptionList : Form
    {
        private ListView lstErros;
        private TextBox txtDetalhe;
        private Button btnFechar;

        public FrmExceptionList()
        {
            Text = "Erros";
            Size = new Size(600, 420);
            StartPosition = FormStartPosition.CenterParent;

            lstErros = new ListView();
            lstErros.View = View.Details;
            lstErros.FullRowSelect = true;
            lstErros.HideSelection = false;
            lstErros.Columns.Add("Nº", 40);
            lstErros.Columns.Add("Erro", 520);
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

            // Docking is applied from the last added control to the first. The button panel
            // therefore takes the very bottom, the detail box sits above it, and the list fills
            // the rest.
            Controls.Add(lstErros);
            Controls.Add(txtDetalhe);
            Controls.Add(botoes);
            // Enter and Escape both close the dialog through the same button.
            AcceptButton = btnFechar;
            CancelButton = btnFechar;
        }

        /// <summary>
        /// Mostra os erros num diálogo modal.
        /// </summary>
        public void Mostra(List<Exception> erros)
        {
            // Clearing first lets the same form be shown again with another list. A null list
            // gives an empty dialog titled Erros (0).
            lstErros.Items.Clear();
            txtDetalhe.Text = "";
            if (erros != null)
            {
                for (int i = 0; i < erros.Count; i++)
                {
                    ListViewItem item = new ListViewItem((i + 1).ToString());
                    item.SubItems.Add(erros[i].Message);
                    // The item keeps the whole exception so the detail box can show more than the
                    // message.
                    item.Tag = erros[i];
                    lstErros.Items.Add(item);
                }
            }
            Text = "Erros (" + lstErros.Items.Count + ")";
            ShowDialog();
        }

        private void lstErros_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstErros.SelectedItems.Count > 0)
                txtDetalhe.Text = (lstErros.SelectedItems[0].Tag as Exception).ToString();
            else
                txtDetalhe.Text = "";
        }
    }
}
