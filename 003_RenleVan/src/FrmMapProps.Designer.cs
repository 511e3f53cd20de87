using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.ComponentModel;

namespace RenleVan
{
    partial class FrmMapProps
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMapProps));
            this.lblCS = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtNomeMapa = new System.Windows.Forms.TextBox();
            this.btnOKMapas = new System.Windows.Forms.Button();
            this.dlgCorSeleccao = new System.Windows.Forms.ColorDialog();
            this.pnlCorSeleccao = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.nmOpacidade = new System.Windows.Forms.NumericUpDown();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.lstMapas = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnMapUp = new System.Windows.Forms.Button();
            this.btnAplicarMapas = new System.Windows.Forms.Button();
            this.pnlPropsMapa = new System.Windows.Forms.Panel();
            this.button2 = new System.Windows.Forms.Button();
            this.btnMapDown = new System.Windows.Forms.Button();
            this.tcConfig = new System.Windows.Forms.TabControl();
            this.tpConfigUI = new System.Windows.Forms.TabPage();
            this.tpMapas = new System.Windows.Forms.TabPage();
            this.tpGeral = new System.Windows.Forms.TabPage();
            this.btnAplicarGeral = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.btnOKGeral = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nmOpacidade)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.pnlPropsMapa.SuspendLayout();
            this.tcConfig.SuspendLayout();
            this.tpMapas.SuspendLayout();
            this.tpGeral.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCS
            // 
            this.lblCS.AccessibleDescription = null;
            this.lblCS.AccessibleName = null;
            resources.ApplyResources(this.lblCS, "lblCS");
            this.lblCS.Font = null;
            this.lblCS.Name = "lblCS";
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // txtNomeMapa
            // 
            this.txtNomeMapa.AccessibleDescription = null;
            this.txtNomeMapa.AccessibleName = null;
            resources.ApplyResources(this.txtNomeMapa, "txtNomeMapa");
            this.txtNomeMapa.BackgroundImage = null;
            this.txtNomeMapa.Font = null;
            this.txtNomeMapa.Name = "txtNomeMapa";
            // 
            // btnOKMapas
            // 
            this.btnOKMapas.AccessibleDescription = null;
            this.btnOKMapas.AccessibleName = null;
            resources.ApplyResources(this.btnOKMapas, "btnOKMapas");
            this.btnOKMapas.BackgroundImage = null;
            this.btnOKMapas.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOKMapas.Font = null;
            this.btnOKMapas.Name = "btnOKMapas";
            this.btnOKMapas.UseVisualStyleBackColor = true;
            this.btnOKMapas.Click += new System.EventHandler(this.btnAplicarMapas_Click);
            // 
            // pnlCorSeleccao
            // 
            this.pnlCorSeleccao.AccessibleDescription = null;
            this.pnlCorSeleccao.AccessibleName = null;
            resources.ApplyResources(this.pnlCorSeleccao, "pnlCorSeleccao");
            this.pnlCorSeleccao.BackColor = System.Drawing.Color.FromArgb(255, 255, 128);
            this.pnlCorSeleccao.BackgroundImage = null;
            this.pnlCorSeleccao.Font = null;
            this.pnlCorSeleccao.Name = "pnlCorSeleccao";
            this.pnlCorSeleccao.Click += new System.EventHandler(this.pnlCorSeleccao_Click);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // nmOpacidade
            // 
            this.nmOpacidade.AccessibleDescription = null;
            this.nmOpacidade.AccessibleName = null;
            resources.ApplyResources(this.nmOpacidade, "nmOpacidade");
            this.nmOpacidade.Font = null;
            this.nmOpacidade.Name = "nmOpacidade";
            // 
            // checkBox1
            // 
            this.checkBox1.AccessibleDescription = null;
            this.checkBox1.AccessibleName = null;
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.BackgroundImage = null;
            this.checkBox1.Font = null;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // lstMapas
            // 
            this.lstMapas.AccessibleDescription = null;
            this.lstMapas.AccessibleName = null;
            resources.ApplyResources(this.lstMapas, "lstMapas");
            this.lstMapas.BackgroundImage = null;
            this.lstMapas.Font = null;
            this.lstMapas.FormattingEnabled = true;
            this.lstMapas.Name = "lstMapas";
            this.lstMapas.SelectedValueChanged += new System.EventHandler(this.lstMapas_SelectedValueChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.btnMapUp);
            this.groupBox1.Controls.Add(this.btnAplicarMapas);
            this.groupBox1.Controls.Add(this.pnlPropsMapa);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.btnMapDown);
            this.groupBox1.Controls.Add(this.btnOKMapas);
            this.groupBox1.Controls.Add(this.lstMapas);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnMapUp
            // 
            this.btnMapUp.AccessibleDescription = null;
            this.btnMapUp.AccessibleName = null;
            resources.ApplyResources(this.btnMapUp, "btnMapUp");
            this.btnMapUp.BackgroundImage = null;
            this.btnMapUp.Font = null;
            this.btnMapUp.Image = global::RenleVan.Properties.Resources.ArrowUp;
            this.btnMapUp.Name = "btnMapUp";
            this.btnMapUp.UseVisualStyleBackColor = true;
            this.btnMapUp.Click += new System.EventHandler(this.btnMapUp_Click);
            // 
            // btnAplicarMapas
            // 
            this.btnAplicarMapas.AccessibleDescription = null;
            this.btnAplicarMapas.AccessibleName = null;
            resources.ApplyResources(this.btnAplicarMapas, "btnAplicarMapas");
            this.btnAplicarMapas.BackgroundImage = null;
            this.btnAplicarMapas.Font = null;
            this.btnAplicarMapas.Name = "btnAplicarMapas";
            this.btnAplicarMapas.UseVisualStyleBackColor = true;
            this.btnAplicarMapas.Click += new System.EventHandler(this.btnAplicarMapas_Click);
            // 
            // pnlPropsMapa
            // 
            this.pnlPropsMapa.AccessibleDescription = null;
            this.pnlPropsMapa.AccessibleName = null;
            resources.ApplyResources(this.pnlPropsMapa, "pnlPropsMapa");
            this.pnlPropsMapa.BackgroundImage = null;
            this.pnlPropsMapa.Controls.Add(this.label4);
            this.pnlPropsMapa.Controls.Add(this.pnlCorSeleccao);
            this.pnlPropsMapa.Controls.Add(this.txtNomeMapa);
            this.pnlPropsMapa.Controls.Add(this.label2);
            this.pnlPropsMapa.Controls.Add(this.label1);
            this.pnlPropsMapa.Controls.Add(this.label3);
            this.pnlPropsMapa.Controls.Add(this.nmOpacidade);
            this.pnlPropsMapa.Controls.Add(this.lblCS);
            this.pnlPropsMapa.Font = null;
            this.pnlPropsMapa.Name = "pnlPropsMapa";
            // 
            // button2
            // 
            this.button2.AccessibleDescription = null;
            this.button2.AccessibleName = null;
            resources.ApplyResources(this.button2, "button2");
            this.button2.BackgroundImage = null;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Font = null;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // btnMapDown
            // 
            this.btnMapDown.AccessibleDescription = null;
            this.btnMapDown.AccessibleName = null;
            resources.ApplyResources(this.btnMapDown, "btnMapDown");
            this.btnMapDown.BackgroundImage = null;
            this.btnMapDown.Font = null;
            this.btnMapDown.Image = global::RenleVan.Properties.Resources.ArrowDown;
            this.btnMapDown.Name = "btnMapDown";
            this.btnMapDown.UseVisualStyleBackColor = true;
            this.btnMapDown.Click += new System.EventHandler(this.btnMapDown_Click);
            // 
            // tcConfig
            // 
            this.tcConfig.AccessibleDescription = null;
            this.tcConfig.AccessibleName = null;
            resources.ApplyResources(this.tcConfig, "tcConfig");
            this.tcConfig.BackgroundImage = null;
            this.tcConfig.Controls.Add(this.tpConfigUI);
            this.tcConfig.Controls.Add(this.tpMapas);
            this.tcConfig.Controls.Add(this.tpGeral);
            this.tcConfig.Font = null;
            this.tcConfig.HotTrack = true;
            this.tcConfig.Name = "tcConfig";
            this.tcConfig.SelectedIndex = 0;
            this.tcConfig.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            // 
            // tpConfigUI
            // 
            this.tpConfigUI.AccessibleDescription = null;
            this.tpConfigUI.AccessibleName = null;
            resources.ApplyResources(this.tpConfigUI, "tpConfigUI");
            this.tpConfigUI.BackgroundImage = null;
            this.tpConfigUI.Font = null;
            this.tpConfigUI.Name = "tpConfigUI";
            this.tpConfigUI.UseVisualStyleBackColor = true;
            // 
            // tpMapas
            // 
            this.tpMapas.AccessibleDescription = null;
            this.tpMapas.AccessibleName = null;
            resources.ApplyResources(this.tpMapas, "tpMapas");
            this.tpMapas.BackgroundImage = null;
            this.tpMapas.Controls.Add(this.groupBox1);
            this.tpMapas.Font = null;
            this.tpMapas.Name = "tpMapas";
            this.tpMapas.UseVisualStyleBackColor = true;
            // 
            // tpGeral
            // 
            this.tpGeral.AccessibleDescription = null;
            this.tpGeral.AccessibleName = null;
            resources.ApplyResources(this.tpGeral, "tpGeral");
            this.tpGeral.BackgroundImage = null;
            this.tpGeral.Controls.Add(this.btnAplicarGeral);
            this.tpGeral.Controls.Add(this.button3);
            this.tpGeral.Controls.Add(this.btnOKGeral);
            this.tpGeral.Controls.Add(this.checkBox1);
            this.tpGeral.Font = null;
            this.tpGeral.Name = "tpGeral";
            this.tpGeral.UseVisualStyleBackColor = true;
            // 
            // btnAplicarGeral
            // 
            this.btnAplicarGeral.AccessibleDescription = null;
            this.btnAplicarGeral.AccessibleName = null;
            resources.ApplyResources(this.btnAplicarGeral, "btnAplicarGeral");
            this.btnAplicarGeral.BackgroundImage = null;
            this.btnAplicarGeral.Font = null;
            this.btnAplicarGeral.Name = "btnAplicarGeral";
            this.btnAplicarGeral.UseVisualStyleBackColor = true;
            this.btnAplicarGeral.Click += new System.EventHandler(this.btnOKGeral_Click);
            // 
            // button3
            // 
            this.button3.AccessibleDescription = null;
            this.button3.AccessibleName = null;
            resources.ApplyResources(this.button3, "button3");
            this.button3.BackgroundImage = null;
            this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button3.Font = null;
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // btnOKGeral
            // 
            this.btnOKGeral.AccessibleDescription = null;
            this.btnOKGeral.AccessibleName = null;
            resources.ApplyResources(this.btnOKGeral, "btnOKGeral");
            this.btnOKGeral.BackgroundImage = null;
            this.btnOKGeral.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOKGeral.Font = null;
            this.btnOKGeral.Name = "btnOKGeral";
            this.btnOKGeral.UseVisualStyleBackColor = true;
            this.btnOKGeral.Click += new System.EventHandler(this.btnOKGeral_Click);
            // 
            // FrmMapProps
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.tcConfig);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMapProps";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FrmMapProps_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nmOpacidade)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.pnlPropsMapa.ResumeLayout(false);
            this.pnlPropsMapa.PerformLayout();
            this.tcConfig.ResumeLayout(false);
            this.tpMapas.ResumeLayout(false);
            this.tpGeral.ResumeLayout(false);
            this.tpGeral.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblCS;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtNomeMapa;
        private System.Windows.Forms.Button btnOKMapas;
        private System.Windows.Forms.ColorDialog dlgCorSeleccao;
        private System.Windows.Forms.Panel pnlCorSeleccao;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nmOpacidade;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.ListBox lstMapas;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnMapDown;
        private System.Windows.Forms.TabControl tcConfig;
        private System.Windows.Forms.TabPage tpGeral;
        private System.Windows.Forms.TabPage tpMapas;
        private System.Windows.Forms.TabPage tpConfigUI;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button btnOKGeral;
        private System.Windows.Forms.Panel pnlPropsMapa;
        private System.Windows.Forms.Button btnAplicarMapas;
        private System.Windows.Forms.Button btnAplicarGeral;
        private System.Windows.Forms.Button btnMapUp;
    }
}
