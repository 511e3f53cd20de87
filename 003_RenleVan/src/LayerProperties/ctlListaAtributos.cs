/*
 * Provides the Attributes tab of the layer properties. Setting lyr builds one ctlAtributo row per
 * field of the layer's TabelaInfo, stacked vertically in a scrolling panel. Aplicar makes each row
 * write its settings into its field and reloads that field's lookup through the data source when
 * it has one. Any exception stops the pass and is shown in a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Parser;
using RenleVan.Core.Layers;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Separador Atributos: uma linha (ctlAtributo) por campo da TabelaInfo da layer. Aplicar
    /// passa as linhas para os campos e volta a ler os lookups com SQL.
    /// </summary>
    public class ctlListaAtributos : UserControl
    {
        private IVSVectorLayer _lyr;
        private Panel pnlCabecalho;
        private Panel pnlCampos;
        private Button btnAplicar;

        public ctlListaAtributos()
        {
            pnlCabecalho = new Panel();
            pnlCabecalho.Dock = DockStyle.Top;
            pnlCabecalho.Height = 20;
            Cabecalho("Campo", 6);
            Cabecalho("Descrição", 119);
            Cabecalho("Visível", 292);
            Cabecalho("Editável", 345);
            Cabecalho("Lookup", 408);

            pnlCampos = new Panel();
            pnlCampos.Name = "pnlCampos";
            pnlCampos.Dock = DockStyle.Fill;
            pnlCampos.AutoScroll = true;

            Panel pnlBotoes = new Panel();
            pnlBotoes.Dock = DockStyle.Bottom;
            pnlBotoes.Height = 32;
            btnAplicar = new Button();
            btnAplicar.Name = "btnAplicar";
            btnAplicar.Text = "Aplicar";
            btnAplicar.Size = new Size(80, 23);
            // The panel is not docked yet, so its default width is used here. The right anchor
            // keeps the 6 px margin once docking widens it.
            btnAplicar.Location = new Point(pnlBotoes.Width - 86, 5);
            btnAplicar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAplicar.Click += new EventHandler(btnAplicar_Click);
            pnlBotoes.Controls.Add(btnAplicar);

            // The Fill panel is added first so that the header and button panels, docked top and
            // bottom, are laid out before it takes the remaining space.
            Controls.Add(pnlCampos);
            Controls.Add(pnlCabecalho);
            Controls.Add(pnlBotoes);
        }

        private void Cabecalho(string texto, int x)
        {
            Label l = new Label();
            l.Text = texto;
            l.AutoSize = true;
            l.Location = new Point(x, 3);
            pnlCabecalho.Controls.Add(l);
        }

        /// <summary>
        /// Replaces every row. Each row is named after its field and placed directly below the
        /// previous one using the row's own height.
        /// </summary>
        public IVSVectorLayer lyr
        {
            get { return _lyr; }
            set
            {
                _lyr = value;
                pnlCampos.Controls.Clear();
                int top = 0;
                foreach (CampoInfo c in _lyr.ti.campos)
                {
                    ctlAtributo a = new ctlAtributo(c);
                    a.Name = c.nome;
                    a.Location = new Point(0, top);
                    top += a.Height;
                    pnlCampos.Controls.Add(a);
                }
            }
        }

        private void btnAplicar_Click(object sender, EventArgs e)
        {
            try
            {
                // The try covers the whole loop, so a failure leaves earlier rows saved and later
                // rows unsaved.
                foreach (ctlAtributo a in pnlCampos.Controls)
                {
                    a.Grava();
                    // The lookup is reloaded only after Grava, so it uses the field's new lookup
                    // settings. Fields without a lookup are skipped.
                    if (a.Campo.lookup != null)
                        _lyr.DataSourceVS.CarregaLookupSQL(a.Campo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Mensagens.ErroGravarPropriedades + "\n" + ex.Message);
            }
        }
    }
}
