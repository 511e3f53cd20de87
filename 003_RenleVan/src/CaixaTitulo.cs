/*
 * Title bar control with a close label (X) and a minimize label (<), which raise ClickClose and
 * ClickMini when clicked. The labels are laid out along the longer side: in a row when the control
 * is wider than tall, otherwise in a column. The layout is redone on every resize and whenever
 * either label is shown or hidden. Painting adds a border after the normal paint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenleVan.Base;

namespace RenleVan
{
    public class CaixaTitulo : UserControl
    {
        bool _MostraFechar;
        bool _MostraMini;

        public CaixaTitulo()
        {
            InitializeComponent();
            this.BackColor = Color.FromArgb(206, 223, 247);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            PosicionaComponentes();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            VSUtils.DrawBorder(this);
        }


        /// <summary>
        /// Each visible label takes the next slot, starting 3 pixels in with a 3-pixel gap; a
        /// hidden label takes no slot. Example: at 100 by 20 with both labels shown and the X at
        /// its designer width of 15, the X sits at (3,3) and the &lt; at (21,3). The minimize
        /// cursor points west in a row and south in a column.
        /// </summary>
        protected void PosicionaComponentes()
        {
            if (this.Width > this.Height)
            {
                int pos = 3;
                if (MostraFechar)
                {
                    lblFechar.Location = new Point(pos, 3);
                    pos += lblFechar.Width + 3;
                }
                if (MostraMini)
                {
                    lblMini.Location = new Point(pos, 3);
                    lblMini.Cursor = Cursors.PanWest;
                }
            }
            else
            {
                int pos = 3;
                if (MostraFechar)
                {
                    lblFechar.Location = new Point(3, pos);
                    pos += lblFechar.Height + 3;
                }
                if (MostraMini)
                {
                    lblMini.Location = new Point(3, pos);
                    lblMini.Cursor = Cursors.PanSouth;
                }
            }

        }

        public bool MostraFechar
        {
            get { return _MostraFechar; }
            // The setters position the labels, so they rely on InitializeComponent having created
            // them, which the constructor does first.
            set 
            { 
                _MostraFechar = value;
                lblFechar.Visible = value;
                PosicionaComponentes();
            }
        }

        
        public bool MostraMini
        {
            get { return _MostraMini; }
            set 
            { 
                _MostraMini = value;
                lblMini.Visible = value;
                PosicionaComponentes();
            }
        }


        /// <summary>
        /// Dispara quando clica no botao de minimizar
        /// </summary>
       public event EventHandler  ClickMini;

       /// <summary>
       /// Dispara quando clica no x de fechar
       /// </summary>
       public event EventHandler ClickClose;

        private void lblFechar_Click(object sender, EventArgs e)
        {
            // The sender is this control rather than the label, and nothing is raised when no
            // handler is attached.
            if (ClickClose != null) ClickClose(this, e);
        }

        private void lblMini_Click(object sender, EventArgs e)
        {
            if (ClickMini != null) ClickMini(this, e);
         }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblFechar;
        private System.Windows.Forms.Label lblMini;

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

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.lblFechar = new System.Windows.Forms.Label();
            this.lblMini = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblFechar
            // 
            this.lblFechar.AutoSize = true;
            this.lblFechar.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblFechar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFechar.Location = new System.Drawing.Point(3, 0);
            this.lblFechar.Name = "lblFechar";
            this.lblFechar.Size = new System.Drawing.Size(15, 13);
            this.lblFechar.TabIndex = 0;
            this.lblFechar.Text = "X";
            this.lblFechar.Click += new System.EventHandler(this.lblFechar_Click);
            // 
            // lblMini
            // 
            this.lblMini.AutoSize = true;
            this.lblMini.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMini.Location = new System.Drawing.Point(4, 13);
            this.lblMini.Name = "lblMini";
            this.lblMini.Size = new System.Drawing.Size(14, 13);
            this.lblMini.TabIndex = 1;
            this.lblMini.Text = "<";
            this.lblMini.Click += new System.EventHandler(this.lblMini_Click);
            // 
            // CaixaTitulo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblMini);
            this.Controls.Add(this.lblFechar);
            this.Name = "CaixaTitulo";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion
    }
}
