namespace RenleVan.Edicao {
  partial class CtlEditarGeometria {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlEditarGeometria));
      this.grpGeometria = new System.Windows.Forms.GroupBox();
      this.btnApagarGeometria = new System.Windows.Forms.Button();
      this.btnFlashGeometria = new System.Windows.Forms.Button();
      this.trvGeometrias = new System.Windows.Forms.TreeView();
      this.grpVertices = new System.Windows.Forms.GroupBox();
      this.pnlVertices = new System.Windows.Forms.Panel();
      this.btnFlashVertice = new System.Windows.Forms.Button();
      this.btnApagar = new System.Windows.Forms.Button();
      this.btnAdicionar = new System.Windows.Forms.Button();
      this.lstVertices = new System.Windows.Forms.ListBox();
      this.pnlVertice = new System.Windows.Forms.Panel();
      this.lblY = new System.Windows.Forms.Label();
      this.lblX = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.btnAdicionarVertice = new System.Windows.Forms.Button();
      this.grpGeometria.SuspendLayout();
      this.grpVertices.SuspendLayout();
      this.pnlVertices.SuspendLayout();
      this.pnlVertice.SuspendLayout();
      this.SuspendLayout();
      // 
      // grpGeometria
      // 
      resources.ApplyResources(this.grpGeometria, "grpGeometria");
      this.grpGeometria.Controls.Add(this.btnApagarGeometria);
      this.grpGeometria.Controls.Add(this.btnFlashGeometria);
      this.grpGeometria.Controls.Add(this.trvGeometrias);
      this.grpGeometria.Name = "grpGeometria";
      this.grpGeometria.TabStop = false;
      // 
      // btnApagarGeometria
      // 
      resources.ApplyResources(this.btnApagarGeometria, "btnApagarGeometria");
      this.btnApagarGeometria.Name = "btnApagarGeometria";
      this.btnApagarGeometria.UseVisualStyleBackColor = true;
      this.btnApagarGeometria.Click += new System.EventHandler(this.btnApagarGeometria_Click);
      // 
      // btnFlashGeometria
      // 
      resources.ApplyResources(this.btnFlashGeometria, "btnFlashGeometria");
      this.btnFlashGeometria.Name = "btnFlashGeometria";
      this.btnFlashGeometria.UseVisualStyleBackColor = true;
      this.btnFlashGeometria.Click += new System.EventHandler(this.btnFlashGeometria_Click);
      // 
      // trvGeometrias
      // 
      resources.ApplyResources(this.trvGeometrias, "trvGeometrias");
      this.trvGeometrias.Name = "trvGeometrias";
      this.trvGeometrias.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trvGeometrias_AfterSelect);
      // 
      // grpVertices
      // 
      resources.ApplyResources(this.grpVertices, "grpVertices");
      this.grpVertices.Controls.Add(this.pnlVertices);
      this.grpVertices.Controls.Add(this.pnlVertice);
      this.grpVertices.MinimumSize = new System.Drawing.Size(249, 332);
      this.grpVertices.Name = "grpVertices";
      this.grpVertices.TabStop = false;
      // 
      // pnlVertices
      // 
      resources.ApplyResources(this.pnlVertices, "pnlVertices");
      this.pnlVertices.Controls.Add(this.btnFlashVertice);
      this.pnlVertices.Controls.Add(this.btnApagar);
      this.pnlVertices.Controls.Add(this.btnAdicionar);
      this.pnlVertices.Controls.Add(this.lstVertices);
      this.pnlVertices.Name = "pnlVertices";
      // 
      // btnFlashVertice
      // 
      resources.ApplyResources(this.btnFlashVertice, "btnFlashVertice");
      this.btnFlashVertice.Name = "btnFlashVertice";
      this.btnFlashVertice.UseVisualStyleBackColor = true;
      this.btnFlashVertice.Click += new System.EventHandler(this.btnFlash_Click);
      // 
      // btnApagar
      // 
      resources.ApplyResources(this.btnApagar, "btnApagar");
      this.btnApagar.Name = "btnApagar";
      this.btnApagar.UseVisualStyleBackColor = true;
      this.btnApagar.Click += new System.EventHandler(this.btnApagarVertice_Click);
      // 
      // btnAdicionar
      // 
      resources.ApplyResources(this.btnAdicionar, "btnAdicionar");
      this.btnAdicionar.Name = "btnAdicionar";
      this.btnAdicionar.UseVisualStyleBackColor = true;
      this.btnAdicionar.Click += new System.EventHandler(this.btnAdicionar_Click);
      // 
      // lstVertices
      // 
      resources.ApplyResources(this.lstVertices, "lstVertices");
      this.lstVertices.FormattingEnabled = true;
      this.lstVertices.Name = "lstVertices";
      // 
      // pnlVertice
      // 
      resources.ApplyResources(this.pnlVertice, "pnlVertice");
      this.pnlVertice.Controls.Add(this.lblY);
      this.pnlVertice.Controls.Add(this.lblX);
      this.pnlVertice.Controls.Add(this.label2);
      this.pnlVertice.Controls.Add(this.label3);
      this.pnlVertice.Controls.Add(this.btnAdicionarVertice);
      this.pnlVertice.Name = "pnlVertice";
      // 
      // lblY
      // 
      resources.ApplyResources(this.lblY, "lblY");
      this.lblY.Name = "lblY";
      // 
      // lblX
      // 
      resources.ApplyResources(this.lblX, "lblX");
      this.lblX.Name = "lblX";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // btnAdicionarVertice
      // 
      resources.ApplyResources(this.btnAdicionarVertice, "btnAdicionarVertice");
      this.btnAdicionarVertice.Name = "btnAdicionarVertice";
      this.btnAdicionarVertice.UseVisualStyleBackColor = true;
      // 
      // CtlEditarGeometria
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.grpVertices);
      this.Controls.Add(this.grpGeometria);
      this.MinimumSize = new System.Drawing.Size(435, 342);
      this.Name = "CtlEditarGeometria";
      this.grpGeometria.ResumeLayout(false);
      this.grpVertices.ResumeLayout(false);
      this.pnlVertices.ResumeLayout(false);
      this.pnlVertice.ResumeLayout(false);
      this.pnlVertice.PerformLayout();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.GroupBox grpGeometria;
    private System.Windows.Forms.TreeView trvGeometrias;
    private System.Windows.Forms.GroupBox grpVertices;
    private System.Windows.Forms.Panel pnlVertice;
    private System.Windows.Forms.Panel pnlVertices;
    private System.Windows.Forms.Button btnFlashVertice;
    private System.Windows.Forms.Button btnApagar;
    private System.Windows.Forms.Button btnAdicionar;
    private System.Windows.Forms.ListBox lstVertices;
    private System.Windows.Forms.Button btnAdicionarVertice;
    private System.Windows.Forms.Button btnFlashGeometria;
    private System.Windows.Forms.Button btnApagarGeometria;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    internal System.Windows.Forms.Label lblY;
    internal System.Windows.Forms.Label lblX;
  }
}
