/*
 * Asks for a contour interval and an output shapefile, then draws contour lines from the raster of
 * the active TOC layer using GDAL and OGR. SetApp has to be called before OK is pressed, because
 * btnOK_Click reaches the active map through app. OK checks the file name and runs GeraCurvas. The
 * dialog closes with DialogResult.OK only if no exception was raised; otherwise the error is shown
 * and the dialog stays open. Cancel closes the dialog through its button's DialogResult.
 */
using System;
using System.IO;
using System.Windows.Forms;
using OSGeo.GDAL;
using OSGeo.OGR;
using OSGeo.OSR;
using RenleVan.Base;
using RenleVan.Core;
using RenleVan.Core.Layers;

namespace RenleVan.RasterTools
{
    /// <summary>
    /// Curvas de nível do raster activo: o intervalo e o shapefile a criar. O OK gera as curvas da
    /// primeira banda com o GDAL e fecha com OK, e FileName fica com o shapefile criado.
    /// </summary>
    public class FrmCurvasNivel : Form
    {
        /// <summary>
        /// Set by SetApp and read only when OK is clicked.
        /// </summary>
        private IApplicationUI app;
        private NumericUpDown nudIntervalo;
        private TextBox txtFicheiro;
        private Button btnFicheiro;
        private Button btnOK;
        private Button btnCancelar;

        public FrmCurvasNivel()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "Curvas de nível";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel tabela = new TableLayoutPanel();
            tabela.ColumnCount = 3;
            tabela.AutoSize = true;
            tabela.Dock = DockStyle.Fill;
            tabela.Padding = new Padding(8);

            nudIntervalo = new NumericUpDown();
            nudIntervalo.DecimalPlaces = 2;
            nudIntervalo.Minimum = 0.01m;
            nudIntervalo.Maximum = 100000;
            nudIntervalo.Value = 10;
            nudIntervalo.Width = 100;
            tabela.Controls.Add(Rotulo("Intervalo"), 0, 0);
            tabela.Controls.Add(nudIntervalo, 1, 0);

            txtFicheiro = new TextBox();
            txtFicheiro.Width = 280;
            btnFicheiro = new Button();
            btnFicheiro.Text = "...";
            btnFicheiro.Width = 30;
            btnFicheiro.Click += new EventHandler(btnFicheiro_Click);
            tabela.Controls.Add(Rotulo("Ficheiro"), 0, 1);
            tabela.Controls.Add(txtFicheiro, 1, 1);
            tabela.Controls.Add(btnFicheiro, 2, 1);

            btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.Click += new EventHandler(btnOK_Click);
            btnCancelar = new Button();
            btnCancelar.Text = "Cancelar";
            btnCancelar.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel botoes = new FlowLayoutPanel();
            botoes.FlowDirection = FlowDirection.RightToLeft;
            botoes.AutoSize = true;
            botoes.Dock = DockStyle.Fill;
            botoes.Controls.Add(btnCancelar);
            botoes.Controls.Add(btnOK);
            tabela.Controls.Add(botoes, 0, 2);
            tabela.SetColumnSpan(botoes, 3);

            this.Controls.Add(tabela);
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancelar;
        }

        private static Label Rotulo(string texto)
        {
            Label l = new Label();
            l.Text = texto;
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Left;
            return l;
        }

        public void SetApp(IApplicationUI app)
        {
            this.app = app;
        }

        /// <summary>
        /// O shapefile das curvas.
        /// </summary>
        public string FileName
        {
            // The text is trimmed, so a name of only spaces counts as empty in btnOK_Click.
            get { return txtFicheiro.Text.Trim(); }
        }

        private void btnFicheiro_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = Mensagens.EscolherFicheiro;
            dlg.Filter = Mensagens.ShapeFiles;
            // Starts the save dialog from the current text, so opening it again begins at the
            // previous choice.
            dlg.FileName = txtFicheiro.Text;
            if (dlg.ShowDialog(this) == DialogResult.OK)
                txtFicheiro.Text = dlg.FileName;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // An empty name stops before any GDAL work, and the dialog stays open.
            if (FileName == "")
            {
                MessageBox.Show(Mensagens.EscolherFicheiro, Text);
                return;
            }
            try
            {
                Cursor = Cursors.WaitCursor;
                // Only a VSRasterLayer has a Caminho here; any other active layer ends in the
                // catch below. The decimal interval is converted to double, for example 10.00
                // becomes 10.0, and the control's range of 0.01 to 100000 keeps it positive.
                GeraCurvas((app.mapaActivo.TOC.LayerActivo.Vslyr as VSRasterLayer).Caminho, FileName, (double)nudIntervalo.Value);
                // Setting DialogResult closes the form. This line runs only when GeraCurvas did
                // not throw.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
            finally
            {
                // Restores the cursor on both success and failure.
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Curvas da primeira banda do raster de intervalo em intervalo (a partir de 0), num
        /// shapefile de linhas com o sistema de coordenadas do raster: ID e ELEV (a cota).
        /// </summary>
        private static void GeraCurvas(string raster, string shapefile, double intervalo)
        {
            using (Dataset ds = Gdal.Open(raster, Access.GA_ReadOnly))
            {
                // A null dataset becomes an exception that carries GDAL's last error message,
                // which btnOK_Click then shows.
                if (ds == null)
                    throw new Exception(Gdal.GetLastErrorMsg());
                string wkt = ds.GetProjectionRef();
                // An empty projection string gives the layer no spatial reference. The data source
                // is the folder that holds the shapefile, and the layer name (the file name
                // without its extension) names the .shp inside it. GetFullPath resolves a bare
                // name such as "curvas.shp" against the current directory, so the folder is never
                // empty.
                using (SpatialReference srs = wkt == "" ? null : new SpatialReference(wkt))
                using (DataSource shp = Ogr.GetDriverByName("ESRI Shapefile").CreateDataSource(Path.GetDirectoryName(Path.GetFullPath(shapefile)), new string[0]))
                {
                    Layer curvas = shp.CreateLayer(Path.GetFileNameWithoutExtension(shapefile), srs, wkbGeometryType.wkbLineString, new string[0]);
                    if (curvas == null)
                        throw new Exception(Gdal.GetLastErrorMsg());
                    // Field order matters. ID becomes field 0 and ELEV field 1, and these are the
                    // indices passed to ContourGenerate as its id and elevation fields.
                    curvas.CreateField(new FieldDefn("ID", FieldType.OFTInteger), 1);
                    curvas.CreateField(new FieldDefn("ELEV", FieldType.OFTReal), 1);
                    Band banda = ds.GetRasterBand(1);
                    double noData;
                    int temNoData;
                    // A nonzero temNoData means the band has a nodata value; both values are
                    // passed on so those cells are left out of the contours.
                    banda.GetNoDataValue(out noData, out temNoData);
                    // Levels fall on multiples of the interval from base 0, with no fixed levels.
                    // For example, with an interval of 10 over heights 15 to 42, the lines are at
                    // 20, 30 and 40. A nonzero return is an error.
                    if (Gdal.ContourGenerate(banda, intervalo, 0, 0, null, temNoData, noData, curvas, 0, 1) != 0)
                        throw new Exception(Gdal.GetLastErrorMsg());
                }
            }
        }
    }
}
