/*
 * Provides the Raster tab of the layer properties. Carrega keeps the raster layer, shows its
 * GetInfo text and shows its Transparency fraction as a whole percentage. Aplicar converts the
 * percentage back to a fraction, stores it on the layer and redraws that layer on the active map.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenleVan.Core.Layers;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Separador Raster: a informação da imagem (GetInfo) e a sua transparência, em percentagem
    /// (0 é opaca).
    /// </summary>
    public class CtlRaster : UserControl
    {
        /// <summary>
        /// Set by Carrega, which must run before Aplicar can be clicked. The click handler writes
        /// to this layer.
        /// </summary>
        private IVSRasterLayer lyr;
        private TextBox txtInfo;
        private NumericUpDown nmTransparencia;
        private Button btnAplicar;

        public CtlRaster()
        {
            // First, so the anchored controls keep their margins when the control is sized.
            Size = new Size(506, 272);
            txtInfo = new TextBox();
            txtInfo.Name = "txtInfo";
            txtInfo.Multiline = true;
            txtInfo.ReadOnly = true;
            txtInfo.ScrollBars = ScrollBars.Both;
            txtInfo.Location = new Point(8, 8);
            txtInfo.Size = new Size(490, 220);
            txtInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            Label l = new Label();
            l.Text = "Transparência (%):";
            l.AutoSize = true;
            l.Location = new Point(8, 244);
            l.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            nmTransparencia = new NumericUpDown();
            nmTransparencia.Name = "nmTransparencia";
            nmTransparencia.Location = new Point(120, 242);
            nmTransparencia.Size = new Size(60, 20);
            nmTransparencia.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnAplicar = new Button();
            btnAplicar.Name = "btnAplicar";
            btnAplicar.Text = "Aplicar";
            btnAplicar.Size = new Size(80, 23);
            btnAplicar.Location = new Point(418, 240);
            btnAplicar.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            btnAplicar.Click += new EventHandler(btnAplicar_Click);
            Controls.Add(txtInfo);
            Controls.Add(l);
            Controls.Add(nmTransparencia);
            Controls.Add(btnAplicar);
        }

        public void Carrega(IVSRasterLayer lyr)
        {
            this.lyr = lyr;
            // GetInfo separates lines with "\n", which a multiline TextBox does not show as line
            // breaks. Replacing it with Environment.NewLine puts each item on its own line.
            txtInfo.Text = lyr.GetInfo().Replace("\n", Environment.NewLine);
            // Transparency is a 0–1 fraction shown as a rounded percentage, so 0.254 shows as 25.
            // The NumericUpDown keeps its default range of 0 to 100, so a value outside 0–1 would
            // make this assignment throw.
            nmTransparencia.Value = (decimal)Math.Round(lyr.Transparency * 100);
        }

        private void btnAplicar_Click(object sender, EventArgs e)
        {
            // The percentage is turned back into a fraction, so 40 becomes 0.4f. The active map
            // then redraws only this layer.
            lyr.Transparency = (float)nmTransparencia.Value / 100f;
            lyr.app.mapaActivo.MapImage.Refresh(lyr);
        }
    }
}
