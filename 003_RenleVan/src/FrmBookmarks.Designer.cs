namespace RenleVan
{
    partial class FrmBookmarks
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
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
        /// Método necessário para suporte do Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmBookmarks));
			this.btnAdicionar = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txtNome = new System.Windows.Forms.TextBox();
			this.lstBookmarks = new System.Windows.Forms.ListBox();
			this.btnRemover = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnAdicionar
			// 
			this.btnAdicionar.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnAdicionar, "btnAdicionar");
			this.btnAdicionar.Name = "btnAdicionar";
			this.btnAdicionar.UseVisualStyleBackColor = true;
			this.btnAdicionar.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// txtNome
			// 
			resources.ApplyResources(this.txtNome, "txtNome");
			this.txtNome.Name = "txtNome";
			this.txtNome.TextChanged += new System.EventHandler(this.txtNome_TextChanged);
			// 
			// lstBookmarks
			// 
			this.lstBookmarks.AllowDrop = true;
			resources.ApplyResources(this.lstBookmarks, "lstBookmarks");
			this.lstBookmarks.FormattingEnabled = true;
			this.lstBookmarks.Name = "lstBookmarks";
			this.lstBookmarks.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstBookmarks_MouseUp);
			this.lstBookmarks.DragDrop += new System.Windows.Forms.DragEventHandler(this.lstBookmarks_DragDrop);
			this.lstBookmarks.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lstBookmarks_MouseMove);
			this.lstBookmarks.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lstBookmarks_MouseDown);
			this.lstBookmarks.DragEnter += new System.Windows.Forms.DragEventHandler(this.lstBookmarks_DragEnter);
			this.lstBookmarks.SelectedValueChanged += new System.EventHandler(this.lstBookmarks_SelectedValueChanged);
			// 
			// btnRemover
			// 
			this.btnRemover.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnRemover, "btnRemover");
			this.btnRemover.Name = "btnRemover";
			this.btnRemover.UseVisualStyleBackColor = true;
			this.btnRemover.Click += new System.EventHandler(this.btnRemover_Click);
			// 
			// FrmBookmarks
			// 
			this.AcceptButton = this.btnAdicionar;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnRemover);
			this.Controls.Add(this.lstBookmarks);
			this.Controls.Add(this.txtNome);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnAdicionar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FrmBookmarks";
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnAdicionar;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtNome;
        private System.Windows.Forms.ListBox lstBookmarks;
        private System.Windows.Forms.Button btnRemover;
    }
}
