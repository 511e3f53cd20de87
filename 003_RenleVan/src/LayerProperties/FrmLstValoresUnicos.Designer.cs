namespace RenleVan.LayerProperties
{
    partial class FrmLstValoresUnicos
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLstValoresUnicos));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.chkValoresUnicos = new System.Windows.Forms.CheckedListBox();
            this.btnSelecionarTodos = new System.Windows.Forms.Button();
            this.btnAdicionar = new System.Windows.Forms.Button();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.chkValoresUnicos);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.btnSelecionarTodos);
            this.splitContainer1.Panel2.Controls.Add(this.btnAdicionar);
            // 
            // chkValoresUnicos
            // 
            this.chkValoresUnicos.CheckOnClick = true;
            resources.ApplyResources(this.chkValoresUnicos, "chkValoresUnicos");
            this.chkValoresUnicos.FormattingEnabled = true;
            this.chkValoresUnicos.Name = "chkValoresUnicos";
            // 
            // btnSelecionarTodos
            // 
            resources.ApplyResources(this.btnSelecionarTodos, "btnSelecionarTodos");
            this.btnSelecionarTodos.Name = "btnSelecionarTodos";
            this.btnSelecionarTodos.UseVisualStyleBackColor = true;
            this.btnSelecionarTodos.Click += new System.EventHandler(this.btnSelecionarTodos_Click);
            // 
            // btnAdicionar
            // 
            resources.ApplyResources(this.btnAdicionar, "btnAdicionar");
            this.btnAdicionar.Name = "btnAdicionar";
            this.btnAdicionar.UseVisualStyleBackColor = true;
            this.btnAdicionar.Click += new System.EventHandler(this.btnAdicionar_Click);
            // 
            // FrmLstValoresUnicos
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "FrmLstValoresUnicos";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button btnAdicionar;
        private System.Windows.Forms.CheckedListBox chkValoresUnicos;
        private System.Windows.Forms.Button btnSelecionarTodos;
    }
}
