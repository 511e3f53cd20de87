namespace RenleVan.LayerProperties
{
    partial class FrmPropertiesLayer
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPropertiesLayer));
            this.tabPropriedades = new System.Windows.Forms.TabControl();
            this.tbpDados = new System.Windows.Forms.TabPage();
            this.ctlDados1 = new ctlDados();
            this.tbpSimbolos = new System.Windows.Forms.TabPage();
            this.ctlSimbolo1 = new ctlLegendProperties();
            this.tbpAtributos = new System.Windows.Forms.TabPage();
            this.ctlListaAtributos1 = new ctlListaAtributos();
            this.tbpFiltro = new System.Windows.Forms.TabPage();
            this.ctlFiltro1 = new ctlFiltros();
            this.tbpRotulo = new System.Windows.Forms.TabPage();
            this.ctlRotulo1 = new ctlRotulo();
            this.tbpRaster = new System.Windows.Forms.TabPage();
            this.ctlRaster1 = new CtlRaster();
            this.tabPropriedades.SuspendLayout();
            this.tbpDados.SuspendLayout();
            this.tbpSimbolos.SuspendLayout();
            this.tbpAtributos.SuspendLayout();
            this.tbpFiltro.SuspendLayout();
            this.tbpRotulo.SuspendLayout();
            this.tbpRaster.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPropriedades
            // 
            resources.ApplyResources(this.tabPropriedades, "tabPropriedades");
            this.tabPropriedades.Controls.Add(this.tbpDados);
            this.tabPropriedades.Controls.Add(this.tbpSimbolos);
            this.tabPropriedades.Controls.Add(this.tbpAtributos);
            this.tabPropriedades.Controls.Add(this.tbpFiltro);
            this.tabPropriedades.Controls.Add(this.tbpRotulo);
            this.tabPropriedades.Controls.Add(this.tbpRaster);
            this.tabPropriedades.Name = "tabPropriedades";
            this.tabPropriedades.SelectedIndex = 0;
            // 
            // tbpDados
            // 
            resources.ApplyResources(this.tbpDados, "tbpDados");
            this.tbpDados.Controls.Add(this.ctlDados1);
            this.tbpDados.Name = "tbpDados";
            this.tbpDados.UseVisualStyleBackColor = true;
            // 
            // ctlDados1
            // 
            resources.ApplyResources(this.ctlDados1, "ctlDados1");
            this.ctlDados1.Name = "ctlDados1";
            // 
            // tbpSimbolos
            // 
            resources.ApplyResources(this.tbpSimbolos, "tbpSimbolos");
            this.tbpSimbolos.Controls.Add(this.ctlSimbolo1);
            this.tbpSimbolos.Name = "tbpSimbolos";
            this.tbpSimbolos.UseVisualStyleBackColor = true;
            // 
            // ctlSimbolo1
            // 
            resources.ApplyResources(this.ctlSimbolo1, "ctlSimbolo1");
            this.ctlSimbolo1.Name = "ctlSimbolo1";
            // 
            // tbpAtributos
            // 
            resources.ApplyResources(this.tbpAtributos, "tbpAtributos");
            this.tbpAtributos.Controls.Add(this.ctlListaAtributos1);
            this.tbpAtributos.Name = "tbpAtributos";
            this.tbpAtributos.UseVisualStyleBackColor = true;
            // 
            // ctlListaAtributos1
            // 
            resources.ApplyResources(this.ctlListaAtributos1, "ctlListaAtributos1");
            this.ctlListaAtributos1.Name = "ctlListaAtributos1";
            // 
            // tbpFiltro
            // 
            resources.ApplyResources(this.tbpFiltro, "tbpFiltro");
            this.tbpFiltro.Controls.Add(this.ctlFiltro1);
            this.tbpFiltro.Name = "tbpFiltro";
            this.tbpFiltro.UseVisualStyleBackColor = true;
            this.tbpFiltro.Enter += new System.EventHandler(this.tabPage4_Enter);
            // 
            // ctlFiltro1
            // 
            resources.ApplyResources(this.ctlFiltro1, "ctlFiltro1");
            this.ctlFiltro1.Name = "ctlFiltro1";
            // 
            // tbpRotulo
            // 
            resources.ApplyResources(this.tbpRotulo, "tbpRotulo");
            this.tbpRotulo.Controls.Add(this.ctlRotulo1);
            this.tbpRotulo.Name = "tbpRotulo";
            this.tbpRotulo.UseVisualStyleBackColor = true;
            // 
            // ctlRotulo1
            // 
            resources.ApplyResources(this.ctlRotulo1, "ctlRotulo1");
            this.ctlRotulo1.MinimumSize = new System.Drawing.Size(409, 323);
            this.ctlRotulo1.Name = "ctlRotulo1";
            // 
            // tbpRaster
            // 
            resources.ApplyResources(this.tbpRaster, "tbpRaster");
            this.tbpRaster.Controls.Add(this.ctlRaster1);
            this.tbpRaster.Name = "tbpRaster";
            this.tbpRaster.UseVisualStyleBackColor = true;
            // 
            // ctlRaster1
            // 
            resources.ApplyResources(this.ctlRaster1, "ctlRaster1");
            this.ctlRaster1.Name = "ctlRaster1";
            // 
            // FrmPropertiesLayer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabPropriedades);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmPropertiesLayer";
            this.Load += new System.EventHandler(this.FrmPropertiesVectorLayer_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmPropertiesVectorLayer_FormClosing);
            this.tabPropriedades.ResumeLayout(false);
            this.tbpDados.ResumeLayout(false);
            this.tbpSimbolos.ResumeLayout(false);
            this.tbpAtributos.ResumeLayout(false);
            this.tbpFiltro.ResumeLayout(false);
            this.tbpRotulo.ResumeLayout(false);
            this.tbpRaster.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tabPropriedades;
        private System.Windows.Forms.TabPage tbpDados;
        private System.Windows.Forms.TabPage tbpSimbolos;
        private System.Windows.Forms.TabPage tbpAtributos;
        private System.Windows.Forms.TabPage tbpFiltro;
        private System.Windows.Forms.TabPage tbpRotulo;
        private ctlFiltros ctlFiltro1;
        private ctlLegendProperties ctlSimbolo1;
        private ctlListaAtributos ctlListaAtributos1;
        private ctlDados ctlDados1;
        private ctlRotulo ctlRotulo1;
        private System.Windows.Forms.TabPage tbpRaster;
        private CtlRaster ctlRaster1;
    }
}
