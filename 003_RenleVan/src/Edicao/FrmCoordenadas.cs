using System;
using System.IO;
using System.Windows.Forms;
using ProjApi;
using SharpMap.CoordinateSystems;
using RenleVan.Core;
using RenleVan.Core.proj4;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Edicao
{
    /// <summary>
    /// A point typed in one of the coordinate systems of the core's SRID list (or the map's own),
    /// given back in the map's system.
    /// </summary>
    public class FrmCoordenadas : Form
    {
        /// <summary>
        /// The point shown when the form opens, in the map's system; after OK, the typed point
        /// converted to the map's system.
        /// </summary>
        public Point pt;

        private IApplicationUI app;
        private ComboBox cmbSistema;
        private TextBox txtX;
        private TextBox txtY;
        private Button btnOK;
        private Button btnCancelar;

        /// <summary>
        /// An entry of the list: an EPSG code (0 for the map's own system) and its system.
        /// </summary>
        private class Sistema
        {
            internal int srid;
            internal ICoordinateSystem cs;

            public override string ToString()
            {
                return (srid > 0 ? srid + " - " : "") + (cs != null ? cs.Name : Mensagens.Mapa);
            }
        }

        public FrmCoordenadas()
        {
            TableLayoutPanel tabela = new TableLayoutPanel();
            tabela.ColumnCount = 2;
            tabela.AutoSize = true;
            tabela.Dock = DockStyle.Fill;
            tabela.Padding = new Padding(8);

            cmbSistema = new ComboBox();
            cmbSistema.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSistema.Width = 280;
            txtX = new TextBox();
            txtX.Width = 150;
            txtY = new TextBox();
            txtY.Width = 150;
            AdicionaLinha(tabela, Mensagens.SistemaCoordenadas, cmbSistema);
            AdicionaLinha(tabela, "X:", txtX);
            AdicionaLinha(tabela, "Y:", txtY);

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
            tabela.Controls.Add(botoes, 0, tabela.RowCount);
            tabela.SetColumnSpan(botoes, 2);
            tabela.RowCount++;

            Controls.Add(tabela);
            Text = Mensagens.SistemaCoordenadas;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = btnOK;
            CancelButton = btnCancelar;
        }

        private static void AdicionaLinha(TableLayoutPanel tabela, string rotulo, Control c)
        {
            Label l = new Label();
            l.Text = rotulo;
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Left;
            tabela.Controls.Add(l, 0, tabela.RowCount);
            tabela.Controls.Add(c, 1, tabela.RowCount);
            tabela.RowCount++;
        }

        /// <summary>
        /// Shows pt in the map's system and lets the user type a point in any system of the list.
        /// True when OK gave a point.
        /// </summary>
        public bool Mostra(IApplicationUI app)
        {
            this.app = app;
            ICoordinateSystem csMapa = app.mapaActivo != null ? app.mapaActivo.CoordinateSystem : null;
            // The codes of the core's list (SRID\SRID.csv beside the core, one "code;WKT" a line).
            string csv = Path.Combine(Path.Combine(Path.GetDirectoryName(typeof(Core.SRID.SRID).Assembly.Location), "SRID"), "SRID.csv");
            foreach (string linha in File.ReadAllLines(csv))
            {
                int srid;
                ICoordinateSystem cs;
                if (linha.IndexOf(';') > 0 && int.TryParse(linha.Substring(0, linha.IndexOf(';')), out srid)
                    && (cs = Core.SRID.SRID.GetCoordinateSystem(srid)) != null)
                {
                    cmbSistema.Items.Add(new Sistema { srid = srid, cs = cs });
                    if (UtilsGeo.CoordinateSystemsEqual(cs, csMapa))
                        cmbSistema.SelectedIndex = cmbSistema.Items.Count - 1;
                }
            }
            if (cmbSistema.SelectedIndex < 0)
            {
                cmbSistema.Items.Insert(0, new Sistema { cs = csMapa });
                cmbSistema.SelectedIndex = 0;
            }
            if (pt != null)
            {
                txtX.Text = String.Format("{0:F}", pt.X);
                txtY.Text = String.Format("{0:F}", pt.Y);
            }
            return ShowDialog() == DialogResult.OK;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            double[] x = new double[1];
            double[] y = new double[1];
            if (!Double.TryParse(txtX.Text, out x[0]) || !Double.TryParse(txtY.Text, out y[0]))
            {
                MessageBox.Show(Mensagens.CoordenadasInvalidas);
                return;
            }
            ICoordinateSystem cs = (cmbSistema.SelectedItem as Sistema).cs;
            ICoordinateSystem csMapa = app.mapaActivo != null ? app.mapaActivo.CoordinateSystem : null;
            // Without a system on either side the point is taken as typed.
            if (cs != null && csMapa != null && !UtilsGeo.CoordinateSystemsEqual(cs, csMapa))
            {
                try
                {
                    using (Projection de = new Projection(ListaProjecoes.GetProj4Str(cs, app)))
                    using (Projection para = new Projection(ListaProjecoes.GetProj4Str(csMapa, app)))
                    {
                        de.Transform(para, x, y);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(Mensagens.CoordenadasInvalidas);
                    return;
                }
            }
            pt = new Point(x[0], y[0]);
            DialogResult = DialogResult.OK;
        }
    }
}
