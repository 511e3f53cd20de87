using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenleVan
{
    partial class FrmQueryCarrega
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmQueryCarrega));
            this.lstQuerys = new System.Windows.Forms.ListBox();
            this.btnCarregar = new System.Windows.Forms.Button();
            this.btnApagar = new System.Windows.Forms.Button();
            this.btnFechar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstQuerys
            // 
            this.lstQuerys.AccessibleDescription = null;
            this.lstQuerys.AccessibleName = null;
            resources.ApplyResources(this.lstQuerys, "lstQuerys");
            this.lstQuerys.BackgroundImage = null;
            this.lstQuerys.Font = null;
            this.lstQuerys.FormattingEnabled = true;
            this.lstQuerys.Name = "lstQuerys";
            // 
            // btnCarregar
            // 
            this.btnCarregar.AccessibleDescription = null;
            this.btnCarregar.AccessibleName = null;
            resources.ApplyResources(this.btnCarregar, "btnCarregar");
            this.btnCarregar.BackgroundImage = null;
            this.btnCarregar.Font = null;
            this.btnCarregar.Name = "btnCarregar";
            this.btnCarregar.UseVisualStyleBackColor = true;
            this.btnCarregar.Click += new System.EventHandler(this.btnCarregar_Click);
            // 
            // btnApagar
            // 
            this.btnApagar.AccessibleDescription = null;
            this.btnApagar.AccessibleName = null;
            resources.ApplyResources(this.btnApagar, "btnApagar");
            this.btnApagar.BackgroundImage = null;
            this.btnApagar.Font = null;
            this.btnApagar.Name = "btnApagar";
            this.btnApagar.UseVisualStyleBackColor = true;
            this.btnApagar.Click += new System.EventHandler(this.btnApagar_Click);
            // 
            // btnFechar
            // 
            this.btnFechar.AccessibleDescription = null;
            this.btnFechar.AccessibleName = null;
            resources.ApplyResources(this.btnFechar, "btnFechar");
            this.btnFechar.BackgroundImage = null;
            this.btnFechar.Font = null;
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            this.btnFechar.Click += new System.EventHandler(this.btnFechar_Click);
            // 
            // FrmQueryCarrega
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.btnFechar);
            this.Controls.Add(this.btnApagar);
            this.Controls.Add(this.btnCarregar);
            this.Controls.Add(this.lstQuerys);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FrmQueryCarrega";
            this.Load += new System.EventHandler(this.FrmQueryCarrega_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox lstQuerys;
        private System.Windows.Forms.Button btnCarregar;
        private System.Windows.Forms.Button btnApagar;
        private Button btnFechar;
    }
}
