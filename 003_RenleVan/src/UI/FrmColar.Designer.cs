namespace RenleVan.UI
{
    partial class FrmColar
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmColar));
            this.btnCancelar = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbActualizar = new System.Windows.Forms.RadioButton();
            this.rbNovo = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbAtributos = new System.Windows.Forms.RadioButton();
            this.rbGeometriaAtributos = new System.Windows.Forms.RadioButton();
            this.rbGeometria = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancelar
            // 
            this.btnCancelar.AccessibleDescription = null;
            this.btnCancelar.AccessibleName = null;
            resources.ApplyResources(this.btnCancelar, "btnCancelar");
            this.btnCancelar.BackgroundImage = null;
            this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancelar.Font = null;
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.AccessibleDescription = null;
            this.btnOK.AccessibleName = null;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackgroundImage = null;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Font = null;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.rbActualizar);
            this.groupBox1.Controls.Add(this.rbNovo);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // rbActualizar
            // 
            this.rbActualizar.AccessibleDescription = null;
            this.rbActualizar.AccessibleName = null;
            resources.ApplyResources(this.rbActualizar, "rbActualizar");
            this.rbActualizar.BackgroundImage = null;
            this.rbActualizar.Font = null;
            this.rbActualizar.Name = "rbActualizar";
            this.rbActualizar.TabStop = true;
            this.rbActualizar.UseVisualStyleBackColor = true;
            // 
            // rbNovo
            // 
            this.rbNovo.AccessibleDescription = null;
            this.rbNovo.AccessibleName = null;
            resources.ApplyResources(this.rbNovo, "rbNovo");
            this.rbNovo.BackgroundImage = null;
            this.rbNovo.Checked = true;
            this.rbNovo.Font = null;
            this.rbNovo.Name = "rbNovo";
            this.rbNovo.TabStop = true;
            this.rbNovo.UseVisualStyleBackColor = true;
            this.rbNovo.CheckedChanged += new System.EventHandler(this.rbNovo_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.AccessibleDescription = null;
            this.groupBox2.AccessibleName = null;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackgroundImage = null;
            this.groupBox2.Controls.Add(this.rbAtributos);
            this.groupBox2.Controls.Add(this.rbGeometriaAtributos);
            this.groupBox2.Controls.Add(this.rbGeometria);
            this.groupBox2.Font = null;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // rbAtributos
            // 
            this.rbAtributos.AccessibleDescription = null;
            this.rbAtributos.AccessibleName = null;
            resources.ApplyResources(this.rbAtributos, "rbAtributos");
            this.rbAtributos.BackgroundImage = null;
            this.rbAtributos.Font = null;
            this.rbAtributos.Name = "rbAtributos";
            this.rbAtributos.TabStop = true;
            this.rbAtributos.UseVisualStyleBackColor = true;
            // 
            // rbGeometriaAtributos
            // 
            this.rbGeometriaAtributos.AccessibleDescription = null;
            this.rbGeometriaAtributos.AccessibleName = null;
            resources.ApplyResources(this.rbGeometriaAtributos, "rbGeometriaAtributos");
            this.rbGeometriaAtributos.BackgroundImage = null;
            this.rbGeometriaAtributos.Font = null;
            this.rbGeometriaAtributos.Name = "rbGeometriaAtributos";
            this.rbGeometriaAtributos.TabStop = true;
            this.rbGeometriaAtributos.UseVisualStyleBackColor = true;
            // 
            // rbGeometria
            // 
            this.rbGeometria.AccessibleDescription = null;
            this.rbGeometria.AccessibleName = null;
            resources.ApplyResources(this.rbGeometria, "rbGeometria");
            this.rbGeometria.BackgroundImage = null;
            this.rbGeometria.Checked = true;
            this.rbGeometria.Font = null;
            this.rbGeometria.Name = "rbGeometria";
            this.rbGeometria.TabStop = true;
            this.rbGeometria.UseVisualStyleBackColor = true;
            // 
            // FrmColar
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancelar);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.Name = "FrmColar";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnCancelar;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbActualizar;
        private System.Windows.Forms.RadioButton rbNovo;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbGeometriaAtributos;
        private System.Windows.Forms.RadioButton rbGeometria;
        private System.Windows.Forms.RadioButton rbAtributos;
    }
}
