namespace RenleVan.Edicao
{
    partial class CtlAzimute
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlAzimute));
            this.lblX = new System.Windows.Forms.Label();
            this.txtAzimute = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDistancia = new System.Windows.Forms.TextBox();
            this.btnPan = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnTerminar = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblX
            // 
            this.lblX.AccessibleDescription = null;
            this.lblX.AccessibleName = null;
            resources.ApplyResources(this.lblX, "lblX");
            this.lblX.Font = null;
            this.lblX.Name = "lblX";
            // 
            // txtAzimute
            // 
            this.txtAzimute.AccessibleDescription = null;
            this.txtAzimute.AccessibleName = null;
            resources.ApplyResources(this.txtAzimute, "txtAzimute");
            this.txtAzimute.BackgroundImage = null;
            this.txtAzimute.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtAzimute.Font = null;
            this.txtAzimute.Name = "txtAzimute";
            this.txtAzimute.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            this.txtAzimute.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ctlAzimute_KeyPress);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // txtDistancia
            // 
            this.txtDistancia.AccessibleDescription = null;
            this.txtDistancia.AccessibleName = null;
            resources.ApplyResources(this.txtDistancia, "txtDistancia");
            this.txtDistancia.BackgroundImage = null;
            this.txtDistancia.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDistancia.Font = null;
            this.txtDistancia.Name = "txtDistancia";
            this.txtDistancia.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            this.txtDistancia.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ctlAzimute_KeyPress);
            // 
            // btnPan
            // 
            this.btnPan.AccessibleDescription = null;
            this.btnPan.AccessibleName = null;
            resources.ApplyResources(this.btnPan, "btnPan");
            this.btnPan.BackgroundImage = null;
            this.btnPan.Font = null;
            this.btnPan.Name = "btnPan";
            this.btnPan.UseVisualStyleBackColor = true;
            this.btnPan.Click += new System.EventHandler(this.btnPan_Click);
            // 
            // btnOK
            // 
            this.btnOK.AccessibleDescription = null;
            this.btnOK.AccessibleName = null;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackgroundImage = null;
            this.btnOK.Font = null;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.AccessibleDescription = null;
            this.pictureBox1.AccessibleName = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackgroundImage = null;
            this.pictureBox1.Font = null;
            this.pictureBox1.ImageLocation = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // btnTerminar
            // 
            this.btnTerminar.AccessibleDescription = null;
            this.btnTerminar.AccessibleName = null;
            resources.ApplyResources(this.btnTerminar, "btnTerminar");
            this.btnTerminar.BackgroundImage = null;
            this.btnTerminar.Font = null;
            this.btnTerminar.Name = "btnTerminar";
            this.btnTerminar.UseVisualStyleBackColor = true;
            this.btnTerminar.Click += new System.EventHandler(this.btnTerminar_Click);
            // 
            // CtlAzimute
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.btnTerminar);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnPan);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtDistancia);
            this.Controls.Add(this.lblX);
            this.Controls.Add(this.txtAzimute);
            this.Controls.Add(this.label2);
            this.Font = null;
            this.Name = "CtlAzimute";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ctlAzimute_KeyPress);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblX;
        private System.Windows.Forms.TextBox txtAzimute;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDistancia;
        private System.Windows.Forms.Button btnPan;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnTerminar;
    }
}
