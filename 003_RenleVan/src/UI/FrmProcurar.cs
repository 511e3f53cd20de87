/*
 * A non-modal search window. Executa fills the layer choices from the active map and shows the
 * window. Procurar reads every row of each eligible vector layer and lists the rows where some
 * attribute contains the typed text. Selecting a result zooms to that feature and flashes it. The
 * map captured in Executa is used by every later search and selection, and each result keeps its
 * FeatureDataRow in Tag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SharpMap.Data;
using SharpMap.Geometries;
using RenleVan.Base;
using RenleVan.Core;
using RenleVan.Core.Layers;

namespace RenleVan.UI
{
    /// <summary>
    /// Procura um valor nos atributos dos layers do mapa activo: no layer escolhido, ou nos layers
    /// que LayerAProcurar indica. Cada elemento encontrado é uma linha; escolhê-la mostra-o no mapa.
    /// </summary>
    public class FrmProcurar : Form
    {
        private IApplicationUI app;
        /// <summary>
        /// Captured once in Executa, so the window stays tied to the map that was active when it
        /// opened.
        /// </summary>
        private IFrmMapa mapa;
        private TextBox txtValor;
        private ComboBox cbLayers;
        private Button btnProcurar;
        private ListView lstResultados;

        public FrmProcurar()
        {
            Text = Mensagens.Procurar;
            Size = new Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;

            Label lblValor = new Label();
            lblValor.Text = "Valor:";
            lblValor.SetBounds(8, 11, 50, 20);
            txtValor = new TextBox();
            txtValor.SetBounds(60, 8, 300, 22);
            txtValor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            btnProcurar = new Button();
            btnProcurar.Text = Mensagens.Procurar;
            btnProcurar.SetBounds(368, 7, 92, 24);
            btnProcurar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnProcurar.Click += new EventHandler(btnProcurar_Click);
            Label lblLayers = new Label();
            lblLayers.Text = "Em:";
            lblLayers.SetBounds(8, 41, 50, 20);
            cbLayers = new ComboBox();
            cbLayers.DropDownStyle = ComboBoxStyle.DropDownList;
            cbLayers.SetBounds(60, 38, 300, 22);
            cbLayers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lstResultados = new ListView();
            lstResultados.View = View.Details;
            lstResultados.FullRowSelect = true;
            lstResultados.HideSelection = false;
            lstResultados.MultiSelect = false;
            lstResultados.Columns.Add("Layer", 120);
            lstResultados.Columns.Add("Campo", 100);
            lstResultados.Columns.Add("Valor", 220);
            lstResultados.SetBounds(8, 70, 452, 218);
            lstResultados.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // A change of selection drives the map navigation in
            // lstResultados_SelectedIndexChanged.
            lstResultados.SelectedIndexChanged += new EventHandler(lstResultados_SelectedIndexChanged);

            Button btnFechar = new Button();
            btnFechar.Text = "Fechar";
            btnFechar.SetBounds(368, 296, 92, 24);
            btnFechar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnFechar.Click += new EventHandler(btnFechar_Click);

            Controls.AddRange(new Control[] { lblValor, txtValor, btnProcurar, lblLayers, cbLayers, lstResultados, btnFechar });
            AcceptButton = btnProcurar;
            CancelButton = btnFechar;
        }

        /// <summary>
        /// Lista os layers vectoriais do mapa activo (o activo do TOC já escolhido) e as outras
        /// formas de procura, e mostra a janela sem bloquear o mapa.
        /// </summary>
        public void Executa(IApplicationUI app)
        {
            this.app = app;
            mapa = app.mapaActivo;
            // With no active map the window is never shown, and mapa stays null.
            if (mapa == null)
                return;
            cbLayers.Items.Clear();
            cbLayers.Items.Add(new ItemLayer(null, LayerAProcurar.Todos));
            cbLayers.Items.Add(new ItemLayer(null, LayerAProcurar.Visiveis));
            cbLayers.SelectedIndex = 0;
            foreach (CtlLayerTOC ctl in mapa.TOC.lstLayers)
            {
                // Layers that are not vector layers are skipped here and again in the search.
                if (!(ctl.Vslyr is IVSVectorLayer))
                    continue;
                cbLayers.Items.Add(new ItemLayer(ctl, LayerAProcurar.Escolhido));
                if (ctl == mapa.TOC.LayerActivo)
                    cbLayers.SelectedIndex = cbLayers.Items.Count - 1;
            }
            // Show rather than ShowDialog leaves the map usable while the window is open.
            Show(app.MainForm as IWin32Window);
        }

        private void btnProcurar_Click(object sender, EventArgs e)
        {
            // The list is cleared first, so a missing choice or an empty value leaves it empty.
            lstResultados.Items.Clear();
            ItemLayer item = cbLayers.SelectedItem as ItemLayer;
            // The text is not trimmed, so a single space searches for a space.
            if (item == null || txtValor.Text == "")
                return;
            Cursor = Cursors.WaitCursor;
            try
            {
                foreach (CtlLayerTOC ctl in mapa.TOC.lstLayers)
                {
                    IVSVectorLayer lyr = ctl.Vslyr as IVSVectorLayer;
                    if (lyr == null
                        || (item.tipoProcura == LayerAProcurar.Escolhido && ctl != item.layer)
                        || (item.tipoProcura == LayerAProcurar.Visiveis && !lyr.Enabled))
                        continue;
                    // An exception in one layer stops the remaining layers; rows already listed
                    // stay.
                    Procura(lyr, txtValor.Text);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(Mensagens.ErroEfectuarProcura, ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Uma linha por elemento com um atributo que contenha o valor (sem distinguir
        /// maiúsculas), com o primeiro desses atributos.
        /// </summary>
        private void Procura(IVSVectorLayer lyr, string valor)
        {
            // The layer's whole table is read, and only the first table of the result is searched.
            lyr.DataSourceVS.Open();
            FeatureDataSet ds = lyr.DataSourceVS.ExecuteSelect("", "");
            if (ds.Tables.Count == 0)
                return;
            FeatureDataTable fdt = ds.Tables[0];
            foreach (FeatureDataRow row in fdt.Rows)
            {
                foreach (DataColumn dc in fdt.Columns)
                {
                    // Every column is compared as text, numbers in the current culture. DBNull
                    // becomes an empty string and never matches a non-empty value. The comparison
                    // is a case-insensitive substring, so "rua" matches "Rua Nova".
                    string texto = Convert.ToString(row[dc]);
                    if (texto.IndexOf(valor, StringComparison.CurrentCultureIgnoreCase) < 0)
                        continue;
                    ListViewItem li = new ListViewItem(new string[] { lyr.LayerName, dc.ColumnName, texto });
                    li.Tag = row;
                    lstResultados.Items.Add(li);
                    // Stopping at the first matching column keeps one line per row, even when
                    // several columns match.
                    break;
                }
            }
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// O elemento escolhido fica ao centro do mapa (com zoom à sua extensão quando a tem) e
        /// pisca.
        /// </summary>
        private void lstResultados_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The event also fires on deselection, when nothing is selected.
            if (lstResultados.SelectedItems.Count == 0)
                return;
            // Tag always holds the FeatureDataRow stored by Procura.
            Geometry geom = (lstResultados.SelectedItems[0].Tag as FeatureDataRow).Geometry;
            if (geom == null)
                return;
            BoundingBox b = geom.GetBoundingBox();
            // A point has a zero-size box, so the map is only centred on it. Any other shape is
            // zoomed with a margin of a tenth of its size: a box 200 wide and 100 high is grown by
            // 20 and 10. Either way the feature then flashes on the map.
            if (b.Width == 0 && b.Height == 0)
                mapa.MapImage.CenterAt(b.GetCentroid());
            else
                mapa.MapImage.ZoomToBox(b.Grow(b.Width / 10, b.Height / 10));
            (mapa as FrmMapa).FlashFeature(geom);
        }
    }
}
