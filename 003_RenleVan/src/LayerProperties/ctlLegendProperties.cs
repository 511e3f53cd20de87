/*
 * Provides the Symbology tab of the layer properties. Setting leg copies the legend's colours into
 * local fields, lists the layer's fields and builds one LinhaClasse row per break. The user edits
 * the colours and rows without touching the legend. Aplicar validates the rows, writes the
 * colours, the field and a new breaks list into the legend, hands it to the layer through LyrLeg
 * and redraws. Classes can be added blank, built from chosen unique values of the field, or
 * removed row by row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Parser;
using RenleVan.Core;
using RenleVan.Core.MapControl;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Separador Simbologia: as cores de fundo e de margem do símbolo da legenda e as classes por
    /// valor de um campo (Legend.FieldName, Legend.Breaks), cada uma com as suas cores editadas
    /// num ctlBreakColor. Aplicar passa a legenda para a layer e redesenha o mapa.
    /// </summary>
    public class ctlLegendProperties : UserControl
    {
        /// <summary>
        /// Must be set before Aplicar, which redraws through it.
        /// </summary>
        public IMapControl mapImage;

        private Legend _leg;
        /// <summary>
        /// These hold the chosen fill and outline colours until Aplicar copies them into the
        /// legend.
        /// </summary>
        private Color fundo;
        private Color margem;
        private Button btnFundo;
        private Button btnMargem;
        private ComboBox cboCampo;
        private Button btnValores;
        private Button btnAdicionar;
        private Panel pnlClasses;
        private Button btnAplicar;
        /// <summary>
        /// One dialog serves both colour buttons. btnCor_Click seeds it with the colour of the
        /// button that was clicked.
        /// </summary>
        private ColorDialog dlgCor = new ColorDialog();

        public ctlLegendProperties()
        {
            // First, so the anchored controls keep their margins when the control is sized.
            Size = new Size(512, 330);
            GroupBox grpSimbolo = new GroupBox();
            grpSimbolo.Text = "Símbolo";
            grpSimbolo.Dock = DockStyle.Top;
            grpSimbolo.Height = 52;
            btnFundo = BotaoCor(grpSimbolo, "btnFundo", "Fundo:", 8);
            btnMargem = BotaoCor(grpSimbolo, "btnMargem", "Margem:", 150);

            GroupBox grpClasses = new GroupBox();
            grpClasses.Text = "Classes";
            grpClasses.Dock = DockStyle.Fill;
            // The size matches the space the Fill dock will give the group (330 minus 52 minus 32
            // is 246). That way the anchored pnlClasses keeps its margins when the group is
            // docked.
            grpClasses.Size = new Size(512, 246);
            Label l = new Label();
            l.Text = "Campo:";
            l.AutoSize = true;
            l.Location = new Point(8, 22);
            cboCampo = new ComboBox();
            cboCampo.Name = "cboCampo";
            cboCampo.DropDownStyle = ComboBoxStyle.DropDownList;
            cboCampo.Location = new Point(60, 19);
            cboCampo.Size = new Size(150, 21);
            btnValores = new Button();
            btnValores.Name = "btnValores";
            btnValores.Text = "Valores...";
            btnValores.Location = new Point(218, 18);
            btnValores.Size = new Size(90, 23);
            btnValores.Click += new EventHandler(btnValores_Click);
            btnAdicionar = new Button();
            btnAdicionar.Name = "btnAdicionar";
            btnAdicionar.Text = "Nova classe";
            btnAdicionar.Location = new Point(314, 18);
            btnAdicionar.Size = new Size(90, 23);
            btnAdicionar.Click += new EventHandler(btnAdicionar_Click);
            Panel pnlCabecalho = new Panel();
            pnlCabecalho.Location = new Point(4, 46);
            pnlCabecalho.Size = new Size(500, 16);
            Cabecalho(pnlCabecalho, "Cores", 2);
            Cabecalho(pnlCabecalho, "Valor inicial", 68);
            Cabecalho(pnlCabecalho, "Valor final", 174);
            Cabecalho(pnlCabecalho, "Rótulo", 280);
            pnlClasses = new Panel();
            pnlClasses.Name = "pnlClasses";
            pnlClasses.AutoScroll = true;
            pnlClasses.Location = new Point(4, 64);
            pnlClasses.Size = new Size(500, 170);
            pnlClasses.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            grpClasses.Controls.AddRange(new Control[] { l, cboCampo, btnValores, btnAdicionar, pnlCabecalho, pnlClasses });

            Panel pnlBotoes = new Panel();
            pnlBotoes.Dock = DockStyle.Bottom;
            pnlBotoes.Height = 32;
            btnAplicar = new Button();
            btnAplicar.Name = "btnAplicar";
            btnAplicar.Text = "Aplicar";
            btnAplicar.Size = new Size(80, 23);
            // The panel is not docked yet, so this uses its default width. The right anchor keeps
            // the button 6 px from the edge once docking widens the panel.
            btnAplicar.Location = new Point(pnlBotoes.Width - 86, 5);
            btnAplicar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAplicar.Click += new EventHandler(btnAplicar_Click);
            pnlBotoes.Controls.Add(btnAplicar);

            // Docking is laid out from the last-added control backwards. pnlBotoes and grpSimbolo
            // take the bottom and top first, and grpClasses, added first, fills what remains.
            Controls.Add(grpClasses);
            Controls.Add(grpSimbolo);
            Controls.Add(pnlBotoes);
        }

        /// <summary>
        /// Adds a label at x and a colour button 60 px to its right. Both buttons share
        /// btnCor_Click, which tells them apart by sender.
        /// </summary>
        private Button BotaoCor(Control pai, string nome, string texto, int x)
        {
            Label l = new Label();
            l.Text = texto;
            l.AutoSize = true;
            l.Location = new Point(x, 23);
            Button b = new Button();
            b.Name = nome;
            b.Location = new Point(x + 60, 18);
            b.Size = new Size(60, 23);
            b.Click += new EventHandler(btnCor_Click);
            pai.Controls.Add(l);
            pai.Controls.Add(b);
            return b;
        }

        private static void Cabecalho(Control pai, string texto, int x)
        {
            Label l = new Label();
            l.Text = texto;
            l.AutoSize = true;
            l.Location = new Point(x, 0);
            pai.Controls.Add(l);
        }

        /// <summary>
        /// Setting this requires a legend whose vslyr has field info. Index 0 of the combo is
        /// always Mensagens.Nenhum, meaning no field. If FieldName is not among the fields, IndexOf
        /// gives -1 and Math.Max selects Nenhum. Existing rows are dropped and rebuilt from Breaks.
        /// </summary>
        public Legend leg
        {
            get { return _leg; }
            set
            {
                _leg = value;
                fundo = _leg.BackColor;
                margem = _leg.LineColor;
                MostraCores();
                cboCampo.Items.Clear();
                cboCampo.Items.Add(Mensagens.Nenhum);
                foreach (CampoInfo c in _leg.vslyr.ti.campos)
                    cboCampo.Items.Add(c.nome);
                cboCampo.SelectedIndex = Math.Max(0, cboCampo.Items.IndexOf(_leg.FieldName));
                pnlClasses.Controls.Clear();
                foreach (LegendBreak br in _leg.Breaks)
                    AdicionaLinha(br);
            }
        }

        private void MostraCores()
        {
            // Os botões não mostram cores transparentes: a opacidade fica só na cor guardada.
            btnFundo.BackColor = Color.FromArgb(255, fundo);
            btnMargem.BackColor = Color.FromArgb(255, margem);
        }

        private void btnCor_Click(object sender, EventArgs e)
        {
            // The dialog opens on the current colour, including its alpha, of whichever button was
            // clicked. Cancel leaves both colours unchanged.
            dlgCor.Color = sender == btnFundo ? fundo : margem;
            if (dlgCor.ShowDialog() != DialogResult.OK)
                return;
            if (sender == btnFundo)
                fundo = dlgCor.Color;
            else
                margem = dlgCor.Color;
            MostraCores();
        }

        /// <summary>
        /// Index 0 is Nenhum, so that choice, or no selection at all, gives an empty field name.
        /// </summary>
        private string Campo
        {
            get { return cboCampo.SelectedIndex > 0 ? (string)cboCampo.SelectedItem : ""; }
        }

        private void AdicionaLinha(LegendBreak br)
        {
            LinhaClasse linha = new LinhaClasse(br);
            // Rows are stacked by count times height. AutoScrollPosition.Y is zero or negative
            // when the panel is scrolled, and positions are relative to the visible area. For
            // example, with 3 rows of 26 px scrolled down by 20, the new row goes at 78 − 20 = 58.
            linha.Location = new Point(0, pnlClasses.Controls.Count * linha.Height + pnlClasses.AutoScrollPosition.Y);
            linha.Remover += new EventHandler(linha_Remover);
            pnlClasses.Controls.Add(linha);
        }

        private void linha_Remover(object sender, EventArgs e)
        {
            // After a removal the remaining rows are re-stacked with the same formula, so no gap
            // is left.
            pnlClasses.Controls.Remove((Control)sender);
            for (int i = 0; i < pnlClasses.Controls.Count; i++)
                pnlClasses.Controls[i].Top = i * pnlClasses.Controls[i].Height + pnlClasses.AutoScrollPosition.Y;
        }

        /// <summary>
        /// Uma classe nova por cada valor escolhido na lista dos valores do campo.
        /// </summary>
        private void btnValores_Click(object sender, EventArgs e)
        {
            // Values can only be listed for a chosen field.
            if (Campo == "")
            {
                MessageBox.Show(Mensagens.NecessarioDefinirColuna);
                return;
            }
            FrmLstValoresUnicos f = new FrmLstValoresUnicos();
            f.Mostra(_leg.vslyr, Campo);
            // Each value in chkItems, after Mostra returns, becomes a single-value class. The
            // value is used as both start value and label, and the rows are appended after any
            // existing ones.
            for (int i = 0; i < f.chkItems.Count; i++)
            {
                LegendBreak br = new LegendBreak();
                br.ValorInicial = br.Rotulo = f.chkItems[i];
                // All classes get evenly spaced hues from CorClasse. The outline is the fill with
                // every channel halved, so (240,100,100) gets (120,50,50). The three-argument
                // FromArgb makes both colours opaque.
                br.StartColor = br.EndColor = CorClasse(i, f.chkItems.Count);
                br.OutlineStartColor = br.OutlineEndColor = Color.FromArgb(br.StartColor.R / 2, br.StartColor.G / 2, br.StartColor.B / 2);
                AdicionaLinha(br);
            }
            // Disposed only after chkItems has been read.
            f.Dispose();
        }

        private void btnAdicionar_Click(object sender, EventArgs e)
        {
            // Adds a blank row. Aplicar rejects it unless a start value is filled in.
            AdicionaLinha(new LegendBreak());
        }

        /// <summary>
        /// Tons claros espalhados pela roda das cores, um por classe.
        /// </summary>
        private static Color CorClasse(int i, int n)
        {
            // h runs over [0,6), one unit per hue sextant. x is the component that rises or falls
            // within that sextant. Math.Max avoids dividing by zero when n is 0. For example, with
            // n = 4 and i = 1, h is 1.5 and x is 1 − |1.5 mod 2 − 1| = 0.5, giving case 1.
            double h = 6.0 * i / Math.Max(1, n);
            double x = 1 - Math.Abs(h % 2 - 1);
            double[] rgb;
            switch ((int)h)
            {
                case 0: rgb = new double[] { 1, x, 0 }; break;
                case 1: rgb = new double[] { x, 1, 0 }; break;
                case 2: rgb = new double[] { 0, 1, x }; break;
                case 3: rgb = new double[] { 0, x, 1 }; break;
                case 4: rgb = new double[] { x, 0, 1 }; break;
                // Also covers h in [5,6), the last sextant.
                default: rgb = new double[] { 1, 0, x }; break;
            }
            // Each 0–1 component maps to 100–240, giving light tones. For example, (0.5,1,0)
            // becomes (170,240,100), and i = 0 gives (240,100,100).
            return Color.FromArgb((int)(100 + 140 * rgb[0]), (int)(100 + 140 * rgb[1]), (int)(100 + 140 * rgb[2]));
        }

        private void btnAplicar_Click(object sender, EventArgs e)
        {
            // Classes need a field to compare against. A legend with no classes may be applied
            // with Nenhum.
            if (pnlClasses.Controls.Count > 0 && Campo == "")
            {
                MessageBox.Show(Mensagens.NecessarioDefinirColuna);
                return;
            }
            // Every row is checked before any Grava call, because Grava writes into the legend's
            // own LegendBreak objects. A rejected row therefore leaves the legend untouched.
            foreach (LinhaClasse linha in pnlClasses.Controls)
            {
                if (linha.ValorInicial.Trim() == "")
                {
                    MessageBox.Show(Mensagens.NecessarioPreencherTodosCampos);
                    return;
                }
            }
            // Breaks come out in the panel's control order, which is the order the rows were
            // added.
            List<LegendBreak> classes = new List<LegendBreak>();
            foreach (LinhaClasse linha in pnlClasses.Controls)
                classes.Add(linha.Grava());
            _leg.BackColor = fundo;
            _leg.LineColor = margem;
            _leg.FieldName = Campo;
            _leg.Breaks = classes;
            // The legend fields are set first, so the layer receives the new colours, field and
            // breaks.
            _leg.vslyr.LyrLeg.AplicaPropriedades(_leg.vslyr);
            mapImage.Refresh(_leg.vslyr);
        }

        /// <summary>
        /// Uma classe da lista: as cores (ctlBreakColor, que abre o FrmColorDialog), os valores
        /// inicial e final e o rótulo.
        /// </summary>
        private class LinhaClasse : Panel
        {
            /// <summary>
            /// The same LegendBreak object that was passed in. Grava writes the edits back into it
            /// and returns it.
            /// </summary>
            private LegendBreak br;
            private ctlBreakColor cor;
            private TextBox txtInicial;
            private TextBox txtFinal;
            private TextBox txtRotulo;

            public event EventHandler Remover;

            public LinhaClasse(LegendBreak br)
            {
                this.br = br;
                cor = new ctlBreakColor();
                cor.Name = "cor";
                cor.Location = new Point(2, 3);
                cor.Size = new Size(60, 20);
                cor.StartColor = br.StartColor;
                cor.EndColor = br.EndColor;
                cor.OutlineStartColor = br.OutlineStartColor;
                cor.OutlineEndColor = br.OutlineEndColor;
                cor.OutlineWidth = br.Width;
                // The dialog shows opacity as a percentage of the 0–255 alpha, so 128 becomes
                // round(50.2) = 50.
                cor.OpacidadeFundo = (int)Math.Round(br.StartColor.A * 100 / 255.0);
                cor.OpacidadeMargem = (int)Math.Round(br.OutlineStartColor.A * 100 / 255.0);
                txtInicial = Caixa("txtInicial", 68, 100, br.ValorInicial);
                txtFinal = Caixa("txtFinal", 174, 100, br.ValorFinal);
                txtRotulo = Caixa("txtRotulo", 280, 150, br.Rotulo);
                txtInicial.TextChanged += new EventHandler(Valores_TextChanged);
                txtFinal.TextChanged += new EventHandler(Valores_TextChanged);
                // Called once by hand so the colour control gets its value texts before any typing
                // happens.
                Valores_TextChanged(null, null);
                Button btnRemover = new Button();
                btnRemover.Name = "btnRemover";
                btnRemover.Text = "X";
                btnRemover.Location = new Point(436, 2);
                btnRemover.Size = new Size(24, 22);
                // ctlLegendProperties subscribes in AdicionaLinha and removes this row from the
                // panel.
                btnRemover.Click += delegate { Remover(this, EventArgs.Empty); };
                Controls.Add(cor);
                Controls.Add(btnRemover);
                Size = new Size(470, 26);
            }

            private TextBox Caixa(string nome, int x, int largura, string texto)
            {
                TextBox t = new TextBox();
                t.Name = nome;
                t.Location = new Point(x, 3);
                t.Size = new Size(largura, 20);
                t.Text = texto;
                Controls.Add(t);
                return t;
            }

            public string ValorInicial
            {
                get { return txtInicial.Text; }
            }

            /// <summary>
            /// Sem valor final (ou igual ao inicial) a classe é de um só valor e o FrmColorDialog
            /// mostra só as cores iniciais.
            /// </summary>
            private void Valores_TextChanged(object sender, EventArgs e)
            {
                cor.StartText = txtInicial.Text;
                // An empty final value falls back to the start value, which marks a single-value
                // class.
                cor.EndText = txtFinal.Text == "" ? txtInicial.Text : txtFinal.Text;
            }

            public LegendBreak Grava()
            {
                // Values are trimmed but the label is kept as typed.
                br.ValorInicial = txtInicial.Text.Trim();
                br.ValorFinal = txtFinal.Text.Trim();
                br.Rotulo = txtRotulo.Text;
                br.StartColor = cor.StartColor;
                br.EndColor = cor.EndColor;
                br.OutlineStartColor = cor.OutlineStartColor;
                br.OutlineEndColor = cor.OutlineEndColor;
                br.Width = cor.OutlineWidth;
                return br;
            }
        }
    }
}
