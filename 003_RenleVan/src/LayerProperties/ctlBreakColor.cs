/*
 * Shows a preview swatch of a two-colour gradient fill and its gradient outline, with all settings
 * held by an owned FrmColorDialog. Every colour, width, opacity and text property reads and writes
 * that dialog directly, so values set in code and values chosen in the dialog are the same state.
 * Clicking the control opens the dialog and repaints only when it returns OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace RenleVan.LayerProperties
{
    public class ctlBreakColor : System.Windows.Forms.UserControl
    {
        #region Campos 

        private int _espessura ;
        /// <summary>
        /// Created in the constructor after InitializeComponent and never reassigned, so the dialog
        /// reopens with the last chosen values.
        /// </summary>
        private FrmColorDialog frm;

        #endregion

        public ctlBreakColor()
        {

            InitializeComponent();
           frm = new FrmColorDialog();
        }

        public Color EndColor
        {
            get { return frm.EndColor; }
            set { frm.EndColor = value; }
        }

        public Color StartColor
        {
            get { return frm.StartColor; }
            set { frm.StartColor = value; }
        }

        public Color OutlineEndColor
        {
            get { return frm.OutlineEndColor; }
            set { frm.OutlineEndColor = value; }
        }

        public Color OutlineStartColor
        {
            get { return frm.OutlineStartColor; }
            set { frm.OutlineStartColor = value; }
        }

        public int OutlineWidth
        {
            get { return frm.OutlineWidth; }
            set { frm.OutlineWidth = value; }
        }

        public int OpacidadeMargem
        {
            get { return frm.OpacidadeMargem; }
            set { frm.OpacidadeMargem = value; }
        }

        public int OpacidadeFundo
        {
            get { return frm.OpacidadeFundo; }
            set { frm.OpacidadeFundo = value; }
        }

        public string StartText
        {
            get { return frm.StartText; }
            set { frm.StartText = value; }
        }

        public string EndText
        {
            get { return frm.EndText; }
            set { frm.EndText = value; }
        }

        private void ctlBreakColor_Resize(object sender, System.EventArgs e)
        {
        }

        public int Espessura
        {
            get { return _espessura; }
            set
            {
                _espessura = value;
                ctlBreakColor_Resize(null, null);

            }
        }


        private void pnlFundo_Click(object sender, System.EventArgs e)
        {
            if( frm.Mostra() == DialogResult.OK) this.Refresh ();
        }

        private void pnlFundo_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            using (Graphics g = e.Graphics)
            {
                // Both brushes are sized to the whole control, so the inner area shows the slice
                // of the fill gradient between its edges rather than stretching the gradient to
                // the inset rectangle.
                Rectangle rec = new Rectangle(new Point(0, 0), this.Size);
                // fundo
                LinearGradientBrush bkMargem = new LinearGradientBrush(rec, frm.OutlineStartColor, frm.OutlineEndColor,
                    LinearGradientMode.Horizontal);


                g.FillRectangle(bkMargem, rec);
                // The outline band is OutlineWidth pixels wide but capped at 4. At the designer
                // size of 510 by 220 with OutlineWidth 10, i is 4 and the inner rectangle is (4,
                // 4, 502, 212); with 0, the fill covers the whole control and no outline shows.
                int i = Math.Min(4, frm.OutlineWidth);
                LinearGradientBrush fore = new LinearGradientBrush(rec, frm.StartColor, frm.EndColor,
                    LinearGradientMode.Horizontal);

                Rectangle rec2 = new Rectangle(i, i, this.Width - 2 * i, this.Height - 2 * i);
                // White is painted first so that colours with partial alpha in the fill gradient
                // blend against white rather than against the outline.
                g.FillRectangle(new SolidBrush(Color.White), rec2);

                g.FillRectangle(fore, rec2);
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ctlBreakColor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ctlBreakColor";
            this.Size = new System.Drawing.Size(510, 220);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlFundo_Paint);
            this.Click += new System.EventHandler(this.pnlFundo_Click);
            this.Resize += new System.EventHandler(this.ctlBreakColor_Resize);
            this.ResumeLayout(false);
        }
        #endregion

    }
}
