/*
 * Holds the state that the maps, commands and plugins share, and routes events between them. The
 * constructor reads the GPS settings. Init must then be called with the main window: it creates
 * the commands of the program's assembly and of each auto-loaded plugin, starts the GPS and
 * refreshes every command's state. A ribbon click reaches b_Click, which finds the command, runs
 * it and, if it is a tool, makes it the active tool and the active map's tool. Changing the active
 * map passes the current map tool on and raises OnMudaMapaActivo. GravaProjecto and
 * CarregaProjecto walk the maps and the per-layer queries and clear ProjectoAlterado. GPS fixes
 * are posted from the reader's thread to the main form's thread before they reach the active map.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using SharpGis.SharpGps;
using SharpMap.Geometries;
using RenleVan.Base;
using RenleVan.Core;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;
using RenleVan.Core.Plugin;
using RenleVan.Core.UI;
using RenleVan.Edicao;
using RenleVan.Toolbox;

namespace RenleVan
{
    /// <summary>
    /// The application as the maps, commands and plugins see it: the open maps and the active one,
    /// the commands and their ribbon buttons, the active tool, the status bar, the project, the
    /// saved queries and the GPS.
    /// </summary>
    public class ApplicationUI : IApplicationUI2
    {
        private FrmMain _MainForm;
        private IFrmMapa _mapaActivo;
        private List<IFrmMapa> _Mapas = new List<IFrmMapa>();
        private BaseTool _ActiveTool;
        private PluginManager _Plugins;
        /// <summary>
        /// The scales run from 500 to 1000000. EscalasPredefinidas hands out this same list object,
        /// so every caller shares it and any change made through it.
        /// </summary>
        private List<int> _EscalasPredefinidas = new List<int>(new int[] { 500, 1000, 2000, 2500, 5000, 10000, 25000, 50000, 100000, 250000, 500000, 1000000 });
        /// <summary>
        /// The key is the layer name. GravaProjecto writes it as the Nome attribute of a Layer
        /// element, and CarregaProjecto rebuilds the dictionary from those elements.
        /// </summary>
        private Dictionary<string, List<Query>> _Queries = new Dictionary<string, List<Query>>();
        /// <summary>
        /// Stays null unless a GPS source is configured, and Termina checks for null before
        /// stopping it.
        /// </summary>
        private GPSHandler gps;

        /// <summary>
        /// Every command the application created, in creation order.
        /// </summary>
        public List<ICommand> allCommands = new List<ICommand>();

        /// <summary>
        /// The commands by the FullName of their class.
        /// </summary>
        public Dictionary<string, ICommand> allCommandsByClasse = new Dictionary<string, ICommand>();

        /// <summary>
        /// Set whenever the view or a property of the project changes; cleared when the project is
        /// saved or loaded.
        /// </summary>
        public bool ProjectoAlterado;

        public event MudaMapaActivoHandler OnMudaMapaActivo;
        public event NovoPontoGPSHandler OnNovoPontoGPS;

        public ApplicationUI()
        {
            // A missing ConStrGPS becomes empty, and a missing Debug_GPS reads as "false". A
            // missing or empty Debug_GPS_Path falls back to RenleVan_GPS.log in the temp folder.
            ConStrGPS = ConfigurationManager.AppSettings["ConStrGPS"] ?? "";
            Debug_GPS = Utils.LeNoBoolean(ConfigurationManager.AppSettings["Debug_GPS"] ?? "false");
            Debug_GPS_Path = ConfigurationManager.AppSettings["Debug_GPS_Path"];
            if (string.IsNullOrEmpty(Debug_GPS_Path))
                Debug_GPS_Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RenleVan_GPS.log");
        }

        /// <summary>
        /// Joins the application to its main window and creates the commands: the program's own,
        /// the editing buttons, and those of the plugins found beside the program.
        /// </summary>
        public void Init(FrmMain mainForm)
        {
            // Must be set before any command is created, because CriaBotao adds each command's
            // items to this form's ribbon.
            _MainForm = mainForm;
            MotorEdicao.CriaUI(this);
            // CriaComandos skips any class already registered by FullName. So a command of a class
            // that CriaBotao has already registered is not created a second time.
            CriaComandos(Assembly.GetExecutingAssembly());
            _Plugins = new PluginManager(this);
            _Plugins.CarregaAutoLoad();
            foreach (IPlugin plugin in _Plugins.plugins)
            {
                // A plugin whose assembly was already scanned adds nothing new, because its
                // command classes are already registered by name.
                CriaComandos(plugin.GetType().Assembly);
            }
            IniciaGPS();
            // Runs last, so every command judges its state against the finished setup.
            ActualizaEstadoInterface();
        }

        /// <summary>
        /// A button for every command class of the assembly that is not abstract, has a public
        /// parameterless constructor and was not created already.
        /// </summary>
        private void CriaComandos(Assembly asm)
        {
            Type[] tipos;
            try
            {
                tipos = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types cannot load, GetTypes throws ReflectionTypeLoadException. Its
                // Types array holds null for each failed type, so only the types that loaded are
                // kept.
                tipos = Array.FindAll(ex.Types, t => t != null);
            }
            foreach (Type t in tipos)
            {
                // A concrete ICommand class with a public parameterless constructor passes this
                // test. An abstract base, an interface, or a class whose constructor needs
                // arguments is skipped, because Activator.CreateInstance needs such a constructor.
                if (t.IsAbstract || t.IsInterface || !typeof(ICommand).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                if (allCommandsByClasse.ContainsKey(t.FullName))
                    continue;
                try
                {
                    CriaBotao((ICommand)Activator.CreateInstance(t));
                }
                catch (Exception ex)
                {
                    // A command whose creation throws is reported and left out; the loop goes on
                    // with the remaining classes.
                    FrmException.Show(Mensagens.ErroAdicionarBotao + " " + t.FullName, ex);
                }
            }
        }

        #region IApplicationUI

        public IFrmMapa mapaActivo
        {
            get { return _mapaActivo; }
            set
            {
                // Setting the map that is already active raises no event and refreshes nothing.
                if (_mapaActivo == value)
                    return;
                // Kept so that subscribers receive both the old map and the new one; either may be
                // null.
                IFrmMapa antigo = _mapaActivo;
                _mapaActivo = value;
                // The map tool (the editing tool) follows the tool chosen in the ribbon.
                if (value != null && _ActiveTool is IMapTool)
                    value.MapImage.ActiveTool = _ActiveTool as IMapTool;
                if (OnMudaMapaActivo != null)
                    OnMudaMapaActivo(antigo, value);
                // Commands re-evaluate their conditions against the new active map.
                ActualizaEstadoInterface();
            }
        }

        public List<IFrmMapa> Mapas
        {
            get { return _Mapas; }
            // The setter replaces the list reference, and every later read in this class uses the
            // new list.
            set { _Mapas = value; }
        }

        public BaseTool ActiveTool
        {
            get { return _ActiveTool; }
            set { _ActiveTool = value; }
        }

        public IMainForm MainForm
        {
            get { return _MainForm; }
        }

        public ToolStrip tlStrip
        {
            get { return _MainForm.tlStrip; }
        }

        public StatusStrip stStrip
        {
            get { return _MainForm.stStrip; }
        }

        public MenuStrip mnuStrip
        {
            get { return _MainForm.mnuStrip; }
        }

        public PluginManager Plugins
        {
            get { return _Plugins; }
        }

        public List<int> EscalasPredefinidas
        {
            get { return _EscalasPredefinidas; }
        }

        public void ActualizaEstadoInterface()
        {
            foreach (ICommand c in allCommands)
            {
                // If one command throws, the remaining commands still refresh.
                try
                {
                    c.ActualizaEstado();
                }
                catch (Exception)
                {
                    // A command that cannot work out its state is left as it was.
                }
            }
        }

        public string FicheiroProjecto { get; set; }

        /// <summary>
        /// Every map in tab order, then the saved queries by layer name.
        /// </summary>
        public XmlWriter GravaProjecto(XmlWriter wr)
        {
            foreach (IFrmMapa fm in _Mapas)
            {
                // Each map writes its own element, which CarregaProjecto reads back by the name
                // FrmMapa.
                fm.GravaProjecto(wr);
            }
            wr.WriteStartElement("Queries");
            foreach (KeyValuePair<string, List<Query>> kv in _Queries)
            {
                wr.WriteStartElement("Layer");
                wr.WriteAttributeString("Nome", kv.Key);
                foreach (Query q in kv.Value)
                {
                    q.GravaProjecto(wr);
                }
                wr.WriteEndElement();
            }
            wr.WriteEndElement();
            // The method opens and closes only the Queries element; the caller owns the enclosing
            // element and the writer.
            ProjectoAlterado = false;
            return wr;
        }

        public void LimpaMapas()
        {
            _MainForm.LimpaMapas();
        }

        /// <summary>
        /// Replaces the open maps and queries with those of the project's root node.
        /// </summary>
        public void CarregaProjecto(XmlNode node)
        {
            // Old maps and queries are removed first, so a loaded project never merges with the
            // one already open.
            LimpaMapas();
            _Queries.Clear();
            foreach (XmlNode no in node.ChildNodes)
            {
                if (no.Name == "FrmMapa")
                {
                    // The map is created and loaded here but not added to _Mapas by this method.
                    // The active map chosen below depends only on what _Mapas holds afterwards.
                    FrmMapa fm = new FrmMapa();
                    fm.Init(this);
                    fm.CarregaProjecto(no);
                }
                else if (no.Name == "Queries")
                {
                    foreach (XmlNode nl in no.ChildNodes)
                    {
                        // Layer elements without a Nome attribute are skipped, and so are other
                        // child names.
                        if (nl.Name != "Layer" || nl.Attributes["Nome"] == null)
                            continue;
                        List<Query> lista = new List<Query>();
                        // Every child of a Layer element is read as a query, whatever its name.
                        foreach (XmlNode nq in nl.ChildNodes)
                        {
                            Query q = new Query();
                            q.CarregaProjecto(nq);
                            lista.Add(q);
                        }
                        // If a layer name appears twice, the last list read replaces the earlier
                        // one.
                        _Queries[nl.Attributes["Nome"].Value] = lista;
                    }
                }
            }
            // The first map becomes active. With no maps, no active map is set here.
            if (_Mapas.Count > 0)
                mapaActivo = _Mapas[0];
            // Cleared after setting the active map, so a freshly loaded project counts as
            // unchanged.
            ProjectoAlterado = false;
            ActualizaEstadoInterface();
        }

        public IAttributeTable CriaTabelaAtributos(IVSVectorLayer vectorVSLayer)
        {
            return new CtlAttributeTable(this, vectorVSLayer);
        }

        public void CarregaBounds(XmlNode n, Control c)
        {
            // Each attribute is optional, and a missing one keeps the control's current value. For
            // example, a node with only Left="10" moves the control to x 10 and keeps its top,
            // width and height.
            c.Bounds = new System.Drawing.Rectangle(
                LeInt(n, "Left", c.Left), LeInt(n, "Top", c.Top), LeInt(n, "Width", c.Width), LeInt(n, "Height", c.Height));
        }

        private static int LeInt(XmlNode n, string nome, int omissao)
        {
            return n.Attributes[nome] == null ? omissao : Utils.LeNoInt(n.Attributes[nome].Value);
        }

        public void GravaBounds(XmlWriter wr, Control c)
        {
            // Writes attributes on the element the caller has open, with the same names that
            // CarregaBounds reads.
            wr.WriteAttributeString("Left", c.Left.ToString());
            wr.WriteAttributeString("Top", c.Top.ToString());
            wr.WriteAttributeString("Width", c.Width.ToString());
            wr.WriteAttributeString("Height", c.Height.ToString());
        }

        /// <summary>
        /// Creates the command with this application and puts its button, or its own components,
        /// on the ribbon under its Category and SubCategory.
        /// </summary>
        public void CriaBotao(ICommand c)
        {
            // OnCreate runs before any of the command's properties are read below.
            c.OnCreate(this);
            if (c is BaseCommand)
                (c as BaseCommand).QueryActivo += new BaseCommand.QueryActivoHandler(ApplicationUI_QueryActivo);
            allCommands.Add(c);
            // Every command goes into allCommands, but only the first command of each class is
            // kept in the lookup by name.
            if (!allCommandsByClasse.ContainsKey(c.GetType().FullName))
                allCommandsByClasse.Add(c.GetType().FullName, c);
            if (c.CustomComponent)
            {
                object[] componentes = c.GetCustomComponent();
                // A null array ends here. The command stays registered but gets no ribbon item and
                // no visibility step.
                if (componentes == null)
                    return;
                foreach (object o in componentes)
                {
                    RibbonItem ri = o as RibbonItem;
                    if (ri == null)
                        continue;
                    // Entries that are not RibbonItem are skipped. The first RibbonItem becomes
                    // the associated component unless the command already has one, and all
                    // RibbonItems go on the ribbon.
                    if (c.AssociatedComponent == null)
                        c.AssociatedComponent = ri;
                    _MainForm.AdicionaItemRibbon(c.Category, c.SubCategory, ri.ToolStripItem);
                }
            }
            else
            {
                RibbonButton b = new RibbonButton(c.Caption);
                b.Image = c.Bitmap;
                b.ToolTip = c.Tooltip;
                // The Tag lets b_Click find the command even when no command's AssociatedComponent
                // is this button.
                b.Tag = c;
                b.Click += new EventHandler(b_Click);
                c.AssociatedComponent = b;
                _MainForm.AdicionaItemRibbon(c.Category, c.SubCategory, b.ToolStripItem);
            }
            // The hidden command is still created and registered; only its ToolStripItem is
            // hidden. This applies only when the associated component is a RibbonItem.
            if (!c.Visivel && c.AssociatedComponent is RibbonItem)
                (c.AssociatedComponent as RibbonItem).ToolStripItem.Visible = false;
        }

        public void MostraCoords(Point WorldPos)
        {
            // A null position clears the label. Values show two decimals, so 12.345 becomes 12.35.
            _MainForm.lblCoords.Text = WorldPos == null ? "" : string.Format("X: {0:F2}  Y: {1:F2}", WorldPos.X, WorldPos.Y);
        }

        public void MostraCoordsGPS(Point coord)
        {
            _MainForm.lblGPS.Text = coord == null ? "" : string.Format("GPS X: {0:F2}  Y: {1:F2}", coord.X, coord.Y);
        }

        public void MostraMedidas(double segmentLength, double totalLength, double area, double comprimentoSegmento)
        {
            _MainForm.lblMedidas.Text = string.Format("{0}: {1:F2}  {2}: {3:F2}  Área: {4:F2}",
                Mensagens.Linha, segmentLength, Mensagens.Total, totalLength, area);
        }

        /// <summary>
        /// The scale of the active map, as 1:N.
        /// </summary>
        public void MostraEscala(double escala)
        {
            // Example: 2499.6 rounds to 2500 and shows as "1:2,500", with the group separator of
            // the current culture. Zero or a negative value clears the label.
            _MainForm.lblEscala.Text = escala > 0 ? "1:" + Math.Round(escala).ToString("N0", CultureInfo.CurrentCulture) : "";
        }

        public void MostraMensagem(string msg)
        {
            _MainForm.lblMensagem.Text = msg;
        }

        public Dictionary<string, List<Query>> Queries
        {
            get { return _Queries; }
        }

        public string ConStrGPS { get; set; }

        #endregion

        #region IApplicationUI2

        /// <summary>
        /// New exporters of every registered type, so that an export starts without the errors of
        /// the one before.
        /// </summary>
        public List<IExportador> ListaExportadores
        {
            get { return new List<IExportador>(Exportadores.GetExportadores()); }
        }

        public void MostraStatusUser(int idx, string texto)
        {
            _MainForm.MostraStatusUser(idx, texto);
        }

        public void MostraStatusProgressBar(bool visivel)
        {
            _MainForm.pbStatus.Visible = visivel;
            // Update repaints the status strip at once, so the change shows even while the
            // interface thread is busy.
            _MainForm.stStrip.Update();
        }

        public void SetStatusProgressBarMax(int value)
        {
            _MainForm.pbStatus.Maximum = value;
        }

        public void SetStatusProgressBarPosition(int value)
        {
            // Clamped because ProgressBar.Value throws outside Minimum..Maximum. With 0..100, a
            // value of 150 becomes 100 and -5 becomes 0.
            _MainForm.pbStatus.Value = Math.Max(_MainForm.pbStatus.Minimum, Math.Min(value, _MainForm.pbStatus.Maximum));
            _MainForm.stStrip.Update();
        }

        public bool Debug_GPS { get; set; }

        public string Debug_GPS_Path { get; set; }

        #endregion

        /// <summary>
        /// The click of a ribbon button (or of a command's associated component): a tool becomes
        /// the active tool, and a map tool also the active map's tool; then the command runs.
        /// </summary>
        public void b_Click(object component, EventArgs e)
        {
            ICommand cmd = null;
            // The sender is matched first against each command's associated component. If nothing
            // matches, the ribbon item's Tag is used instead.
            foreach (ICommand c in allCommands)
            {
                if (c.AssociatedComponent == component)
                {
                    cmd = c;
                    break;
                }
            }
            if (cmd == null && component is RibbonItem)
                cmd = (component as RibbonItem).Tag as ICommand;
            if (cmd == null)
                return;
            try
            {
                // If OnClick throws, the tool switch below is skipped, but the state refresh at
                // the end still runs.
                cmd.OnClick();
                if (cmd is BaseTool)
                {
                    // Clicking the tool that is already active does not deactivate it, but
                    // Activate is called on it again.
                    if (_ActiveTool != null && _ActiveTool != cmd)
                        _ActiveTool.Deactivate();
                    _ActiveTool = cmd as BaseTool;
                    _ActiveTool.Activate();
                    // A tool that is not an IMapTool leaves the map's own tool as it was.
                    if (cmd is IMapTool && _mapaActivo != null)
                        _mapaActivo.MapImage.ActiveTool = cmd as IMapTool;
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(Mensagens.ErroExecutar, ex);
            }
            ActualizaEstadoInterface();
        }

        /// <summary>
        /// The conditions that depend on the program's editing engine; BaseCommand evaluates the
        /// others. Each editing value in the condition must hold.
        /// </summary>
        public bool ApplicationUI_QueryActivo(BaseCommand comando, CondicoesActivo condicao)
        {
            // The mask of conditions judged here. A condition with none of these bits, such as
            // MapaActivo alone, passes at once.
            const CondicoesActivo edicao = CondicoesActivo.MapaValido | CondicoesActivo.EmEdicao | CondicoesActivo.ForaEdicao
                | CondicoesActivo.LayerEditavel | CondicoesActivo.Seleccionado | CondicoesActivo.ExisteGeometriaSelecionada | CondicoesActivo.multiplo;
            if ((condicao & edicao) == 0)
                return true;
            FrmMapa fm = _mapaActivo as FrmMapa;
            MotorEdicao me = fm != null ? fm.mEdicao : null;
            // Editing counts as off when the active map is not an FrmMapa or has no editing
            // engine.
            bool emEdicao = me != null && me.EmEdicao;
            // Outside editing, or when the edit layer has no selection, the count is zero, so the
            // selection conditions below fail.
            int seleccionados = emEdicao && me.LayerEdicao.Seleccao != null ? me.Selecionados.Count : 0;
            // MapaValido is judged here like EmEdicao: both need editing to be on.
            if ((condicao & (CondicoesActivo.MapaValido | CondicoesActivo.EmEdicao)) != 0 && !emEdicao)
                return false;
            if ((condicao & CondicoesActivo.ForaEdicao) != 0 && emEdicao)
                return false;
            // Checked only outside editing. It needs the TOC's active layer to be a vector layer
            // whose data source is IVSEditavel with Editavel set.
            if ((condicao & CondicoesActivo.LayerEditavel) != 0 && !emEdicao)
            {
                IVSVectorLayer lyr = fm != null && fm.TOC.LayerActivo != null ? fm.TOC.LayerActivo.Vslyr as IVSVectorLayer : null;
                if (lyr == null || !(lyr.DataSourceVS is IVSEditavel) || !(lyr.DataSourceVS as IVSEditavel).Editavel)
                    return false;
            }
            // multiplo also needs at least one chosen feature.
            if ((condicao & (CondicoesActivo.Seleccionado | CondicoesActivo.multiplo)) != 0 && seleccionados == 0)
                return false;
            if ((condicao & CondicoesActivo.ExisteGeometriaSelecionada) != 0)
            {
                bool comGeometria = false;
                // The loop stops at the first chosen row with a geometry. With three chosen rows
                // where the first has no geometry and the second has one, it returns true after
                // two checks.
                for (int i = 0; i < seleccionados && !comGeometria; i++)
                    comGeometria = (me.Selecionados[i] as SharpMap.Data.FeatureDataRow).Geometry != null;
                if (!comGeometria)
                    return false;
            }
            if ((condicao & CondicoesActivo.multiplo) != 0)
            {
                // The test is a substring match on the type's name, so any name merely containing
                // Polygon or LineString passes.
                string tipo = me.DSEdicao.TipoGeometria.ToString();
                if (!tipo.Contains("Polygon") && !tipo.Contains("LineString"))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the GPS when a source is configured; each fix goes to the active map and to the
        /// OnNovoPontoGPS subscribers, on the interface's thread.
        /// </summary>
        private void IniciaGPS()
        {
            // With no source configured, gps stays null and OnNovoPontoGPS is never raised.
            if (string.IsNullOrEmpty(GPSHandler.ConfiguredSource))
                return;
            try
            {
                gps = new GPSHandler();
                gps.NewGPSFix += new GPSHandler.NewGPSFixHandler(gps_NewGPSFix);
                // If Start throws, gps is already assigned, so Termina will still call Stop on it.
                gps.Start();
            }
            catch (Exception ex)
            {
                FrmException.Show(Mensagens.ErroGPS, ex);
            }
        }

        private void gps_NewGPSFix(GPSHandler sender, GPSHandler.GPSEventArgs e)
        {
            // Fixes that arrive before the window's handle exists, or after it is disposed, are
            // dropped, since BeginInvoke needs a live handle.
            if (_MainForm.IsDisposed || !_MainForm.IsHandleCreated)
                return;
            // BeginInvoke queues the call without waiting, so the GPS reader thread is not held up
            // by the interface.
            _MainForm.BeginInvoke(new MethodInvoker(delegate
            {
                NovoPontoGPS(sender, e);
            }));
        }

        /// <summary>
        /// One GPS sentence: the active map shows the position, and the subscribers get it.
        /// </summary>
        internal void NovoPontoGPS(GPSHandler sender, GPSHandler.GPSEventArgs e)
        {
            FrmMapa fm = _mapaActivo as FrmMapa;
            // When the active map is not an FrmMapa, the fix is dropped and subscribers are not
            // told.
            if (fm == null)
                return;
            try
            {
                fm.NewGPSFix(sender, e);
                // Subscribers hear only of GPGGA sentences taken while the receiver has a fix, and
                // only once the map holds a position. Other sentences only update the map.
                if (fm.pt_gps != null && sender.HasGPSFix && e.TypeOfEvent == GPSEventType.GPGGA && OnNovoPontoGPS != null)
                    OnNovoPontoGPS(fm.pt_gps);
            }
            catch (Exception ex)
            {
                FrmException.Show(Mensagens.ErroGPS, ex);
            }
        }

        /// <summary>
        /// Stops the GPS reader when the program closes.
        /// </summary>
        internal void Termina()
        {
            // Without a created handler there is nothing to stop.
            if (gps != null)
                gps.Stop();
        }
    }
}
