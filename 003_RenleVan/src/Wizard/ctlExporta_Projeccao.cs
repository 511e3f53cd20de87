/*
 * The wizard step for the coordinate system to write. The constructor seeds dados.Projeccao with
 * the source layer's WKT, but only if it is still empty. Entra shows the current value, editable
 * only when the chosen exporter supports it, so the format step must already have set Exportador.
 * Sai stores the WKT the lookup finds for the text, or otherwise the text itself.
 */
using System.Windows.Forms;
using RenleVan.Core.Exportadores;
using SharpMap.CoordinateSystems;

namespace RenleVan.Wizard
{
    /// <summary>
    /// Passo do sistema de coordenadas a escrever (em WKT, ou um código EPSG conhecido), de início
    /// o do layer; só se escolhe quando o exportador o suporta.
    /// </summary>
    public class ctlExporta_Projeccao : UserControl, IPassoWizard
    {
        private DadosExportacao dados;
        private Label lblLayer;
        private TextBox txtProjeccao;

        public ctlExporta_Projeccao(DadosExportacao dados)
        {
            this.dados = dados;
            InitializeComponent();
            ICoordinateSystem cs = dados.LyrOrigem.DataSourceVS.CoordinateSystem;
            lblLayer.Text = Mensagens.SistemaCoordenadas + " - " + dados.LyrOrigem.LayerName + ": " + (cs != null ? cs.Name : Mensagens.NaoDefinido);
            // An existing value is kept, so leaving and re-creating the step does not overwrite an
            // edit.
            if (cs != null && dados.Projeccao == "")
                dados.Projeccao = cs.WKT;
        }

        private void InitializeComponent()
        {
            lblLayer = new Label();
            lblLayer.Dock = DockStyle.Top;
            lblLayer.Height = 24;
            txtProjeccao = new TextBox();
            txtProjeccao.Multiline = true;
            txtProjeccao.ScrollBars = ScrollBars.Vertical;
            txtProjeccao.Dock = DockStyle.Fill;
            this.Controls.Add(txtProjeccao);
            this.Controls.Add(lblLayer);
        }

        public string Titulo
        {
            get { return Mensagens.SistemaCoordenadas; }
        }

        public void Entra(FrmWizard wizard, bool avancar)
        {
            txtProjeccao.Text = dados.Projeccao;
            // When the exporter does not support it, the text box is disabled and Sai leaves
            // dados.Projeccao unchanged.
            txtProjeccao.Enabled = dados.Exportador.suportaProj;
        }

        public bool Sai()
        {
            if (dados.Exportador.suportaProj)
            {
                ICoordinateSystem cs = RenleVan.Core.SRID.SRID.GetCoordinateSystem(txtProjeccao.Text.Trim());
                // If the lookup recognises the text, such as a known EPSG code, its full WKT is
                // stored; otherwise the trimmed text is kept as typed.
                dados.Projeccao = cs != null ? cs.WKT : txtProjeccao.Text.Trim();
            }
            return true;
        }
    }
}
