using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RenleVan.Base;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.LayerFactory;
using RenleVan.Core.Layers.LayerInfoFactory;

namespace RenleVan
{
    /// <summary>
    /// O explorador do mapa: as pastas desta máquina à esquerda e, à direita, o que o núcleo sabe
    /// abrir na pasta escolhida: os ficheiros de layers (LayerFactory) e os layers das bases de
    /// dados (LayerInfoFactory, por exemplo os sub-layers de um DXF). Um duplo clique numa linha,
    /// ou arrastá-la para a lista de layers, acrescenta-a ao mapa.
    /// </summary>
    public class CtlExplorer : UserControl
    {
        private IApplicationUI app;
        private SplitContainer split;
        private TreeView tvPastas;
        internal ListView lstItems;

        public CtlExplorer()
        {
            tvPastas = new TreeView();
            tvPastas.Dock = DockStyle.Fill;
            tvPastas.HideSelection = false;
            tvPastas.BeforeExpand += new TreeViewCancelEventHandler(tvPastas_BeforeExpand);
            tvPastas.AfterSelect += new TreeViewEventHandler(tvPastas_AfterSelect);

            lstItems = new ListView();
            lstItems.Dock = DockStyle.Fill;
            lstItems.View = View.Details;
            lstItems.FullRowSelect = true;
            lstItems.HideSelection = false;
            lstItems.Columns.Add("Nome", 180);
            lstItems.Columns.Add("Geometria", 90);
            lstItems.Columns.Add("Extensão", 220);
            lstItems.Columns.Add("Projecção", 160);
            lstItems.DoubleClick += new EventHandler(lstItems_DoubleClick);
            lstItems.ItemDrag += new ItemDragEventHandler(lstItems_ItemDrag);

            split = new SplitContainer();
            split.Size = new System.Drawing.Size(770, 150);
            split.FixedPanel = FixedPanel.Panel1;
            split.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(tvPastas);
            split.Panel2.Controls.Add(lstItems);
            split.SplitterDistance = 200;
            Controls.Add(split);
        }

        /// <summary>
        /// Mostra as raízes das pastas; a lista de layers do mapa passa a aceitar as linhas.
        /// </summary>
        public void Mostra(IApplicationUI app)
        {
            this.app = app;
            tvPastas.Nodes.Clear();
            foreach (string d in Directory.GetLogicalDrives())
                NovaPasta(tvPastas.Nodes, d, d);
            FrmMapa fm = Mapa;
            if (fm != null)
            {
                fm.TOC.DragEnter += new DragEventHandler(TOC_DragEnter);
                fm.TOC.DragDrop += new DragEventHandler(TOC_DragDrop);
            }
        }

        /// <summary>
        /// O mapa onde o explorador está.
        /// </summary>
        private FrmMapa Mapa
        {
            get
            {
                Control c = Parent;
                while (c != null && !(c is FrmMapa))
                    c = c.Parent;
                return c as FrmMapa;
            }
        }

        /// <summary>
        /// The subfolders are read when the node is first expanded; until then an empty child
        /// gives it the plus sign.
        /// </summary>
        private static void NovaPasta(TreeNodeCollection nos, string nome, string caminho)
        {
            TreeNode n = nos.Add(nome);
            n.Tag = caminho;
            n.Nodes.Add("");
        }

