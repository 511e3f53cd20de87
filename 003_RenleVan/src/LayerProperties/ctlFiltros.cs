using System;
using System.Drawing;
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Separador Filtro: a expressão que escolhe as features da layer que são mostradas (o Filtro
    /// da layer, a DefinitionQuery do provider), escrita à mão ou construída no FrmQueryBuilder.
    /// Uma expressão que o provider não consegue ler é-lhe mostrada por ele ao aplicar.
    /// </summary>
    public class ctlFiltros : UserControl
    {
        public IMapControl mapimage;
        public IApplicationUI app;

        private IVSVectorLayer _lyr;
        private TextBox txtFiltro;
        private Button btnConstruir;
        private Button btnLimpar;
        private Button btnAplicar;

        public ctlFiltros()
        {
            // First, so the anchored controls keep their margins when the control is sized.
            Size = new Size(506, 272);
            Label l = new Label();
            l.Text = "Mostrar apenas as features que verificam:";
            l.AutoSize = true;
            l.Location = new Point(8, 8);
            txtFiltro = new TextBox();
            txtFiltro.Name = "txtFiltro";
            txtFiltro.Multiline = true;
            txtFiltro.ScrollBars = ScrollBars.Vertical;
            txtFiltro.Location = new Point(8, 28);
            txtFiltro.Size = new Size(490, 200);
            txtFiltro.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            btnConstruir = Botao("btnConstruir", "Construir...", 8);
            btnConstruir.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnConstruir.Click += new EventHandler(btnConstruir_Click);
            btnLimpar = Botao("btnLimpar", "Limpar", 94);
            btnLimpar.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            btnLimpar.Click += new EventHandler(btnLimpar_Click);
            btnAplicar = Botao("btnAplicar", "Aplicar", 418);
            btnAplicar.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            btnAplicar.Click += new EventHandler(btnAplicar_Click);
            Controls.Add(l);
            Controls.Add(txtFiltro);
        }

        private Button Botao(string nome, string texto, int x)
        {
            Button b = new Button();
            b.Name = nome;
            b.Text = texto;
            b.Size = new Size(80, 23);
            b.Location = new Point(x, 240);
            Controls.Add(b);
            return b;
        }

        public IVSVectorLayer lyr
        {
            get { return _lyr; }
            set
            {
                _lyr = value;
                txtFiltro.Text = _lyr.Filtro;
            }
        }

        private void btnConstruir_Click(object sender, EventArgs e)
        {
            using (FrmQueryBuilder f = new FrmQueryBuilder())
                txtFiltro.Text = f.Mostra(txtFiltro.Text, _lyr, app);
        }

        private void btnLimpar_Click(object sender, EventArgs e)
        {
            txtFiltro.Clear();
        }

        private void btnAplicar_Click(object sender, EventArgs e)
        {
            _lyr.Filtro = txtFiltro.Text.Trim();
            // Os rótulos da layer também passam pelo filtro.
            mapimage.Refresh(true);
        }
    }
}
