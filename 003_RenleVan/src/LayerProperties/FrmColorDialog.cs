/*
 * Lets a caller edit a fill color pair, an outline color pair, an outline width and two opacity
 * percentages in a modal form. The caller sets the properties and calls Mostra, which copies them
 * into the controls, lays out the color buttons and shows the form; on OK it reads the values
 * back, folding each opacity into the alpha channel. All four color buttons share one click
 * handler, and each opacity box re-alphas its two buttons as it changes. When StartText equals
 * EndText, only the start buttons are shown and the end colors copy the start ones.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
#endregion

namespace RenleVan.LayerProperties
{
    public class FrmColorDialog : Form
    {
        private IContainer components;
        private Label label1;
        private Button btnCorFundoInicial;
        private Button btnCorMargemInicial;
        private Label label2;
        private Label label3;
        private NumericUpDown nmEspessura;

        public FrmColorDialog()
        {
            InitializeComponent();
        }

        public Color OutlineEndColor {get;set;}
        public Color OutlineStartColor { get; set; }
        public Color EndColor { get; set; }
        public Color StartColor { get; set; }
        public int OutlineWidth { get; set; }
        public int OpacidadeMargem { get; set; }
        public int OpacidadeFundo { get; set; }
        public string StartText { get; set; }
        public string EndText { get; set; }

        public DialogResult Mostra()
        {
            this.btnCorFundoInicial.BackColor = StartColor;
            this.btnCorMargemInicial.BackColor = OutlineStartColor;
            this.btnCorFundoFinal.BackColor = EndColor;
            this.btnCorMargemFinal.BackColor = OutlineEndColor;
            // Negative widths become 0; the opacity values below are not clamped, so they must lie
            // within the controls' range or NumericUpDown throws. These assignments come after the
            // BackColor ones so that a ValueChanged handler re-alphas the colors just set.
            this.nmEspessura.Value = Math.Max(0, OutlineWidth);
            this.nmTransparenciaMargem.Value = OpacidadeMargem;
            this.nmTransparenciaFundo.Value = OpacidadeFundo;

            // Called directly, with null arguments, so the range layout matches
            // StartText and EndText before the dialog shows.
            MostraCoresFinais(null, null);

            var resultado = this.ShowDialog();

            if (resultado == DialogResult.OK)
            {
                OpacidadeMargem = (int)nmTransparenciaMargem.Value;
                OpacidadeFundo = (int)nmTransparenciaFundo.Value;
                // Percent to alpha: 50 gives 127.5, which Math.Round rounds to even as 128; 100
                // gives 255 and 0 gives 0.
                var opacidadeMarginAlpha = (int)Math.Round(OpacidadeMargem * 255 / (double)100, 0);
                var opacidadeFillAlpha = (int)Math.Round(OpacidadeFundo * 255 / (double)100, 0);
                StartColor = Color.FromArgb(opacidadeFillAlpha, btnCorFundoInicial.BackColor);
                OutlineStartColor = Color.FromArgb(opacidadeMarginAlpha, btnCorMargemInicial.BackColor);

                // With equal texts the end buttons are hidden, so the end colors mirror the start
                // ones instead of reading those buttons.
                if (this.StartText != this.EndText)
                {
                    EndColor = Color.FromArgb(opacidadeFillAlpha, btnCorFundoFinal.BackColor);
                    OutlineEndColor = Color.FromArgb(opacidadeMarginAlpha, btnCorMargemFinal.BackColor);
                }
                else
                {
                    EndColor = StartColor;
                    OutlineEndColor = OutlineStartColor;
                }

                OutlineWidth = (int)this.nmEspessura.Value;
            }

            return resultado;
        }
        private void btnCorFundo_Click(object sender, System.EventArgs e)
        {
            // The shared ColorDialog opens on its last picked color, not the button's. Cancel
            // leaves the button alone, and the alpha is reapplied from the opacity box when OK is
            // pressed.
            if (clrDlg.ShowDialog() == DialogResult.OK)
            {
                var btn = sender as Button;
                if (btn != null)
                {
                    btn.BackColor = clrDlg.Color;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, sizes and positions come from resources; btnAplicar and button2 close the modal
        /// form with OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmColorDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.btnCorFundoInicial = new System.Windows.Forms.Button();
            this.btnCorMargemInicial = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.nmEspessura = new System.Windows.Forms.NumericUpDown();
            this.button2 = new System.Windows.Forms.Button();
            this.btnAplicar = new System.Windows.Forms.Button();
            this.clrDlg = new System.Windows.Forms.ColorDialog();
            this.btnCorMargemFinal = new System.Windows.Forms.Button();
            this.btnCorFundoFinal = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.nmTransparenciaMargem = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.nmTransparenciaFundo = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nmEspessura)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmTransparenciaMargem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmTransparenciaFundo)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // btnCorFundoInicial
            // 
            this.btnCorFundoInicial.AccessibleDescription = null;
            this.btnCorFundoInicial.AccessibleName = null;
            resources.ApplyResources(this.btnCorFundoInicial, "btnCorFundoInicial");
            this.btnCorFundoInicial.BackgroundImage = null;
            this.btnCorFundoInicial.Font = null;
            this.btnCorFundoInicial.Name = "btnCorFundoInicial";
            this.btnCorFundoInicial.UseVisualStyleBackColor = true;
            this.btnCorFundoInicial.Click += new System.EventHandler(this.btnCorFundo_Click);
            // 
            // btnCorMargemInicial
            // 
            this.btnCorMargemInicial.AccessibleDescription = null;
            this.btnCorMargemInicial.AccessibleName = null;
            resources.ApplyResources(this.btnCorMargemInicial, "btnCorMargemInicial");
            this.btnCorMargemInicial.BackgroundImage = null;
            this.btnCorMargemInicial.Font = null;
            this.btnCorMargemInicial.Name = "btnCorMargemInicial";
            this.btnCorMargemInicial.UseVisualStyleBackColor = true;
            this.btnCorMargemInicial.Click += new System.EventHandler(this.btnCorFundo_Click);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // nmEspessura
            // 
            this.nmEspessura.AccessibleDescription = null;
            this.nmEspessura.AccessibleName = null;
            resources.ApplyResources(this.nmEspessura, "nmEspessura");
            this.nmEspessura.Font = null;
            this.nmEspessura.Name = "nmEspessura";
            // 
            // button2
            // 
            this.button2.AccessibleDescription = null;
            this.button2.AccessibleName = null;
            resources.ApplyResources(this.button2, "button2");
            this.button2.BackgroundImage = null;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Font = null;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // btnAplicar
            // 
            this.btnAplicar.AccessibleDescription = null;
            this.btnAplicar.AccessibleName = null;
            resources.ApplyResources(this.btnAplicar, "btnAplicar");
            this.btnAplicar.BackgroundImage = null;
            this.btnAplicar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnAplicar.Font = null;
            this.btnAplicar.Name = "btnAplicar";
            this.btnAplicar.UseVisualStyleBackColor = true;
            // 
            // btnCorMargemFinal
            // 
            this.btnCorMargemFinal.AccessibleDescription = null;
            this.btnCorMargemFinal.AccessibleName = null;
            resources.ApplyResources(this.btnCorMargemFinal, "btnCorMargemFinal");
            this.btnCorMargemFinal.BackgroundImage = null;
            this.btnCorMargemFinal.Font = null;
            this.btnCorMargemFinal.Name = "btnCorMargemFinal";
            this.btnCorMargemFinal.UseVisualStyleBackColor = true;
            this.btnCorMargemFinal.Click += new System.EventHandler(this.btnCorFundo_Click);
            // 
            // btnCorFundoFinal
            // 
            this.btnCorFundoFinal.AccessibleDescription = null;
            this.btnCorFundoFinal.AccessibleName = null;
            resources.ApplyResources(this.btnCorFundoFinal, "btnCorFundoFinal");
            this.btnCorFundoFinal.BackgroundImage = null;
            this.btnCorFundoFinal.Font = null;
            this.btnCorFundoFinal.Name = "btnCorFundoFinal";
            this.btnCorFundoFinal.UseVisualStyleBackColor = true;
            this.btnCorFundoFinal.Click += new System.EventHandler(this.btnCorFundo_Click);
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Font = null;
            this.label5.Name = "label5";
            // 
            // nmTransparenciaMargem
            // 
            this.nmTransparenciaMargem.AccessibleDescription = null;
            this.nmTransparenciaMargem.AccessibleName = null;
            resources.ApplyResources(this.nmTransparenciaMargem, "nmTransparenciaMargem");
            this.nmTransparenciaMargem.Font = null;
            this.nmTransparenciaMargem.Name = "nmTransparenciaMargem";
            this.nmTransparenciaMargem.ValueChanged += new System.EventHandler(this.nmTransparenciaMargem_ValueChanged);
            // 
            // label6
            // 
            this.label6.AccessibleDescription = null;
            this.label6.AccessibleName = null;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Font = null;
            this.label6.Name = "label6";
            // 
            // nmTransparenciaFundo
            // 
            this.nmTransparenciaFundo.AccessibleDescription = null;
            this.nmTransparenciaFundo.AccessibleName = null;
            resources.ApplyResources(this.nmTransparenciaFundo, "nmTransparenciaFundo");
            this.nmTransparenciaFundo.Font = null;
            this.nmTransparenciaFundo.Name = "nmTransparenciaFundo";
            this.nmTransparenciaFundo.ValueChanged += new System.EventHandler(this.nmTransparenciaFundo_ValueChanged);
            // 
            // FrmColorDialog
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.nmTransparenciaFundo);
            this.Controls.Add(this.nmTransparenciaMargem);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnCorMargemFinal);
            this.Controls.Add(this.btnCorFundoFinal);
            this.Controls.Add(this.btnAplicar);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.nmEspessura);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnCorMargemInicial);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCorFundoInicial);
            this.Controls.Add(this.label1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.Name = "FrmColorDialog";
            ((System.ComponentModel.ISupportInitialize)(this.nmEspessura)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmTransparenciaMargem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmTransparenciaFundo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        private Button button2;
        private Button btnAplicar;
        private ColorDialog clrDlg;
        private Button btnCorMargemFinal;
        private Button btnCorFundoFinal;
        private Label label4;
        private Label label5;
        private NumericUpDown nmTransparenciaMargem;
        private Label label6;
        private NumericUpDown nmTransparenciaFundo;

        /// <summary>
        /// Start buttons are 88 wide when the end buttons and label5 are hidden, and 41 wide when
        /// they show.
        /// </summary>
        private void MostraCoresFinais(object sender, EventArgs e)
        {
            btnCorFundoFinal.Visible =
                btnCorMargemFinal.Visible =
                    this.StartText != this.EndText;

            if (this.StartText == this.EndText)
            {
                this.btnCorFundoInicial.Width =
                    this.btnCorMargemInicial.Width =
                        88;
                this.label5.Visible = false;
            }
            else
            {
                this.btnCorFundoInicial.Width =
                    this.btnCorMargemInicial.Width =
                        41;
                this.label5.Visible = true;
            }
        }

        /// <summary>
        /// Keeps each fill button's RGB and swaps only its alpha. OpacidadeFundo is updated at
        /// once, so it holds the new value even if the form is then cancelled.
        /// </summary>
        private void nmTransparenciaFundo_ValueChanged(object sender, EventArgs e)
        {
            OpacidadeFundo = (int)nmTransparenciaFundo.Value;
            var opacidadeAlpha = (int)Math.Round(OpacidadeFundo * 255 / (double)100, 0);
            btnCorFundoInicial.BackColor = Color.FromArgb(opacidadeAlpha, btnCorFundoInicial.BackColor);
            btnCorFundoFinal.BackColor = Color.FromArgb(opacidadeAlpha, btnCorFundoFinal.BackColor);
        }

        /// <summary>
        /// Same as the fill handler, for the two outline buttons and OpacidadeMargem.
        /// </summary>
        private void nmTransparenciaMargem_ValueChanged(object sender, EventArgs e)
        {
            OpacidadeMargem = (int)nmTransparenciaMargem.Value;
            var opacidadeAlpha = (int)Math.Round(OpacidadeMargem * 255 / (double)100, 0);
            btnCorMargemInicial.BackColor = Color.FromArgb(opacidadeAlpha, btnCorMargemInicial.BackColor);
            btnCorMargemFinal.BackColor = Color.FromArgb(opacidadeAlpha, btnCorMargemFinal.BackColor);
        }
    }
}