        private void tvPastas_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null)
                return;
            e.Node.Nodes.Clear();
            try
            {
                string[] pastas = Directory.GetDirectories(e.Node.Tag as string);
                Array.Sort(pastas, StringComparer.CurrentCultureIgnoreCase);
                foreach (string p in pastas)
                {
                    // A database kept as a folder (a .gdb) is listed as layers, not browsed.
                    if (!LayerInfoFactory.IsDatabase(p))
                        NovaPasta(e.Node.Nodes, Path.GetFileName(p), p);
                }
            }
            catch (Exception)
            {
                // A folder that cannot be read shows no subfolders.
            }
        }

        private void tvPastas_AfterSelect(object sender, TreeViewEventArgs e)
        {
            MostraPasta(e.Node.Tag as string);
        }

        /// <summary>
        /// Lista o que se pode abrir na pasta: uma linha por layer de cada base de dados (com a
        /// geometria, a extensão e a projecção que a base dá) e uma por ficheiro de layer.
        /// </summary>
        internal void MostraPasta(string pasta)
        {
            lstItems.BeginUpdate();
            Cursor = Cursors.WaitCursor;
            try
            {
                lstItems.Items.Clear();
                List<string> caminhos = new List<string>();
                try
                {
                    caminhos.AddRange(Directory.GetDirectories(pasta));
                    caminhos.AddRange(Directory.GetFiles(pasta));
                }
                catch (Exception)
                {
                    // A folder that cannot be read lists nothing.
                }
                caminhos.Sort(StringComparer.CurrentCultureIgnoreCase);
                foreach (string c in caminhos)
                {
                    if (LayerInfoFactory.IsDatabase(c))
                    {
                        foreach (IVSLayerInfo li in LayerInfoFactory.EnumerateDatabase(c))
                            AdicionaLinha(li);
                    }
                    else if (File.Exists(c) && string.Equals(Path.GetExtension(c), ".shp", StringComparison.OrdinalIgnoreCase))
                    {
                        // a shapefile's row gives its geometry, extent and projection, and tells a
                        // catalog (an index of tiles) from a plain layer
                        AdicionaLinha(new VSShapeFileLayerInfo(c));
                    }
                    else if (File.Exists(c) && LayerFactory.IsLayerFromFile(c))
                    {
                        ListViewItem item = new ListViewItem(new string[] { Path.GetFileName(c), "", "", "" });
                        item.Tag = c;
                        lstItems.Items.Add(item);
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
                lstItems.EndUpdate();
            }
        }

        private void AdicionaLinha(IVSLayerInfo li)
        {
            ListViewItem item;
            try
            {
                item = li is IVSLayerInfoExplorer ? (li as IVSLayerInfoExplorer).GetExplorerItem(app) : new ListViewItem(li.LayerName);
            }
            catch (Exception)
            {
                // A layer of the database that cannot be opened is left out.
                return;
            }
            item.Tag = li;
            lstItems.Items.Add(item);
        }

        /// <summary>
        /// Acrescenta ao mapa o layer da linha: o catálogo, o da base de dados ou da shapefile, ou
        /// o que a LayerFactory faz do ficheiro.
        /// </summary>
        internal void Abre(ListViewItem item)
        {
            FrmMapa fm = Mapa;
            try
            {
                if (item.Tag is VSShapeFileLayerInfo && (item.Tag as VSShapeFileLayerInfo).IsCatalogo)
                {
                    fm.TOC.AddData((item.Tag as VSShapeFileLayerInfo).GetCatalogLayer(app), true);
                }
                else if (item.Tag is IVSLayerInfo)
                {
                    fm.TOC.AddData(item.Tag as IVSLayerInfo, true);
                }
                else
                {
                    IVSLayer lyr = LayerFactory.GetLayerFromFile(item.Tag as string, app);
                    if (lyr != null)
                        fm.TOC.AddData(lyr, true);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(Mensagens.ErroAbrirFicheiro, ex);
            }
            app.ActualizaEstadoInterface();
        }

        private void lstItems_DoubleClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in lstItems.SelectedItems)
                Abre(item);
        }

        private void lstItems_ItemDrag(object sender, ItemDragEventArgs e)
        {
            lstItems.DoDragDrop(e.Item, DragDropEffects.Copy);
        }

        private void TOC_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
                e.Effect = DragDropEffects.Copy;
        }

        private void TOC_DragDrop(object sender, DragEventArgs e)
        {
            ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
            if (item != null && item.ListView == lstItems)
                Abre(item);
        }
    }
}
