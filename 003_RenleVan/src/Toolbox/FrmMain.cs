/*
 * Builds the main window and keeps its map tabs in step with the application's list of maps.
 * Command items go on a ribbon made on demand: each category gets a tab, placed by a fixed order,
 * and each subcategory gets a group box holding a tool strip. Switching map tabs sets
 * app.mapaActivo, and adding, removing, clearing and reordering maps update both tcMapas and
 * app.Mapas. The status bar holds fixed labels plus user fields added on request, and closing the
 * form calls app.Termina.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GrayIris.Utilities.UI.Controls;
using RenleVan.Core;

namespace RenleVan.Toolbox
{
    /// <summary>
    /// The main window: the ribbon (a tab per command Category, a group per SubCategory), one tab
    /// per map, and the status bar.
    /// </summary>
    public class FrmMain : Form, IMainForm
    {
        /// <summary>
        /// The order of the ribbon's tabs; other categories follow in the order they appear.
        /// </summary>
        private static readonly string[] OrdemCategorias = { "Projecto", "Mapa", "Layer", "Selecção", "Edição", "Ferramentas" };

        private ApplicationUI app;
        private TabControl tcRibbon;
        private YaTabControl tcMapas;
        internal MenuStrip mnuStrip;
        internal ToolStrip tlStrip;
        internal StatusStrip stStrip;
        internal ToolStripStatusLabel lblMensagem;
        internal ToolStripStatusLabel lblMedidas;
        internal ToolStripStatusLabel lblCoords;
        internal ToolStripStatusLabel lblGPS;
        internal ToolStripStatusLabel lblEscala;
        internal ToolStripStatusLabel lblVersoes;
        internal ToolStripProgressBar pbStatus;
        /// <summary>
        /// User status fields, where position in the list is the idx passed to MostraStatusUser.
        /// </summary>
        private List<ToolStripStatusLabel> lblUser = new List<ToolStripStatusLabel>();
        /// <summary>
        /// Counts maps added since the last LimpaMapas, only to name tabs; RemoveMapa does not
        /// lower it, so a name is not reused until the maps are cleared.
        /// </summary>
        private int numMapas;

        public FrmMain(ApplicationUI app)
        {
            this.app = app;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Text = "RenleVan";
            this.ClientSize = new Size(1260, 760);
            this.StartPosition = FormStartPosition.CenterScreen;

            tcMapas = new YaTabControl();
            tcMapas.Dock = DockStyle.Fill;
            tcMapas.SelectedIndexChanged += new EventHandler(tcMapas_SelectedIndexChanged);

            tlStrip = new ToolStrip();
            tlStrip.Visible = false;
            tlStrip.ItemAdded += new ToolStripItemEventHandler(strip_ItemAdded);

            tcRibbon = new TabControl();
            tcRibbon.Dock = DockStyle.Top;
            tcRibbon.Height = 112;

            mnuStrip = new MenuStrip();
            mnuStrip.Visible = false;
            mnuStrip.ItemAdded += new ToolStripItemEventHandler(strip_ItemAdded);

            stStrip = new StatusStrip();
            lblMensagem = new ToolStripStatusLabel();
            lblMensagem.Spring = true;
            lblMensagem.TextAlign = ContentAlignment.MiddleLeft;
            lblMedidas = new ToolStripStatusLabel();
            lblCoords = new ToolStripStatusLabel();
            lblGPS = new ToolStripStatusLabel();
            lblEscala = new ToolStripStatusLabel();
            lblVersoes = new ToolStripStatusLabel();
            pbStatus = new ToolStripProgressBar();
            pbStatus.Visible = false;
            stStrip.Items.AddRange(new ToolStripItem[] { lblMensagem, pbStatus, lblMedidas, lblCoords, lblGPS, lblEscala, lblVersoes });

            // Docked controls are laid out from the last added: the menu on top, then the ribbon.
            this.Controls.Add(tcMapas);
            this.Controls.Add(tlStrip);
            this.Controls.Add(tcRibbon);
            this.Controls.Add(mnuStrip);
            this.Controls.Add(stStrip);
            this.MainMenuStrip = mnuStrip;
            this.FormClosed += new FormClosedEventHandler(FrmMain_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The menu and tool strip start hidden and become visible with their first item.
        /// </summary>
        private void strip_ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            (sender as ToolStrip).Visible = true;
        }

        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            app.Termina();
        }

        /// <summary>
        /// Puts an item on the ribbon, in the tab of its category and the group of its
        /// subcategory, made on first use.
        /// </summary>
        internal void AdicionaItemRibbon(string categoria, string subCategoria, ToolStripItem item)
        {
            // "Geral" is not in OrdemCategorias, so its tab goes after the ordered ones present.
            if (string.IsNullOrEmpty(categoria))
                categoria = "Geral";
            // The string indexer looks pages up by Name and gives null when none matches, which is
            // why the new page's Name is set to the category.
            TabPage tp = tcRibbon.TabPages[categoria];
            if (tp == null)
            {
                tp = new TabPage(categoria);
                tp.Name = categoria;
                FlowLayoutPanel painel = new FlowLayoutPanel();
                painel.Dock = DockStyle.Fill;
                painel.WrapContents = false;
                painel.AutoScroll = true;
                tp.Controls.Add(painel);
                // Known categories go before the first tab whose category is unknown or later in
                // the order. Example: tabs Projecto, Layer, Geral and new "Mapa" (position 1):
                // Projecto (0) passes, Layer (2) stops the loop, so Mapa goes in at index 1.
                // Unknown categories go to the end.
                int pos = Array.IndexOf(OrdemCategorias, categoria);
                int idx = tcRibbon.TabPages.Count;
                if (pos >= 0)
                {
                    idx = 0;
                    while (idx < tcRibbon.TabPages.Count && Array.IndexOf(OrdemCategorias, tcRibbon.TabPages[idx].Name) >= 0
                        && Array.IndexOf(OrdemCategorias, tcRibbon.TabPages[idx].Name) < pos)
                        idx++;
                }
                tcRibbon.TabPages.Insert(idx, tp);
                // The first tab is selected again after every new tab.
                tcRibbon.SelectedIndex = 0;
            }
            // Each ribbon tab holds a single control, the panel made above, and each group box a
            // single tool strip.
            FlowLayoutPanel grupos = tp.Controls[0] as FlowLayoutPanel;
            string nomeGrupo = string.IsNullOrEmpty(subCategoria) ? categoria : subCategoria;
            GroupBox gb = grupos.Controls[nomeGrupo] as GroupBox;
            if (gb == null)
            {
                gb = new GroupBox();
                gb.Name = nomeGrupo;
                gb.Text = nomeGrupo;
                gb.Height = 68;
                ToolStrip ts = new ToolStrip();
                ts.Dock = DockStyle.Fill;
                ts.GripStyle = ToolStripGripStyle.Hidden;
                ts.BackColor = SystemColors.Control;
                ts.RenderMode = ToolStripRenderMode.System;
                ts.Font = gb.Font;
                gb.Controls.Add(ts);
                grupos.Controls.Add(gb);
            }
            ToolStrip strip = gb.Controls[0] as ToolStrip;
            strip.Items.Add(item);
            // The group is widened to fit all its items: 16 plus each item's preferred width and
            // horizontal margin, but never narrower than its title plus 16.
            int largura = 16;
            foreach (ToolStripItem i in strip.Items)
                largura += i.GetPreferredSize(Size.Empty).Width + i.Margin.Horizontal;
            gb.Width = Math.Max(largura, TextRenderer.MeasureText(nomeGrupo, gb.Font).Width + 16);
        }

        /// <summary>
        /// The text of the idx-th user field of the status bar; the fields are made as needed.
        /// </summary>
        internal void MostraStatusUser(int idx, string texto)
        {
            // Example: idx 2 with no fields yet makes three labels, each inserted just before
            // lblVersoes, so the versions label stays last.
            while (lblUser.Count <= idx)
            {
                ToolStripStatusLabel l = new ToolStripStatusLabel();
                stStrip.Items.Insert(stStrip.Items.IndexOf(lblVersoes), l);
                lblUser.Add(l);
            }
            lblUser[idx].Text = texto;
        }

        private void tcMapas_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A map page holds only the map's control.
            if (tcMapas.SelectedTab != null && tcMapas.SelectedTab.Controls.Count > 0)
                app.mapaActivo = tcMapas.SelectedTab.Controls[0] as IFrmMapa;
        }

        #region IMainForm

        /// <summary>
        /// The map gets a tab of its own, named "Mapa n", and is shown.
        /// </summary>
        public void AdicionaMapa(IFrmMapa fm)
        {
            numMapas++;
            YaTabPage tp = new YaTabPage();
            // Example: the third map added since the last clear is named with the Mapa message and
            // "3".
            tp.Text = Mensagens.Mapa + " " + numMapas;
            Control c = fm as Control;
            c.Dock = DockStyle.Fill;
            tp.Controls.Add(c);
            tcMapas.TabPages.Add(tp);
            tcMapas.SelectedTab = tp;
        }

        public void RemoveMapa(IFrmMapa fm)
        {
            // A map that still draws would lose its window under the drawing thread.
            while (fm.MapImage.IsRenderering)
                Application.DoEvents();
            fm.MapaDescarregado();
            // The page is read before it is removed, while the map control is still its child.
            TabPage tp = (fm as Control).Parent as TabPage;
            app.Mapas.Remove(fm);
            if (tp != null)
            {
                tcMapas.TabPages.Remove(tp);
                tp.Dispose();
            }
            // When the removed map was active, the first remaining map becomes active, or none.
            if (app.mapaActivo == fm)
                app.mapaActivo = app.Mapas.Count > 0 ? app.Mapas[0] : null;
        }

        public void LimpaMapas()
        {
            // A copy is iterated because RemoveMapa removes from app.Mapas.
            foreach (IFrmMapa fm in new List<IFrmMapa>(app.Mapas))
            {
                RemoveMapa(fm);
            }
            numMapas = 0;
            app.mapaActivo = null;
        }

        /// <summary>
        /// Puts the maps' tabs, and the application's list of maps, in the order given.
        /// </summary>
        public void OrdenaMapas(IFrmMapa[] mapas)
        {
            IFrmMapa activo = app.mapaActivo;
            tcMapas.SuspendLayout();
            // Each map's page is moved to index i, so after the loop the first pages follow the
            // array; pages of maps not in the array end up after them.
            for (int i = 0; i < mapas.Length; i++)
            {
                TabPage tp = (mapas[i] as Control).Parent as TabPage;
                tcMapas.TabPages.Remove(tp);
                tcMapas.TabPages.Insert(i, tp);
            }
            tcMapas.ResumeLayout();
            app.Mapas.Clear();
            app.Mapas.AddRange(mapas);
            if (activo != null)
            {
                // Under Mono a page taken out and put back stays hidden until another is chosen.
                TabPage tp = (activo as Control).Parent as TabPage;
                // Another page is selected first (the last if the active one is at 0, else the
                // first), so selecting the active page is a real change; with a single tab both
                // are the same page.
                tcMapas.SelectedIndex = tcMapas.TabPages.IndexOf(tp) == 0 ? tcMapas.TabCount - 1 : 0;
                tcMapas.SelectedTab = tp;
            }
        }

        /// <summary>
        /// A plugin found at start: its name and version are listed on the status bar.
        /// </summary>
        public void AdicionaVersaoSplash(string nome, Type tipo)
        {
            string texto = nome + " " + tipo.Assembly.GetName().Version;
            // Entries are joined with "; " in the order plugins are reported.
            lblVersoes.Text = string.IsNullOrEmpty(lblVersoes.Text) ? texto : lblVersoes.Text + "; " + texto;
        }

        public string Titulo
        {
            set { this.Text = value; }
        }

        #endregion
    }
}
