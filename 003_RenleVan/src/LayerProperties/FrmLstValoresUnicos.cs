/*
 * Builds a modal checklist of the distinct values of one field of a vector layer and returns the
 * ones the user ticks. Mostra reads the rows through the layer's provider, gathers distinct
 * strings, fills the list and then blocks in ShowDialog. btnAdicionar copies the checked items
 * into chkItems and closes the form, so callers read chkItems once Mostra returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenleVan.Core.Layers;
using SharpMap.Data;

namespace RenleVan.LayerProperties
{
    public partial class FrmLstValoresUnicos : Form
    {
        public FrmLstValoresUnicos()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the dialog's result; only btnAdicionar clears and refills it, so closing the form
        /// any other way leaves its earlier contents.
        /// </summary>
        public List<string> chkItems = new List<string>();
        public void Mostra(IVSVectorLayer lyr, string Campo)
        {
            Dictionary<string, string> valUnicos = new Dictionary<string, string>();
            IVSProvider prov = lyr.DataSource as IVSProvider;

            if (!lyr.DataSource.IsOpen)
                lyr.DataSource.Open();

            // The filter "1=1" matches every row, so the whole table is read.
            FeatureDataSet ds = prov.ExecuteSelect("1=1", "");

            FeatureDataTable dt = ds.Tables[0];

            // Counts every row visited, including rows whose field read throws.
            int lidas = 0;
            foreach (FeatureDataRow fdr in dt.Rows)
            {
                lidas++;
                try
                {
                    string valor = fdr[Campo].ToString();
                    // Keying by the value itself collapses duplicates; rows with A, B, A leave two
                    // keys.
                    valUnicos[valor] = valor;
                    // At rows 1000, 2000 and so on the user may stop; answering No keeps the
                    // values already gathered. A row that throws before this point also skips its
                    // prompt.
                    if (lidas % 1000 == 0 && lidas != 0)
                        if (MessageBox.Show(string.Format(Mensagens.ConfirmaContinuar, lidas), Mensagens.PesquisaValoresUnicos, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            break;
                }
                catch (Exception)
                {
                }
            }

            foreach (string k in valUnicos.Keys)
            {
                chkValoresUnicos.Items.Add(k);
            }

            ShowDialog();
        }

        private void btnAdicionar_Click(object sender, EventArgs e)
        {
            chkItems.Clear();
            for (int i = 0; i < chkValoresUnicos.CheckedItems.Count; i++)
            {
                chkItems.Add(chkValoresUnicos.CheckedItems[i].ToString());
            }
            Close();
        }

        private void btnSelecionarTodos_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < chkValoresUnicos.Items.Count; i++)
            {
                chkValoresUnicos.SetItemChecked(i, true);
            }

        }
    }
}
