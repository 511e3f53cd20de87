namespace RenleVan.Edicao
{
    partial class CtlEditarAtributos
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlEditarAtributos));
            this.pnl1 = new System.Windows.Forms.Panel();
            this.btnGravar = new System.Windows.Forms.Button();
            this.pnlControls = new System.Windows.Forms.Panel();
            this.pnl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl1
            // 
            this.pnl1.AccessibleDescription = null;
            this.pnl1.AccessibleName = null;
            resources.ApplyResources(this.pnl1, "pnl1");
            this.pnl1.BackgroundImage = null;
            this.pnl1.Controls.Add(this.btnGravar);
            this.pnl1.Font = null;
            this.pnl1.Name = "pnl1";
            // 
            // btnGravar
            // 
            this.btnGravar.AccessibleDescription = null;
            this.btnGravar.AccessibleName = null;
            resources.ApplyResources(this.btnGravar, "btnGravar");
            this.btnGravar.BackgroundImage = null;
            this.btnGravar.Font = null;
            this.btnGravar.Name = "btnGravar";
            this.btnGravar.UseVisualStyleBackColor = true;
            this.btnGravar.Click += new System.EventHandler(this.btnGravar_Click);
            // 
            // pnlControls
            // 
            this.pnlControls.AccessibleDescription = null;
            this.pnlControls.AccessibleName = null;
            resources.ApplyResources(this.pnlControls, "pnlControls");
            this.pnlControls.BackgroundImage = null;
            this.pnlControls.Font = null;
            this.pnlControls.Name = "pnlControls";
            // 
            // CtlEditarAtributos
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.pnlControls);
            this.Controls.Add(this.pnl1);
            this.Font = null;
            this.Name = "CtlEditarAtributos";
            this.pnl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnl1;
        private System.Windows.Forms.Button btnGravar;
        private System.Windows.Forms.Panel pnlControls;
    }
}
