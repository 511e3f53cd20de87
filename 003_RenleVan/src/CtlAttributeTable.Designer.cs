namespace RenleVan
{
    partial class CtlAttributeTable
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

        #region Código gerado pelo Windows Form Designer

        /// <summary> 
        /// Método necessário para suporte do Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlAttributeTable));
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.cbMostra = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lblRegSelecionado = new System.Windows.Forms.Label();
			this.lblRegTotal = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataGridView1
			// 
			this.dataGridView1.AccessibleDescription = null;
			this.dataGridView1.AccessibleName = null;
			resources.ApplyResources(this.dataGridView1, "dataGridView1");
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.AllowUserToOrderColumns = true;
			this.dataGridView1.BackgroundImage = null;
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Font = null;
			this.dataGridView1.MultiSelect = false;
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.ReadOnly = true;
			this.dataGridView1.RowTemplate.Height = 18;
			this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView1.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseClick);
			this.dataGridView1.CellMouseMove += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseMove);
			this.dataGridView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseUp);
			this.dataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView1_CellPainting);
			// 
			// panel1
			// 
			this.panel1.AccessibleDescription = null;
			this.panel1.AccessibleName = null;
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackgroundImage = null;
			this.panel1.Controls.Add(this.cbMostra);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.lblRegSelecionado);
			this.panel1.Controls.Add(this.lblRegTotal);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Font = null;
			this.panel1.Name = "panel1";
			// 
			// cbMostra
			// 
			this.cbMostra.AccessibleDescription = null;
			this.cbMostra.AccessibleName = null;
			resources.ApplyResources(this.cbMostra, "cbMostra");
			this.cbMostra.BackgroundImage = null;
			this.cbMostra.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMostra.Font = null;
			this.cbMostra.FormattingEnabled = true;
			this.cbMostra.Items.AddRange(new object[] {
            resources.GetString("cbMostra.Items"),
            resources.GetString("cbMostra.Items1")});
			this.cbMostra.Name = "cbMostra";
			this.cbMostra.SelectedIndexChanged += new System.EventHandler(this.cbMostra_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			// 
			// lblRegSelecionado
			// 
			this.lblRegSelecionado.AccessibleDescription = null;
			this.lblRegSelecionado.AccessibleName = null;
			resources.ApplyResources(this.lblRegSelecionado, "lblRegSelecionado");
			this.lblRegSelecionado.Font = null;
			this.lblRegSelecionado.Name = "lblRegSelecionado";
			// 
			// lblRegTotal
			// 
			this.lblRegTotal.AccessibleDescription = null;
			this.lblRegTotal.AccessibleName = null;
			resources.ApplyResources(this.lblRegTotal, "lblRegTotal");
			this.lblRegTotal.Font = null;
			this.lblRegTotal.Name = "lblRegTotal";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// CtlAttributeTable
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.panel1);
			this.Font = null;
			this.Name = "CtlAttributeTable";
			this.Load += new System.EventHandler(this.frmAttributeTable_Load);
			this.Enter += new System.EventHandler(this.frmAttributeTable_Enter);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblRegTotal;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblRegSelecionado;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbMostra;
    }
}
