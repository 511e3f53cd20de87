/*
 * Modal dialog for a map's properties: it lists the application's maps, lets the user rename one,
 * set a selection colour and opacity for its vector layers' legends, and reorder the maps. A
 * general tab keeps one flag in the current user's registry, and a third tab hosts an embedded
 * configuration form. Choosing a map fills the property panel, and applying writes the panel back.
 * The OK buttons reuse the apply handlers and then close the dialog through their DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Design;
using Microsoft.Win32;
using System.Drawing;

namespace RenleVan
{
    public partial class FrmMapProps : Form
    {
        /// <summary>
        /// Set by Mostra; an IApplicationUI that is not an ApplicationUI leaves this null.
        /// </summary>
        internal ApplicationUI app;

        public FrmMapProps()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Map shown in the property panel; when null the panel is hidden and apply skips the
        /// property writes.
        /// </summary>
        private RenleVan.Core.IFrmMapa MapaSelecionado;
        /// <summary>
        /// Set by the up/down buttons so that apply passes the new list order to the main form.
        /// </summary>
        private bool OrdemMapasMudou;

        public static void Mostra(RenleVan.Core.IApplicationUI app)
        {
            FrmMapProps f = new FrmMapProps();
            f.app = app as ApplicationUI;
            RegistryKey r = Registry.CurrentUser.OpenSubKey("Software\\Ralnotix\\RenleVan\\Projectos");
            if (r != null)
            {
                // The value is read as a string and defaults to "true" when it is absent.
                f.checkBox1.Checked = bool.Parse(r.GetValue("Mostrar", "true") as string);
                r.Close();
            }
            f.ShowDialog();

        }

        /// <summary>
        /// The colour only sits on the panel until apply copies it into the legends.
        /// </summary>
        private void pnlCorSeleccao_Click(object sender, EventArgs e)
        {
            if (dlgCorSeleccao.ShowDialog() == DialogResult.OK)
            {
                pnlCorSeleccao.BackColor = dlgCorSeleccao.Color;
            }
        }

        private void FrmMapProps_Load(object sender, EventArgs e)
        {
            FrmConfigUI configUI = new FrmConfigUI();
            configUI.BackColor = System.Drawing.SystemColors.Window;
            // A form must stop being top-level before it can be parented to the tab page.
            configUI.TopLevel = false;
            configUI.Dock = DockStyle.Fill;
            configUI.Visible = true;
            configUI.FormBorderStyle = FormBorderStyle.None;
            configUI.Parent = tpConfigUI;
            configUI.Mostra(app);

            pnlPropsMapa.Visible = false;
            //carregar os mapas
            foreach (FrmMapa fmListarMapas in app.Mapas)
            {
                lstMapas.Items.Add(fmListarMapas);
            }
            lstMapas.DisplayMember = "Nome";
            // Selecting the active map raises lstMapas_SelectedValueChanged, which fills the
            // panel; an exception here is ignored so the dialog still opens.
            try
            {
                lstMapas.SelectedItem = app.mapaActivo;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shared by the general tab's OK and apply buttons; a registry write failure is shown in a
        /// message box.
        /// </summary>
        private void btnOKGeral_Click(object sender, EventArgs e)
        {
            try
            {
                RegistryKey r = Registry.CurrentUser.CreateSubKey("Software\\Ralnotix\\RenleVan\\Projectos");
                r.CreateSubKey("Software\\Ralnotix\\RenleVan\\Projectos");
                r.SetValue("Mostrar", checkBox1.Checked);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Mensagens.ErroEscreverNoRegistry + "\n" + ex.Message);
            }
            app.ProjectoAlterado = true;
        }

        /// <summary>
        /// Also runs when Load or the move buttons set SelectedItem.
        /// </summary>
        private void lstMapas_SelectedValueChanged(object sender, EventArgs e)
        {
            MapaSelecionado = lstMapas.SelectedItem as RenleVan.Core.IFrmMapa;
            if (MapaSelecionado == null)
                pnlPropsMapa.Visible = false;
            else
                pnlPropsMapa.Visible = true;

            if (MapaSelecionado != null)
            {
                lblCS.Text = MapaSelecionado.CoordinateSystem == null ? Mensagens.NaoDefinido : MapaSelecionado.CoordinateSystem.Name;
                txtNomeMapa.Text = MapaSelecionado.Nome;
                // Only the first legend of the first vector layer that has a legend supplies the
                // values shown.
                bool foundSel = false;
                foreach (RenleVan.Core.CtlLayerTOC c in MapaSelecionado.TOC.lstLayers)
                {
                    if ((c.Vslyr is RenleVan.Core.Layers.IVSVectorLayer) && ((c.Vslyr as RenleVan.Core.Layers.IVSVectorLayer).LyrLeg != null))
                        foreach (RenleVan.Core.Legend leg in (c.Vslyr as RenleVan.Core.Layers.IVSVectorLayer).LyrLeg.Legends)
                        {
                            // Alpha becomes a percentage: alpha 128 gives 12800 / 255 = 50.2,
                            // which rounds to 50.
                            int opacidade = Convert.ToInt32(Math.Round(((double)leg.corSel.A * 100) / 255, 0));
                            nmOpacidade.Value = opacidade;
                            pnlCorSeleccao.BackColor = Color.FromArgb(opacidade, leg.corSel);
                            foundSel = true;
                            break;
                        }
                    if (foundSel)
                        break;
                }
            }
        }

        /// <summary>
        /// Handles both the apply button and the maps tab's OK button.
        /// </summary>
        private void btnAplicarMapas_Click(object sender, EventArgs e)
        {
            if (MapaSelecionado != null)
            {
                MapaSelecionado.Nome = txtNomeMapa.Text;
                //Aplica a(s) cor(es)
                foreach (RenleVan.Core.CtlLayerTOC c in MapaSelecionado.TOC.lstLayers)
                {
                    if ((c.Vslyr is RenleVan.Core.Layers.IVSVectorLayer) && ((c.Vslyr as RenleVan.Core.Layers.IVSVectorLayer).LyrLeg != null))
                        foreach (RenleVan.Core.Legend leg in (c.Vslyr as RenleVan.Core.Layers.IVSVectorLayer).LyrLeg.Legends)
                        {
                            // Percentage back to alpha: 50 gives 50 * 255 / 100 = 127.5 as a
                            // decimal, and Math.Round takes it to 128; each legend of each vector
                            // layer gets this colour.
                            leg.corSel = Color.FromArgb(Convert.ToInt32(Math.Round(nmOpacidade.Value * 255 / 100, 0)), pnlCorSeleccao.BackColor);
                        }
                }

                app.ProjectoAlterado = true;
            }
            // Clearing and then restoring DisplayMember makes the list redraw its names, so a
            // rename shows at once.
            lstMapas.DisplayMember = "";
            lstMapas.DisplayMember = "Nome";
            if (OrdemMapasMudou)
            {
                // The array takes the list's current order; Load put one entry per map into the
                // list.
                RenleVan.Core.IFrmMapa[] mapas = new RenleVan.Core.IFrmMapa[app.Mapas.Count];
                lstMapas.Items.CopyTo(mapas, 0);
                app.MainForm.OrdenaMapas(mapas);
            }
        }

        private void btnMapDown_Click(object sender, EventArgs e)
        {
            int current = lstMapas.SelectedIndex;
            // The last item cannot move down: with three items, index 2 fails this check.
            if (current >= 0 && current < lstMapas.Items.Count - 1)
            {
                // Remove and reinsert one slot lower, so [A,B,C] with A selected becomes [B,A,C].
                object o = lstMapas.Items[current];
                lstMapas.Items.RemoveAt(current);
                lstMapas.Items.Insert(current + 1, o);
                // Reselecting keeps the moved map selected, so repeated clicks keep moving it.
                lstMapas.SelectedItem = o;
                OrdemMapasMudou = true;
            }
        }

        private void btnMapUp_Click(object sender, EventArgs e)
        {
            int current = lstMapas.SelectedIndex;
            // Index 0 cannot move up, and -1 means nothing is selected.
            if (current > 0)
            {
                object o = lstMapas.Items[current];
                lstMapas.Items.RemoveAt(current);
                lstMapas.Items.Insert(current - 1, o);
                lstMapas.SelectedItem = o;
                OrdemMapasMudou = true;
            }
        }
    }
}
