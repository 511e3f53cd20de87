namespace RenleVan.Edicao
{
    partial class FrmEditarSeleccionados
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmEditarSeleccionados));
            this.lstFeatures = new System.Windows.Forms.ListBox();
            this.ctlEditarAtributos1 = new CtlEditarAtributos();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpAtributos = new System.Windows.Forms.TabPage();
            this.tpGeometria = new System.Windows.Forms.TabPage();
            this.ctlEditarGeometria1 = new CtlEditarGeometria();
            this.tabControl1.SuspendLayout();
            this.tpAtributos.SuspendLayout();
            this.tpGeometria.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstFeatures
            // 
            resources.ApplyResources(this.lstFeatures, "lstFeatures");
            this.lstFeatures.FormattingEnabled = true;
            this.lstFeatures.Name = "lstFeatures";
            this.lstFeatures.SelectedIndexChanged += new System.EventHandler(this.lstFeatures_SelectedIndexChanged);
            // 
            // ctlEditarAtributos1
            // 
            resources.ApplyResources(this.ctlEditarAtributos1, "ctlEditarAtributos1");
            this.ctlEditarAtributos1.Name = "ctlEditarAtributos1";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpAtributos);
            this.tabControl1.Controls.Add(this.tpGeometria);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tpAtributos
            // 
            this.tpAtributos.Controls.Add(this.ctlEditarAtributos1);
            resources.ApplyResources(this.tpAtributos, "tpAtributos");
            this.tpAtributos.Name = "tpAtributos";
            this.tpAtributos.UseVisualStyleBackColor = true;
            // 
            // tpGeometria
            // 
            this.tpGeometria.Controls.Add(this.ctlEditarGeometria1);
            resources.ApplyResources(this.tpGeometria, "tpGeometria");
            this.tpGeometria.Name = "tpGeometria";
            this.tpGeometria.UseVisualStyleBackColor = true;
            // 
            // ctlEditarGeometria1
            // 
            resources.ApplyResources(this.ctlEditarGeometria1, "ctlEditarGeometria1");
            this.ctlEditarGeometria1.MinimumSize = new System.Drawing.Size(435, 342);
            this.ctlEditarGeometria1.Name = "ctlEditarGeometria1";
            // 
            // FrmEditarSeleccionados
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.lstFeatures);
            this.Name = "FrmEditarSeleccionados";
            this.tabControl1.ResumeLayout(false);
            this.tpAtributos.ResumeLayout(false);
            this.tpGeometria.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox lstFeatures;
        private CtlEditarAtributos ctlEditarAtributos1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpAtributos;
        private System.Windows.Forms.TabPage tpGeometria;
        private CtlEditarGeometria ctlEditarGeometria1;
    }
}
