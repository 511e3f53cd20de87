/*
 * Provides the Data tab of the layer properties. Carrega fills the boxes from a layer and keeps
 * both the layer and its map. Aplicar validates the scale range, then writes the name, the scale
 * limits and, for vector layers, the tooltip flag, and redraws the layer. Nothing is written to
 * the layer unless every check passes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Separador Dados: o nome da layer, a origem dos dados, o sistema de coordenadas e as escalas
    /// entre as quais a layer é desenhada (MinVisible e MaxVisible; vazio é sem limite) e, numa
    /// layer vectorial, as dicas no mapa (MostraToolTip).
    /// </summary>
    public class ctlDados : UserControl
    {
        public IApplicationUI app;

        private IMapControl map;
        private IVSLayer lyr;
        private TextBox txtNome;
        private TextBox txtOrigem;
        private TextBox txtSistema;
        private TextBox txtEscalaMin;
        private TextBox txtEscalaMax;
        private CheckBox chkDicas;
        private Button btnAplicar;

        public ctlDados()
        {
            // Each label sits at x 8 and its box at x 120, about 2 px higher, so the text lines up
            // with the box.
            Etiqueta("Nome:", 12);
            txtNome = Caixa("txtNome", 10, 380, 20);
            Etiqueta("Origem:", 40);
            txtOrigem = Caixa("txtOrigem", 38, 380, 20);
            txtOrigem.ReadOnly = true;
            Etiqueta(Mensagens.SistemaCoordenadas + ":", 68);
            txtSistema = Caixa("txtSistema", 84, 380, 110);
            txtSistema.Multiline = true;
            txtSistema.ReadOnly = true;
            txtSistema.ScrollBars = ScrollBars.Vertical;
            Etiqueta("Escala mínima 1:", 210);
            txtEscalaMin = Caixa("txtEscalaMin", 208, 120, 20);
            Etiqueta("Escala máxima 1:", 238);
            txtEscalaMax = Caixa("txtEscalaMax", 236, 120, 20);
            chkDicas = new CheckBox();
            chkDicas.Name = "chkDicas";
            chkDicas.Text = "Mostrar dicas";
            chkDicas.AutoSize = true;
            chkDicas.Location = new Point(8, 272);
            Controls.Add(chkDicas);

            btnAplicar = new Button();
            btnAplicar.Name = "btnAplicar";
            btnAplicar.Text = "Aplicar";
            btnAplicar.Size = new Size(80, 23);
            btnAplicar.Location = new Point(420, 270);
            btnAplicar.Click += new EventHandler(btnAplicar_Click);
            Controls.Add(btnAplicar);
            Size = new Size(510, 300);
        }

        private void Etiqueta(string texto, int y)
        {
            Label l = new Label();
            l.Text = texto;
            l.AutoSize = true;
            l.Location = new Point(8, y);
            Controls.Add(l);
        }

        /// <summary>
        /// Adds a text box in the value column at the given y and size. The caller keeps the
        /// returned box to read it later.
        /// </summary>
        private TextBox Caixa(string nome, int y, int largura, int altura)
        {
            TextBox t = new TextBox();
            t.Name = nome;
            t.Location = new Point(120, y);
            t.Size = new Size(largura, altura);
            Controls.Add(t);
            return t;
        }

        /// <summary>
        /// Must run before Aplicar, because the click handler uses the stored map and layer.
        /// </summary>
        public void Carrega(IMapControl map, IVSLayer lyr)
        {
            this.map = map;
            this.lyr = lyr;
            txtNome.Text = lyr.LayerName;
            txtOrigem.Text = lyr.Caminho;
            if (lyr.CoordinateSystem != null)
                txtSistema.Text = lyr.CoordinateSystem.Name + Environment.NewLine + lyr.CoordinateSystem.WKT;
            else
                txtSistema.Text = Mensagens.NaoDefinido;
            // A MinVisible of 0 and a MaxVisible of double.MaxValue both mean no limit and show as
            // an empty box. Numbers use the current culture, so the decimal separator matches what
            // Aplicar parses.
            txtEscalaMin.Text = lyr.MinVisible > 0 ? lyr.MinVisible.ToString(CultureInfo.CurrentCulture) : "";
            txtEscalaMax.Text = lyr.MaxVisible < double.MaxValue ? lyr.MaxVisible.ToString(CultureInfo.CurrentCulture) : "";
            chkDicas.Enabled = lyr is IVSVectorLayer;
            // The && short-circuits, so the cast runs only when the layer is vector. Other layers
            // show an unchecked, disabled box.
            chkDicas.Checked = chkDicas.Enabled && ((IVSVectorLayer)lyr).MostraToolTip;
        }

        private void btnAplicar_Click(object sender, EventArgs e)
        {
            // These defaults are kept for empty boxes, so an empty field means no limit, matching
            // what Carrega shows.
            double min = 0, max = double.MaxValue;
            // The check fails when a non-empty box does not parse, the minimum is negative, or the
            // minimum is not below the maximum. For example, min 50000 and max 10000 is rejected,
            // while min 1000 with an empty max is accepted.
            if ((txtEscalaMin.Text.Trim() != "" && !double.TryParse(txtEscalaMin.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out min))
                || (txtEscalaMax.Text.Trim() != "" && !double.TryParse(txtEscalaMax.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out max))
                || min < 0 || min >= max)
            {
                MessageBox.Show(Mensagens.ValoresDeEscalaIncorrectos);
                return;
            }
            // Runs only after validation has passed, so a rejected range leaves the name and
            // scales unchanged.
            lyr.LayerName = txtNome.Text;
            lyr.MinVisible = min;
            lyr.MaxVisible = max;
            if (lyr is IVSVectorLayer)
                ((IVSVectorLayer)lyr).MostraToolTip = chkDicas.Checked;
            // Redraws this layer so the new scale limits take effect at once.
            map.Refresh(lyr);
        }
    }
}
