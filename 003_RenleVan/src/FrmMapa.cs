/*
 * Hosts one map in the workspace: a layer list on the left, a map drawn by a GDI map control on
 * the right, and a tabbed data panel below that can be collapsed. Mouse and key events from the
 * map go to the application's active tool, and view changes go into the zoom history. The map also
 * draws the GPS position as a direction arrow, the editing engine's overlay and a short flash of a
 * chosen geometry. Its layout, view extent, layers and bookmarks are written to and read back from
 * project XML. Init must run before the control loads, because Load and most handlers read the app
 * reference that Init sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using GrayIris.Utilities.UI.Controls;
using ProjApi;
using SharpGis.SharpGps;
using SharpMap.CoordinateSystems;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Geometries;
using SharpMap.Styles;
using RenleVan.Base;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.LayerFactory;
using RenleVan.Core.MapControl;
using RenleVan.Core.proj4;
using RenleVan.Core.UI;
using RenleVan.Edicao;
using RenleVan.Edicao.Botoes;
using RenleVan.ExportarDados;
using RenleVan.UI;
using RenleVan.Properties;


namespace RenleVan
{
	public class FrmMapa : UserControl, IFrmMapa
	{
		private delegate void NotificaErroHandler(IVSLayer lyr, Exception ex);

		/// <summary>
		/// Records each view change so the back and forward zoom commands can step through earlier
		/// extents.
		/// </summary>
		public HistoricoZoom historicoZoom = new HistoricoZoom();

		public MotorEdicao mEdicao;

		/// <summary>
		/// When true, each GPS fix that falls outside the central half of the view recenters the
		/// map on it.
		/// </summary>
		public bool GPSPan;

		/// <summary>
		/// Last GPS position in map coordinates, or raw longitude/latitude when no coordinate
		/// system is set; null until the first fix, and the arrow is not drawn while it is null.
		/// </summary>
		public SharpMap.Geometries.Point pt_gps;

		/// <summary>
		/// Filled on first use with nine icons: indices 0 to 7 are arrow directions clockwise from
		/// up, and index 8 is shown when the position barely moved or the angle could not be
		/// computed.
		/// </summary>
		private Icon[] GPSico = new Icon[10];

		private int MaxNumPosicoesParadas = 5;

		internal IMapControl mapControl1;

		internal ApplicationUI app;

		/// <summary>
		/// World and screen position from the last MouseMove; the centre menu item uses WorldPos as
		/// the point to centre on.
		/// </summary>
		internal SharpMap.Geometries.Point WorldPos;

		internal MouseEventArgs ImagePos;

		internal List<Bookmark> _lstBookmarks;

		private ICoordinateSystem _CoordinateSystem;

		private ICoordinateTransformation ct_gps;

		/// <summary>
		/// Reference position for the arrow direction. It starts at 0,0 and moves only when a fix
		/// lands more than 5 map units away, so small jitter does not turn the arrow.
		/// </summary>
		private double RotacaoGPSxI;

		private double RotacaoGPSyI;

		/// <summary>
		/// Counts consecutive fixes within 5 map units of the reference position and resets when a
		/// fix moves further.
		/// </summary>
		private int NumPosicoesParadas;

		/// <summary>
		/// Built lazily on the first projected GPS fix; a null p_wgs84 means both projections must
		/// be rebuilt.
		/// </summary>
		private Projection p_wgs84;

		private Projection p_mapa;

		/// <summary>
		/// Remembered so a right-click can apply the same mode again before the menu opens.
		/// </summary>
		private ContextMenuMode ctxmenumode;

		/// <summary>
		/// Geometry to highlight; it is painted only while idxFlash is even, and the timer counts
		/// idxFlash down from 3.
		/// </summary>
		private Geometry GeomToFlash;

		private int idxFlash;

		private IContainer components;

		private SplitContainer splitterHorizontal;

		public SharpMapTOC sharpMapTOC1;

		private YaTabPage tpExplorador;

		private CtlExplorer frmExplorer1;

		private dpTabDrawer dpTabDrawer1;

		private CaixaTitulo caixaTitulo1;

		private SplitContainer splitterVertical;

		private CaixaTitulo caixaTitulo2;

		private ImageList imgTabs;

		/// <summary>
		/// -1 means the data panel is expanded; any other value is the splitter distance to restore
		/// on expand. The value is saved in the project, so a collapsed panel stays collapsed after
		/// reload.
		/// </summary>
		private int oldHeight = -1;

		/// <summary>
		/// -1 means the layer list is expanded; any other value is the width to restore.
		/// </summary>
		private int oldTocWidth = -1;

		public YaTabControl tcDados;

		private Animacao animacao1;

		private ToolStripMenuItem propriedadesToolStripMenuItem;

		/// <summary>
		/// Layer errors gathered by NotificaErro until the user clicks the error icon.
		/// </summary>
		private List<ErroAplicacao> listaErros = new List<ErroAplicacao>();

		private ToolStripMenuItem concluirToolStripMenuItem;

		private ToolStripMenuItem coordenadaAzimuteToolStripMenuItem;

		private ToolStripMenuItem coordenadaGPSToolStripMenuItem;

		private ToolStripMenuItem coordenadaXYToolStripMenuItem;

		public ToolTip MapTip;

		public CtlCoordenada ctlCoordenada1;

		public CtlAzimute ctlAzimute1;

		internal ContextMenuStrip ctxMapa;

		private ToolStripMenuItem centrarToolStripMenuItem;

		private ToolStripMenuItem cancelarToolStripMenuItem;

		private ToolStripMenuItem removerUltimoVertToolStripMenuItem;

		private Timer tmrFlash;

		private ToolStripMenuItem removerVérticeToolStripMenuItem;

		private ToolStripMenuItem adicionarVérticeToolStripMenuItem;

		private PictureBox imgErro;

		private ToolStripSeparator toolStripSeparator1;

		private ToolStripSeparator toolStripSeparator2;

		private ToolStripSeparator toolStripSeparator3;

		public SharpMap.Geometries.Point PontoGPS
		{
			get
			{
				return this.pt_gps;
			}
			set
			{
				this.pt_gps = value;
			}
		}

		/// <summary>
		/// Returns 0 instead of throwing when the map control cannot compute a scale, for example
		/// before anything has been drawn.
		/// </summary>
		public double Escala
		{
			get
			{
				try
				{
					return this.mapControl1.GetEscala();
				}
				catch (Exception)
				{
					return 0.0;
				}
			}
		}

		public SharpMapTOC TOC
		{
			get
			{
				return this.sharpMapTOC1;
			}
		}

		public ToolTip toolTip
		{
			get
			{
				return this.MapTip;
			}
			set
			{
				this.MapTip = value;
			}
		}

		Control RenleVan.Core.IFrmMapa.Parent
		{
			get
			{
				return base.Parent;
			}
		}

		/// <summary>
		/// Created on first read, so callers never get null unless they assign it themselves.
		/// </summary>
		public List<Bookmark> Bookmarks
		{
			get
			{
				if (this._lstBookmarks == null)
				{
					this._lstBookmarks = new List<Bookmark>();
				}
				return this._lstBookmarks;
			}
			set
			{
				this._lstBookmarks = value;
			}
		}

		public ICoordinateSystem CoordinateSystem
		{
			get
			{
				return this._CoordinateSystem;
			}
			// Clearing p_wgs84 makes the next GPS fix rebuild both projections for the new system.
			set
			{
				this._CoordinateSystem = value;
				this.ct_gps = null;
				this.p_wgs84 = null;
			}
		}

		public string Nome
		{
			get
			{
				// The map's name is the text of the tab page that holds this control.
				return (base.Parent as YaTabPage).Text;
			}
			set
			{
				(base.Parent as YaTabPage).Text = value;
			}
		}

		public IMapControl MapImage
		{
			get
			{
				return this.mapControl1;
			}
		}

		public FrmMapa()
		{
			this.InitializeComponent();
			// The map control is built in code, after the designer layout exists, because it goes
			// into the right-hand panel of the vertical splitter.
			this.CriaGDIMapControl();
		}

		private void CriaGDIMapControl()
		{
			// Standard control events go to this panel's handlers. The map events carry both world
			// and screen positions and lead to the active tool, the editing engine and the status
			// display.
			GDIMapControl gdiMapControl = new GDIMapControl();
			this.mapControl1 = gdiMapControl;
			gdiMapControl.Dock = DockStyle.Fill;
			gdiMapControl.ClientSizeChanged += new EventHandler(this.mapControl1_ClientSizeChanged);
			gdiMapControl.PreviewKeyDown += new PreviewKeyDownEventHandler(this.mapControl1_PreviewKeyDown);
			gdiMapControl.MouseLeave += new EventHandler(this.mapControl1_MouseLeave);
			// The map control is docked to fill this panel, behind the error icon, coordinate
			// boxes and progress animation that the designer already placed there.
			this.splitterVertical.Panel2.Controls.Add(gdiMapControl);
			this.mapControl1.ContextMenuStrip = this.ctxMapa;
			this.mapControl1.Cursor = Cursors.Cross;
			this.mapControl1.MapRefreshed += new EventHandler(this.mapControl1_MapRefreshed);
			this.mapControl1.MouseUp += new global::RenleVan.Core.MapControl.MouseEventHandler(this.mapControl1_MouseUp);
			this.mapControl1.MouseMove += new global::RenleVan.Core.MapControl.MouseEventHandler(this.mapControl1_MouseMove);
			this.mapControl1.MouseDown += new global::RenleVan.Core.MapControl.MouseEventHandler(this.mapControl1_MouseDown);
			this.mapControl1.MapBeginRefresh += new EventHandler(this.mapControl1_MapBeginRefresh);
			this.mapControl1.MapMeasured += new MapMeasureHandler(this.mapControl1_MapMeasured);
			this.mapControl1.MapPaint += new MapPaintHandler(this.mapControl1_MapPaint);
			this.mapControl1.MapViewOnChange += new MapViewChangedHandler(this.Map_MapViewOnChange);
		}

		private void LimpaBookmarks()
		{
			this.Bookmarks.Clear();
		}

		/// <summary>
		/// Registers the map with the application, starts the layer list and explorer, creates the
		/// editing engine and adds the layer commands. It then makes this map the active one.
		/// </summary>
		public void Init(IApplicationUI app)
		{
			this.mapControl1.Init(app);
			// app must be set before AddTOCMenuItem runs, because that method hooks each command
			// to app.ApplicationUI_QueryActivo.
			this.app = app as ApplicationUI;
			app.Mapas.Add(this);
			this.sharpMapTOC1.Inicia(app, this.mapControl1, this);
			this.frmExplorer1.Mostra(app);
			this.mEdicao = new MotorEdicao(this);
			this.AddTOCMenuItem(new UI.LayerProperties());
			this.AddTOCMenuItem(new ZoomToLayer());
			this.AddTOCMenuItem(new AttributeTable());
			this.AddTOCMenuItem(new RemoveData());
			this.AddTOCMenuItem(new MoveLayerUp());
			this.AddTOCMenuItem(new MoveLayerDown());
			this.AddTOCMenuItem(new LayerDuplicate());
			this.AddTOCMenuItem(new cmdExportarLayer());
			this.TOC.Inicia(app, this.mapControl1, this);
			app.MainForm.AdicionaMapa(this);
			app.mapaActivo = this;
		}

		private void FrmMapa_Enter(object sender, EventArgs e)
		{
		}

		private void FrmMapa_Load(object sender, EventArgs e)
		{
			this.SetContextMenuMode(ContextMenuMode.Normal);
			// Looks up the shared history commands by the full name of their type, so the zoom
			// history can enable or disable them.
			this.historicoZoom.cmdAvancar = (this.app.allCommandsByClasse[typeof(HistoricoAvancar).FullName] as HistoricoAvancar);
			this.historicoZoom.cmdRetroceder = (this.app.allCommandsByClasse[typeof(HistoricoRetroceder).FullName] as HistoricoRetroceder);
			this.animacao1.Icons.Add(Resources.vsig1);
			this.animacao1.Icons.Add(Resources.vsig2);
			this.animacao1.Icons.Add(Resources.vsig3);
			// Under Mono a map made while the program runs gets its data panel's strips squashed
			// when their windows are created; they are laid out again here and after a project
			// loads.
			this.splitContainer1_Panel2_Resize(null, null);
		}

		private void Map_MapViewOnChange()
		{
			// Every pan or zoom records the new extent and marks the project as changed.
			this.historicoZoom.Adiciona(this.mapControl1);
			this.app.ProjectoAlterado = true;
		}

		private void mapControl1_MouseUp(SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos, object sender)
		{
			if (this.app.ActiveTool != null)
			{
				this.app.ActiveTool.OnMouseUp(WorldPos, ImagePos);
			}
		}

		private void mapControl1_MouseMove(SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos, object sender)
		{
			// Cached so the centre menu item knows the last point under the cursor.
			this.WorldPos = WorldPos;
			this.ImagePos = ImagePos;
			if (this.app.ActiveTool != null)
			{
				this.app.ActiveTool.OnMouseMove(WorldPos, ImagePos);
			}
			// Keeps the status bar coordinates following the cursor while it is over the map.
			this.app.MostraCoords(WorldPos);
		}

		private void mapControl1_MouseDown(SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos, object sender)
		{
			if (this.app.ActiveTool != null)
			{
				this.app.ActiveTool.OnMouseDown(WorldPos, ImagePos);
			}
			// Applies the current mode again on right-click, after the tool has handled the press.
			// This way the edit items reflect whether finish and cancel are enabled, and which
			// editing function is active, before the context menu shows.
			if (ImagePos.Button == System.Windows.Forms.MouseButtons.Right)
			{
				this.SetContextMenuMode(this.ctxmenumode);
			}
		}

		private void mapControl1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Any key press stops a render in progress before the tool receives the key.
			if (this.mapControl1.IsRenderering)
			{
				this.mapControl1.CancelRenderer();
			}
			if (this.app.ActiveTool != null)
			{
				this.app.ActiveTool.OnKeyDown(e.KeyCode, e.Shift);
			}
		}

		private void FrmMapa_Resize(object sender, EventArgs e)
		{
			if (this.mapControl1 != null)
			{
				this.mapControl1.Refresh();
			}
		}

		/// <summary>
		/// XmlWriter needs all attributes before any child element, so the layout and extent come
		/// first, then one element per layer in list order, then the bookmarks.
		/// </summary>
		public XmlWriter GravaProjecto(XmlWriter wr)
		{
			wr.WriteStartElement("FrmMapa");
			wr.WriteAttributeString("LocationX", this.Left.ToString());
			wr.WriteAttributeString("LocationY", this.Top.ToString());
			wr.WriteAttributeString("Height", this.Height.ToString());
			wr.WriteAttributeString("Width", this.Width.ToString());
			wr.WriteAttributeString("Nome", this.Nome);
			wr.WriteAttributeString("BottomLeftX", this.mapControl1.Envelope.BottomLeft.X.ToString());
			wr.WriteAttributeString("BottomLeftY", this.mapControl1.Envelope.BottomLeft.Y.ToString());
			wr.WriteAttributeString("TopRightX", this.mapControl1.Envelope.TopRight.X.ToString());
			wr.WriteAttributeString("TopRightY", this.mapControl1.Envelope.TopRight.Y.ToString());
			wr.WriteAttributeString("LarguraTOC", this.sharpMapTOC1.Width.ToString());
			wr.WriteAttributeString("LarguraExplorer", this.splitterHorizontal.SplitterDistance.ToString());
			wr.WriteAttributeString("MostraFechar", this.caixaTitulo1.MostraFechar.ToString());
			wr.WriteAttributeString("oldHeight", this.oldHeight.ToString());
			foreach (CtlLayerTOC item in this.sharpMapTOC1.lstLayers)
			{
				item.Vslyr.GravaProjecto(wr);
			}
			foreach (Bookmark bookmark in this.Bookmarks)
			{
				bookmark.GravaProjecto(wr);
			}
			wr.WriteEndElement();
			return wr;
		}

		/// <summary>
		/// Rebuilds the map from a saved element. Attributes that are missing keep the current
		/// value, and a missing extent coordinate reads as 0. The control is hidden and rendering
		/// is off while layers load, so the map is not redrawn for each layer.
		/// </summary>
		public void CarregaProjecto(XmlNode no)
		{
			try
			{
				this.Visible = false;
				this.mapControl1.ImageRenderer.RenderingEnabled = false;
				try
				{
					this.LimpaBookmarks();
					int locationX = Utils.LeNoInt((no.Attributes["LocationX"] == null ? this.Left.ToString() : no.Attributes["LocationX"].Value));
					int locationY = Utils.LeNoInt((no.Attributes["LocationY"] == null ? this.Top.ToString() : no.Attributes["LocationY"].Value));
					int height = Utils.LeNoInt((no.Attributes["Height"] == null ? this.Height.ToString() : no.Attributes["Height"].Value));
					int width = Utils.LeNoInt((no.Attributes["Width"] == null ? this.Width.ToString() : no.Attributes["Width"].Value));
					this.Bounds = new System.Drawing.Rectangle(locationX, locationY, width, height);
					// The layer list and its title box share one width, and the vertical splitter
					// is then set to match it.
					this.caixaTitulo2.Width = this.sharpMapTOC1.Width = (no.Attributes["LarguraTOC"] == null ? this.sharpMapTOC1.Width : Utils.LeNoInt(no.Attributes["LarguraTOC"].Value));
					// SplitContainer throws when a distance is out of range for its current size;
					// in that case the saved width is dropped and loading goes on.
					try
					{
						this.splitterVertical.SplitterDistance = this.caixaTitulo2.Width;
					}
					catch (Exception)
					{
					}
					this.Nome = (no.Attributes["Nome"] == null ? this.Text : no.Attributes["Nome"].Value);
					this.sharpMapTOC1.Inicia(this.app, this.mapControl1, this);
					foreach (XmlNode node in no)
					{
						try
						{
							// Each child is first offered to the layer factory. A non-null result
							// means it was a layer and is done. Otherwise only elements named
							// BookMark become bookmarks, and any other child is ignored.
							if (LayerFactory.CarregaProjecto(node, this.app, this.sharpMapTOC1) != null || node.Name != "BookMark")
							{
								continue;
							}
							Bookmark bookmark = new Bookmark();
							bookmark.CarregaProjecto(node);
							this.Bookmarks.Add(bookmark);
						}
						catch (Exception ex)
						{
							FrmException.Show(Mensagens.ErroCarregarMapa, ex);
						}
					}
					double bottomLeftX = Utils.LeNoDouble((no.Attributes["BottomLeftX"] == null ? "0" : no.Attributes["BottomLeftX"].Value));
					double bottomLeftY = Utils.LeNoDouble((no.Attributes["BottomLeftY"] == null ? "0" : no.Attributes["BottomLeftY"].Value));
					SharpMap.Geometries.Point bottomLeft = new SharpMap.Geometries.Point(bottomLeftX, bottomLeftY);
					double topRightX = Utils.LeNoDouble((no.Attributes["TopRightX"] == null ? "0" : no.Attributes["TopRightX"].Value));
					double topRightY = Utils.LeNoDouble((no.Attributes["TopRightY"] == null ? "0" : no.Attributes["TopRightY"].Value));
					SharpMap.Geometries.Point topRight = new SharpMap.Geometries.Point(topRightX, topRightY);
					BoundingBox boundingBox = new BoundingBox(bottomLeft, topRight);
					this.oldHeight = (no.Attributes["oldHeight"] == null ? -1 : Utils.LeNoInt(no.Attributes["oldHeight"].Value));
					try
					{
						this.splitterHorizontal.SplitterDistance = (no.Attributes["LarguraExplorer"] == null ? this.splitterHorizontal.SplitterDistance : Utils.LeNoInt(no.Attributes["LarguraExplorer"].Value));
					}
					catch (Exception)
					{
					}
					this.caixaTitulo1.MostraFechar = (no.Attributes["MostraFechar"] == null ? this.caixaTitulo1.MostraFechar : Utils.LeNoBoolean(no.Attributes["MostraFechar"].Value));
					// Zooms last, after the layers exist, so the restored extent is drawn with all
					// layers at once.
					this.mapControl1.ZoomToBox(boundingBox);
				}
				finally
				{
					// Runs even if loading fails, so the map never stays hidden with rendering
					// off, and the data panel is laid out again for the restored size.
					this.Visible = true;
					this.mapControl1.ImageRenderer.RenderingEnabled = true;
					this.splitContainer1_Panel2_Resize(null, null);
				}
			}
			catch (Exception ex)
			{
				FrmException.Show(Mensagens.ErroCarregarVectorSharpMapTOCItem, ex);
			}
		}

		private void FrmMapa_FormClosed(object sender, FormClosedEventArgs e)
		{
			this.app.Mapas.Remove(this);
		}

		public void AddTOCMenuItem(ICommand cmd)
		{
			if (cmd as BaseCommand != null)
			{
				(cmd as BaseCommand).QueryActivo += new BaseCommand.QueryActivoHandler(this.app.ApplicationUI_QueryActivo);
			}
			this.sharpMapTOC1.AddTOCMenuItem(cmd);
		}

		/// <summary>
		/// Fills the data panel's height with the title box on the left. The tab control takes the
		/// rest of the width, starting one pixel left so the two edges overlap, and extends below
		/// the panel by the tab control's Margin.
		/// </summary>
		private void splitContainer1_Panel2_Resize(object sender, EventArgs e)
		{
			this.caixaTitulo1.Height = this.splitterHorizontal.Panel2.Height;
			this.tcDados.SetBounds(this.caixaTitulo1.Width - 1, 0, this.splitterHorizontal.Panel2.ClientSize.Width - this.caixaTitulo1.Width, this.splitterHorizontal.Panel2.Height + this.tcDados.Margin);
		}

		/// <summary>
		/// Tabs are keyed by the control's Text: a control whose text matches an open tab only
		/// selects that tab and is not added. A collapsed panel is expanded so the tab can be seen.
		/// </summary>
		public void AdicionaTabDados(Control c)
		{
			YaTabPage tabPage = this.tcDados.Controls[c.Text] as YaTabPage;
			if (tabPage == null)
			{
				// ImageIndex 1 uses the second image in imgTabs; the explorer tab uses index 0.
				tabPage = new YaTabPage()
				{
					Dock = DockStyle.Fill,
					ImageIndex = 1,
					Text = c.Text,
					Name = c.Text
				};
				c.Dock = DockStyle.Fill;
				tabPage.Controls.Add(c);
				this.tcDados.Controls.Add(tabPage);
			}
			this.tcDados.SelectedTab = tabPage;
			if (this.oldHeight != -1)
			{
				this.caixaTitulo1_ClickMini(null, null);
			}
		}

		internal void RemoveTabDados(CtlAttributeTable frmAttributeTable)
		{
			// The attribute table's parent is the tab page that AdicionaTabDados made for it, so
			// the whole tab goes away.
			this.tcDados.Controls.Remove(frmAttributeTable.Parent);
		}

		private void mapControl1_MouseLeave(object sender, EventArgs e)
		{
			this.app.MostraCoords(null);
		}

		private void mapControl1_MapMeasured(IMapControl mapBox, double segmentLength, double totalLength, double area, double comprimentoSegmento)
		{
			this.app.MostraMedidas(segmentLength, totalLength, area, comprimentoSegmento);
		}

		/// <summary>
		/// Picks an arrow icon from the move since the last reference point. Example: reference 0,0
		/// and fix 10,10: atan(1)=π/4, then round(-1)+10=9, and 9%8=1, the up-right arrow. Fix
		/// -10,0: atan(0)+π=π, then round(-4)+10=6, the left arrow.
		/// </summary>
		private Icon CalculaDireccaoSetaGPS(double xF, double yF)
		{
			if (this.GPSico[0] == null)
			{
				this.GPSico[0] = Resources.gps0;
				this.GPSico[1] = Resources.gps1;
				this.GPSico[2] = Resources.gps2;
				this.GPSico[3] = Resources.gps3;
				this.GPSico[4] = Resources.gps4;
				this.GPSico[5] = Resources.gps5;
				this.GPSico[6] = Resources.gps6;
				this.GPSico[7] = Resources.gps7;
				this.GPSico[8] = Resources.gps8;
			}
			double dx = xF - this.RotacaoGPSxI;
			double dy = yF - this.RotacaoGPSyI;
			double distancia = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
			// Moves of 5 map units or less keep the old reference point, so slow drift builds up
			// until it passes 5 and then sets one direction.
			if (distancia <= 5)
			{
				this.NumPosicoesParadas++;
				if (this.NumPosicoesParadas > this.MaxNumPosicoesParadas)
				{
					return this.GPSico[8];
				}
				return this.GPSico[8];
			}
			else
			{
				this.NumPosicoesParadas = 0;
				this.RotacaoGPSxI = xF;
				this.RotacaoGPSyI = yF;
				try
				{
					// A purely vertical move is handled here, because dy/dx would divide by zero:
					// up gives index 0 and down gives index 4.
					if (dx == 0)
					{
						if (dy <= 0)
						{
							return this.GPSico[4];
						}
						else
						{
							return this.GPSico[0];
						}
					}
					else
					{
						double angulo = Math.Atan(dy / dx);
						// Atan only returns -π/2..π/2, so leftward moves add π, and negative
						// results are shifted into 0..2π.
						if (dx < 0)
						{
							angulo += Math.PI;
						}
						if (angulo < 0)
						{
							angulo = angulo + 2 * Math.PI;
						}
						// Negating the angle makes the index run clockwise from east. Adding 10
						// keeps it positive and moves east to index 2, so after %8 index 0 points
						// up.
						int indice = (int)Math.Round(0 - angulo / (Math.PI / 4)) + 10;
						indice = indice % 8;
						return this.GPSico[indice];
					}
				}
				catch (Exception)
				{
					return this.GPSico[8];
				}
			}
		}

		private void mapControl1_MapPaint(IMapControl mapControl, Graphics g, Bitmap bmpToDaw)
		{
			// Paint order is editing overlay, then GPS arrow, then the flash, so the flash is
			// drawn on top. Any failure is reported rather than breaking the paint.
			try
			{
				if (this.mEdicao != null)
				{
					this.mEdicao.MapPaint(g, bmpToDaw);
				}
				if (this.pt_gps != null)
				{
					PointF pointF = this.mapControl1.WorldToImage(this.pt_gps);
					Icon icon = this.CalculaDireccaoSetaGPS(this.pt_gps.X, this.pt_gps.Y);
					int meiaLargura = icon.Width / 2;
					// Centres the icon on the GPS point by moving it back half its width on both
					// axes.
					g.DrawIconUnstretched(icon, new System.Drawing.Rectangle((int)pointF.X - meiaLargura, (int)pointF.Y - meiaLargura, icon.Width, icon.Height));
				}
				// Drawn in a semi-transparent magenta (alpha 150) with a black outline, only on
				// even idxFlash values.
				if (this.GeomToFlash != null && this.idxFlash % 2 == 0)
				{
					VectorStyle vectorStyle = new VectorStyle()
					{
						Fill = new SolidBrush(Color.FromArgb(150, Color.Magenta))
					};
					mapControl.DrawGeometry(g, this.GeomToFlash, vectorStyle.Fill, Pens.Black, null, 0);
				}
			}
			catch (Exception exception)
			{
				FrmException.Show(exception);
			}
		}

		/// <summary>
		/// Toggles the data panel. Collapsing saves the splitter distance and moves the splitter to
		/// 30 px above the bottom, and hides the close button. Expanding restores the saved
		/// distance and marks the panel as expanded with -1.
		/// </summary>
		private void caixaTitulo1_ClickMini(object sender, EventArgs e)
		{
			if (this.oldHeight == -1)
			{
				this.oldHeight = this.splitterHorizontal.SplitterDistance;
				this.splitterHorizontal.SplitterDistance = this.splitterHorizontal.Height - 30;
				this.caixaTitulo1.MostraFechar = false;
				return;
			}
			this.splitterHorizontal.SplitterDistance = this.oldHeight;
			this.oldHeight = -1;
			this.caixaTitulo1.MostraFechar = true;
		}

		/// <summary>
		/// Selects the first tab, which is the explorer set up in the designer, and expands the
		/// panel if it is collapsed.
		/// </summary>
		internal void MostraExplorador()
		{
			this.tcDados.SelectedIndex = 0;
			if (this.oldHeight != -1)
			{
				this.caixaTitulo1_ClickMini(null, null);
			}
		}

		/// <summary>
		/// Toggles the layer list between a 40 px strip and its saved width, with -1 meaning
		/// expanded.
		/// </summary>
		private void caixaTitulo2_ClickMini(object sender, EventArgs e)
		{
			if (this.oldTocWidth == -1)
			{
				this.oldTocWidth = this.splitterVertical.SplitterDistance;
				this.splitterVertical.SplitterDistance = 40;
				return;
			}
			this.splitterVertical.SplitterDistance = this.oldTocWidth;
			this.oldTocWidth = -1;
		}

		private void mapControl1_ClientSizeChanged(object sender, EventArgs e)
		{
			this.mapControl1.Refresh();
		}

		/// <summary>
		/// Acts only on GGA sentences while the receiver has a fix. Without a coordinate system,
		/// longitude and latitude are used directly as X and Y. Otherwise they are projected from
		/// EPSG:4326 geographic coordinates into the map's projection.
		/// </summary>
		public void NewGPSFix(GPSHandler GPS, GPSHandler.GPSEventArgs e)
		{
			if (GPS.HasGPSFix && e.TypeOfEvent == GPSEventType.GPGGA)
			{
				if (this.CoordinateSystem == null)
				{
					this.pt_gps = new SharpMap.Geometries.Point(GPS.GPGGA.Position.Longitude, GPS.GPGGA.Position.Latitude);
				}
				else
				{
					if (this.p_wgs84 == null)
					{
						this.p_wgs84 = new Projection("+init=epsg:4326");
						// The map projection string comes from the application's projection list,
						// for the current coordinate system.
						string proj4Str = ListaProjecoes.GetProj4Str(this.CoordinateSystem, this.app);
						this.p_mapa = new Projection(proj4Str);
						if (this.app.Debug_GPS)
						{
							// In GPS debug mode, the projection in use and whether a grid file
							// exists under PROJ_LIB are appended to the debug log.
							System.IO.File.AppendAllText(this.app.Debug_GPS_Path, string.Concat(proj4Str, "\n", this.p_mapa.Definition, "\n"));
							if (System.IO.File.Exists(string.Concat(System.Environment.GetEnvironmentVariable("PROJ_LIB"), "\\sped2et.gsb")))
							{
								System.IO.File.AppendAllText(this.app.Debug_GPS_Path, "sped2et.gsb encontrado \n");
							}
							else
							{
								System.IO.File.AppendAllText(this.app.Debug_GPS_Path, "sped2et.gsb não encontrado \n");
							}
						}
					}
					// Transform works on arrays in place, so the projected X and Y are read back
					// from x[0] and y[0].
					double[] x = new double[] { GPS.GPGGA.Position.Longitude };
					double[] y = new double[] { GPS.GPGGA.Position.Latitude };
					this.p_wgs84.Transform(this.p_mapa, x, y);
					this.pt_gps = new SharpMap.Geometries.Point(x[0], y[0]);
					if (this.app.Debug_GPS)
					{
						System.IO.File.AppendAllText(this.app.Debug_GPS_Path, e.Sentence);
						System.IO.File.AppendAllText(this.app.Debug_GPS_Path, string.Concat(GPS.GPGGA.Position.Longitude, ":", GPS.GPGGA.Position.Latitude, "->", this.pt_gps.ToString(), "\n"));
					}
				}
				this.app.MostraCoordsGPS(this.pt_gps);
				if (this.GPSPan)
				{
					// With a negative amount, Grow pulls each side inward by a quarter of the
					// view, leaving the central half. Example: a view 0..400 wide becomes
					// 100..300, so a fix at X=320 recentres the map and a fix at X=250 only
					// repaints.
					BoundingBox boundingBox = this.mapControl1.Envelope.Grow(-this.mapControl1.Envelope.Width / 4.0, -this.mapControl1.Envelope.Height / 4.0);
					if (!boundingBox.Contains(pt_gps))
					{
						this.mapControl1.CenterAt(this.pt_gps);
						return;
					}
					this.mapControl1.Invalidate();
					return;
				}
				this.mapControl1.Invalidate();
			}
		}

		private void caixaTitulo1_ClickClose(object sender, EventArgs e)
		{
			// Only attribute table tabs respond to close; on the explorer tab nothing happens.
			if (this.tcDados.SelectedTab.Controls[0] is CtlAttributeTable)
			{
				(this.tcDados.SelectedTab.Controls[0] as CtlAttributeTable).LayerBase.FechaTabelaAtributos();
			}
		}

		private void mapControl1_MapBeginRefresh(object sender, EventArgs e)
		{
			// The animation runs while the map renders, and clicking it cancels the render. The
			// scale display and the layer list's scale update at the start of each redraw.
			this.animacao1.StartAnimation(100, 9999);
			this.app.MostraEscala(this.Escala);
			this.TOC.ActualizaEscala(this.Escala);
		}

		private void mapControl1_MapRefreshed(object sender, EventArgs e)
		{
			// After a redraw the animation stops and the editing engine is told the map image
			// changed.
			this.animacao1.stop();
			if (this.mEdicao != null)
			{
				this.mEdicao.MapRefreshed();
			}
		}

		private void propriedadesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FrmMapProps.Mostra(this.app);
			this.app.ProjectoAlterado = true;
		}

		private void animacao1_MouseClick(object sender, MouseEventArgs e)
		{
			this.mapControl1.CancelRenderer();
		}

		/// <summary>
		/// Shows the edit items only in Edicao mode. Finish, cancel and the vertex items also
		/// depend on the editing engine's command state. These checks read the active map's editing
		/// engine, not this one's; in any other mode the &amp;&amp; stops before mapaActivo is
		/// read.
		/// </summary>
		public void SetContextMenuMode(ContextMenuMode m)
		{
			this.ctxmenumode = m;
			this.toolStripSeparator3.Visible = m == ContextMenuMode.Edicao;
			this.coordenadaAzimuteToolStripMenuItem.Visible = m == ContextMenuMode.Edicao;
			this.coordenadaXYToolStripMenuItem.Visible = m == ContextMenuMode.Edicao;
			this.coordenadaGPSToolStripMenuItem.Visible = m == ContextMenuMode.Edicao;
			this.concluirToolStripMenuItem.Visible = m == ContextMenuMode.Edicao && MotorEdicao.cmdConcluir.Enabled;
			this.cancelarToolStripMenuItem.Visible = m == ContextMenuMode.Edicao && MotorEdicao.cmdCancelar.Enabled;
			this.toolStripSeparator2.Visible = m == ContextMenuMode.Edicao && MotorEdicao.cmdCancelar.Enabled;
			this.removerUltimoVertToolStripMenuItem.Visible = m == ContextMenuMode.Edicao && (this.app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva is NovaGeom && (this.app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva.GetFuncao().TemApagarUltimoVertice;
			this.removerVérticeToolStripMenuItem.Visible = m == ContextMenuMode.Edicao && (this.app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva is Vertice;
			this.adicionarVérticeToolStripMenuItem.Visible = m == ContextMenuMode.Edicao && (this.app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva is Vertice;
		}

		private void coordenadaAzimuteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.CoordenadaAzimute, this);
		}

		private void coordenadaGPSToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.CoordenadaGPS, this);
		}

		private void coordenadaXYToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.CoordenadaXY, this);
		}

		private void concluirToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.Concluir, this);
		}

		/// <summary>
		/// Moving the mouse over this panel makes it the application's active map.
		/// </summary>
		private void FrmMapa_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.app.mapaActivo != this)
			{
				this.app.mapaActivo = this;
			}
		}

		private void centrarToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Centres on the last world position seen under the cursor, which is where the context
			// menu was opened.
			if (this.app.mapaActivo != null)
			{
				(this.app.mapaActivo).MapImage.CenterAt(this.WorldPos);
			}
		}

		private void cancelarToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.Cancelar, this);
		}

		private void removerUltimoVertToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.ApagarUltimoVertice, this);
		}

		/// <summary>
		/// Points and lines get a buffer 4 pixels wide so there is an area to fill; polygons are
		/// flashed as they are. With idxFlash at 3, the first paint skips the fill.
		/// </summary>
		public void FlashFeature(Geometry geom)
		{
			if (geom as Polygon == null && geom as MultiPolygon == null)
			{
				this.GeomToFlash = UtilsGeo.Buffer(geom, this.mapControl1.PixelWidth * 4);
			}
			else
			{
				this.GeomToFlash = geom;
			}
			this.idxFlash = 3;
			this.tmrFlash.Enabled = true;
			this.mapControl1.Invalidate();
		}

		/// <summary>
		/// Each 300 ms tick counts down, skipping ticks while a render is running. The fill shows
		/// at 2 and 0 and is hidden at 1 and -1, and at -1 the timer stops, giving two flashes.
		/// </summary>
		private void tmrFlash_Tick(object sender, EventArgs e)
		{
			if (!this.mapControl1.IsRenderering)
			{
				this.idxFlash--;
				this.tmrFlash.Enabled = this.idxFlash >= 0;
				this.mapControl1.Invalidate();
			}
		}

		private void adicionarVérticeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.AdicionarVertice, this);
		}

		private void removerVérticeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mEdicao.ExecutaAccao(AccoesEdicao.RemoverVertice, this);
		}

		/// <summary>
		/// Layers can report errors from other threads. Invoke moves the call onto the UI thread
		/// and waits for it before the list and icon are touched.
		/// </summary>
		public void NotificaErro(IVSLayer lyr, Exception ex)
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new FrmMapa.NotificaErroHandler(this.NotificaErro), new object[] { lyr, ex });
				return;
			}
			this.listaErros.Add(new ErroAplicacao(lyr, ex));
			this.imgErro.Visible = true;
		}

		/// <summary>
		/// Shows every error collected so far, then clears the list and hides the icon until the
		/// next error.
		/// </summary>
		private void imgErro_Click(object sender, EventArgs e)
		{
			FrmErrosAplicacao.Mostra(this.listaErros);
			this.listaErros.Clear();
			this.imgErro.Visible = false;
		}

		public override string ToString()
		{
			return this.Nome;
		}

		public void MapaDescarregado()
		{
			this.mapControl1.MapaDescarregado();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the horizontal splitter has the map area on top and the data tabs
		/// below. In the top half, the vertical splitter holds the layer list on the left and the
		/// map overlays on the right. The context menu holds the edit, centre and properties items,
		/// and the flash timer ticks every 300 ms.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMapa));
			this.splitterHorizontal = new SplitContainer();
			this.splitterVertical = new SplitContainer();
			this.sharpMapTOC1 = new SharpMapTOC();
			this.caixaTitulo2 = new CaixaTitulo();
			this.imgErro = new PictureBox();
			this.ctlCoordenada1 = new CtlCoordenada();
			this.ctlAzimute1 = new CtlAzimute();
			this.animacao1 = new Animacao();
			this.caixaTitulo1 = new CaixaTitulo();
			this.tcDados = new YaTabControl();
			this.tpExplorador = new YaTabPage();
			this.frmExplorer1 = new CtlExplorer();
			this.imgTabs = new ImageList(this.components);
			this.dpTabDrawer1 = new dpTabDrawer();
			this.ctxMapa = new ContextMenuStrip(this.components);
			this.adicionarVérticeToolStripMenuItem = new ToolStripMenuItem();
			this.removerVérticeToolStripMenuItem = new ToolStripMenuItem();
			this.removerUltimoVertToolStripMenuItem = new ToolStripMenuItem();
			this.centrarToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.concluirToolStripMenuItem = new ToolStripMenuItem();
			this.cancelarToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.coordenadaGPSToolStripMenuItem = new ToolStripMenuItem();
			this.coordenadaXYToolStripMenuItem = new ToolStripMenuItem();
			this.coordenadaAzimuteToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.propriedadesToolStripMenuItem = new ToolStripMenuItem();
			this.MapTip = new ToolTip(this.components);
			this.tmrFlash = new Timer(this.components);
			this.splitterHorizontal.Panel1.SuspendLayout();
			this.splitterHorizontal.Panel2.SuspendLayout();
			this.splitterHorizontal.SuspendLayout();
			this.splitterVertical.Panel1.SuspendLayout();
			this.splitterVertical.Panel2.SuspendLayout();
			this.splitterVertical.SuspendLayout();
			((ISupportInitialize)this.imgErro).BeginInit();
			this.tcDados.SuspendLayout();
			this.tpExplorador.SuspendLayout();
			this.ctxMapa.SuspendLayout();
			this.SuspendLayout();
			this.splitterHorizontal.AccessibleDescription = null;
			this.splitterHorizontal.AccessibleName = null;
			resources.ApplyResources(this.splitterHorizontal, "splitterHorizontal");
			this.splitterHorizontal.BackgroundImage = null;
			this.splitterHorizontal.Font = null;
			this.splitterHorizontal.Name = "splitterHorizontal";
			this.splitterHorizontal.Panel1.AccessibleDescription = null;
			this.splitterHorizontal.Panel1.AccessibleName = null;
			resources.ApplyResources(this.splitterHorizontal.Panel1, "splitterHorizontal.Panel1");
			this.splitterHorizontal.Panel1.BackgroundImage = null;
			this.splitterHorizontal.Panel1.Controls.Add(this.splitterVertical);
			this.splitterHorizontal.Panel1.Font = null;
			this.MapTip.SetToolTip(this.splitterHorizontal.Panel1, resources.GetString("splitterHorizontal.Panel1.ToolTip"));
			this.splitterHorizontal.Panel2.AccessibleDescription = null;
			this.splitterHorizontal.Panel2.AccessibleName = null;
			resources.ApplyResources(this.splitterHorizontal.Panel2, "splitterHorizontal.Panel2");
			this.splitterHorizontal.Panel2.BackgroundImage = null;
			this.splitterHorizontal.Panel2.Controls.Add(this.caixaTitulo1);
			this.splitterHorizontal.Panel2.Controls.Add(this.tcDados);
			this.splitterHorizontal.Panel2.Font = null;
			this.MapTip.SetToolTip(this.splitterHorizontal.Panel2, resources.GetString("splitterHorizontal.Panel2.ToolTip"));
			this.splitterHorizontal.Panel2.Resize += new EventHandler(this.splitContainer1_Panel2_Resize);
			this.MapTip.SetToolTip(this.splitterHorizontal, resources.GetString("splitterHorizontal.ToolTip"));
			this.splitterVertical.AccessibleDescription = null;
			this.splitterVertical.AccessibleName = null;
			resources.ApplyResources(this.splitterVertical, "splitterVertical");
			this.splitterVertical.BackgroundImage = null;
			this.splitterVertical.Font = null;
			this.splitterVertical.Name = "splitterVertical";
			this.splitterVertical.Panel1.AccessibleDescription = null;
			this.splitterVertical.Panel1.AccessibleName = null;
			resources.ApplyResources(this.splitterVertical.Panel1, "splitterVertical.Panel1");
			this.splitterVertical.Panel1.BackgroundImage = null;
			this.splitterVertical.Panel1.Controls.Add(this.sharpMapTOC1);
			this.splitterVertical.Panel1.Controls.Add(this.caixaTitulo2);
			this.splitterVertical.Panel1.Font = null;
			this.MapTip.SetToolTip(this.splitterVertical.Panel1, resources.GetString("splitterVertical.Panel1.ToolTip"));
			this.splitterVertical.Panel2.AccessibleDescription = null;
			this.splitterVertical.Panel2.AccessibleName = null;
			resources.ApplyResources(this.splitterVertical.Panel2, "splitterVertical.Panel2");
			this.splitterVertical.Panel2.BackgroundImage = null;
			this.splitterVertical.Panel2.Controls.Add(this.imgErro);
			this.splitterVertical.Panel2.Controls.Add(this.ctlCoordenada1);
			this.splitterVertical.Panel2.Controls.Add(this.ctlAzimute1);
			this.splitterVertical.Panel2.Controls.Add(this.animacao1);
			this.splitterVertical.Panel2.Font = null;
			this.MapTip.SetToolTip(this.splitterVertical.Panel2, resources.GetString("splitterVertical.Panel2.ToolTip"));
			this.MapTip.SetToolTip(this.splitterVertical, resources.GetString("splitterVertical.ToolTip"));
			this.sharpMapTOC1.AccessibleDescription = null;
			this.sharpMapTOC1.AccessibleName = null;
			this.sharpMapTOC1.AllowDrop = true;
			resources.ApplyResources(this.sharpMapTOC1, "sharpMapTOC1");
			this.sharpMapTOC1.BackColor = Color.White;
			this.sharpMapTOC1.BackgroundImage = null;
			this.sharpMapTOC1.BorderStyle = BorderStyle.FixedSingle;
			this.sharpMapTOC1.Font = null;
			this.sharpMapTOC1.LayerActivo = null;
			this.sharpMapTOC1.Name = "sharpMapTOC1";
			this.MapTip.SetToolTip(this.sharpMapTOC1, resources.GetString("sharpMapTOC1.ToolTip"));
			this.caixaTitulo2.AccessibleDescription = null;
			this.caixaTitulo2.AccessibleName = null;
			resources.ApplyResources(this.caixaTitulo2, "caixaTitulo2");
			this.caixaTitulo2.BackColor = Color.FromArgb(206, 223, 247);
			this.caixaTitulo2.BackgroundImage = null;
			this.caixaTitulo2.Font = null;
			this.caixaTitulo2.MostraFechar = false;
			this.caixaTitulo2.MostraMini = true;
			this.caixaTitulo2.Name = "caixaTitulo2";
			this.MapTip.SetToolTip(this.caixaTitulo2, resources.GetString("caixaTitulo2.ToolTip"));
			this.caixaTitulo2.ClickMini += new EventHandler(this.caixaTitulo2_ClickMini);
			this.imgErro.AccessibleDescription = null;
			this.imgErro.AccessibleName = null;
			resources.ApplyResources(this.imgErro, "imgErro");
			this.imgErro.BackgroundImage = null;
			this.imgErro.Font = null;
			this.imgErro.Image = Resources._63erroMapa;
			this.imgErro.ImageLocation = null;
			this.imgErro.Name = "imgErro";
			this.imgErro.TabStop = false;
			this.MapTip.SetToolTip(this.imgErro, resources.GetString("imgErro.ToolTip"));
			this.imgErro.Click += new EventHandler(this.imgErro_Click);
			this.ctlCoordenada1.AccessibleDescription = null;
			this.ctlCoordenada1.AccessibleName = null;
			resources.ApplyResources(this.ctlCoordenada1, "ctlCoordenada1");
			this.ctlCoordenada1.BackgroundImage = null;
			this.ctlCoordenada1.BorderStyle = BorderStyle.FixedSingle;
			this.ctlCoordenada1.Font = null;
			this.ctlCoordenada1.Name = "ctlCoordenada1";
			this.MapTip.SetToolTip(this.ctlCoordenada1, resources.GetString("ctlCoordenada1.ToolTip"));
			this.ctlAzimute1.AccessibleDescription = null;
			this.ctlAzimute1.AccessibleName = null;
			resources.ApplyResources(this.ctlAzimute1, "ctlAzimute1");
			this.ctlAzimute1.BackgroundImage = null;
			this.ctlAzimute1.BorderStyle = BorderStyle.FixedSingle;
			this.ctlAzimute1.Font = null;
			this.ctlAzimute1.Name = "ctlAzimute1";
			this.MapTip.SetToolTip(this.ctlAzimute1, resources.GetString("ctlAzimute1.ToolTip"));
			this.animacao1.AccessibleDescription = null;
			this.animacao1.AccessibleName = null;
			resources.ApplyResources(this.animacao1, "animacao1");
			this.animacao1.BackgroundImage = null;
			this.animacao1.BackMap = null;
			this.animacao1.Bitmap = null;
			this.animacao1.Font = null;
			this.animacao1.IconFilePrefix = null;
			this.animacao1.Name = "animacao1";
			this.MapTip.SetToolTip(this.animacao1, resources.GetString("animacao1.ToolTip"));
			this.animacao1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.animacao1_MouseClick);
			this.caixaTitulo1.AccessibleDescription = null;
			this.caixaTitulo1.AccessibleName = null;
			resources.ApplyResources(this.caixaTitulo1, "caixaTitulo1");
			this.caixaTitulo1.BackColor = Color.FromArgb(206, 223, 247);
			this.caixaTitulo1.BackgroundImage = null;
			this.caixaTitulo1.Font = null;
			this.caixaTitulo1.MostraFechar = true;
			this.caixaTitulo1.MostraMini = true;
			this.caixaTitulo1.Name = "caixaTitulo1";
			this.MapTip.SetToolTip(this.caixaTitulo1, resources.GetString("caixaTitulo1.ToolTip"));
			this.caixaTitulo1.ClickClose += new EventHandler(this.caixaTitulo1_ClickClose);
			this.caixaTitulo1.ClickMini += new EventHandler(this.caixaTitulo1_ClickMini);
			this.tcDados.AccessibleDescription = null;
			this.tcDados.AccessibleName = null;
			this.tcDados.ActiveColor = Color.FromArgb(239, 243, 255);
			resources.ApplyResources(this.tcDados, "tcDados");
			this.tcDados.BackColor = Color.FromArgb(239, 243, 255);
			this.tcDados.BackgroundImage = null;
			this.tcDados.BorderColor = Color.FromArgb(140, 178, 255);
			this.tcDados.Controls.Add(this.tpExplorador);
			this.tcDados.Font = null;
			this.tcDados.ImageIndex = -1;
			this.tcDados.ImageList = this.imgTabs;
			this.tcDados.InactiveColor = Color.FromArgb(225, 225, 225);
			this.tcDados.Name = "tcDados";
			this.tcDados.ScrollButtonStyle = YaScrollButtonStyle.Never;
			this.tcDados.SelectedIndex = 0;
			this.tcDados.SelectedTab = this.tpExplorador;
			this.tcDados.TabDock = DockStyle.Bottom;
			this.tcDados.TabDrawer = this.dpTabDrawer1;
			this.tcDados.TabFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.MapTip.SetToolTip(this.tcDados, resources.GetString("tcDados.ToolTip"));
			this.tpExplorador.AccessibleDescription = null;
			this.tpExplorador.AccessibleName = null;
			resources.ApplyResources(this.tpExplorador, "tpExplorador");
			this.tpExplorador.BackgroundImage = null;
			this.tpExplorador.Controls.Add(this.frmExplorer1);
			this.tpExplorador.Font = null;
			this.tpExplorador.ImageIndex = 0;
			this.tpExplorador.Name = "tpExplorador";
			this.MapTip.SetToolTip(this.tpExplorador, resources.GetString("tpExplorador.ToolTip"));
			this.frmExplorer1.AccessibleDescription = null;
			this.frmExplorer1.AccessibleName = null;
			resources.ApplyResources(this.frmExplorer1, "frmExplorer1");
			this.frmExplorer1.BackgroundImage = null;
			this.frmExplorer1.Cursor = Cursors.Default;
			this.frmExplorer1.Font = null;
			this.frmExplorer1.Name = "frmExplorer1";
			this.MapTip.SetToolTip(this.frmExplorer1, resources.GetString("frmExplorer1.ToolTip"));
			this.imgTabs.ImageStream = ((ImageListStreamer)(resources.GetObject("imgTabs.ImageStream")));
			this.imgTabs.TransparentColor = Color.Transparent;
			this.imgTabs.Images.SetKeyName(0, "12abrir.png");
			this.imgTabs.Images.SetKeyName(1, "13verTabela.png");
			this.ctxMapa.AccessibleDescription = null;
			this.ctxMapa.AccessibleName = null;
			resources.ApplyResources(this.ctxMapa, "ctxMapa");
			this.ctxMapa.BackgroundImage = null;
			this.ctxMapa.Font = null;
			this.ctxMapa.Items.AddRange(new ToolStripItem[] {
				this.adicionarVérticeToolStripMenuItem,
				this.removerVérticeToolStripMenuItem,
				this.removerUltimoVertToolStripMenuItem,
				this.centrarToolStripMenuItem,
				this.toolStripSeparator1,
				this.concluirToolStripMenuItem,
				this.cancelarToolStripMenuItem,
				this.toolStripSeparator2,
				this.coordenadaGPSToolStripMenuItem,
				this.coordenadaXYToolStripMenuItem,
				this.coordenadaAzimuteToolStripMenuItem,
				this.toolStripSeparator3,
				this.propriedadesToolStripMenuItem});
			this.ctxMapa.Name = "contextMenuStrip1";
			this.MapTip.SetToolTip(this.ctxMapa, resources.GetString("ctxMapa.ToolTip"));
			this.adicionarVérticeToolStripMenuItem.AccessibleDescription = null;
			this.adicionarVérticeToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.adicionarVérticeToolStripMenuItem, "adicionarVérticeToolStripMenuItem");
			this.adicionarVérticeToolStripMenuItem.BackgroundImage = null;
			this.adicionarVérticeToolStripMenuItem.Name = "adicionarVérticeToolStripMenuItem";
			this.adicionarVérticeToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.adicionarVérticeToolStripMenuItem.Click += new EventHandler(this.adicionarVérticeToolStripMenuItem_Click);
			this.removerVérticeToolStripMenuItem.AccessibleDescription = null;
			this.removerVérticeToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.removerVérticeToolStripMenuItem, "removerVérticeToolStripMenuItem");
			this.removerVérticeToolStripMenuItem.BackgroundImage = null;
			this.removerVérticeToolStripMenuItem.Name = "removerVérticeToolStripMenuItem";
			this.removerVérticeToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.removerVérticeToolStripMenuItem.Click += new EventHandler(this.removerVérticeToolStripMenuItem_Click);
			this.removerUltimoVertToolStripMenuItem.AccessibleDescription = null;
			this.removerUltimoVertToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.removerUltimoVertToolStripMenuItem, "removerUltimoVertToolStripMenuItem");
			this.removerUltimoVertToolStripMenuItem.BackgroundImage = null;
			this.removerUltimoVertToolStripMenuItem.Name = "removerUltimoVertToolStripMenuItem";
			this.removerUltimoVertToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.removerUltimoVertToolStripMenuItem.Click += new EventHandler(this.removerUltimoVertToolStripMenuItem_Click);
			this.centrarToolStripMenuItem.AccessibleDescription = null;
			this.centrarToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.centrarToolStripMenuItem, "centrarToolStripMenuItem");
			this.centrarToolStripMenuItem.BackgroundImage = null;
			this.centrarToolStripMenuItem.Name = "centrarToolStripMenuItem";
			this.centrarToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.centrarToolStripMenuItem.Click += new EventHandler(this.centrarToolStripMenuItem_Click);
			this.toolStripSeparator1.AccessibleDescription = null;
			this.toolStripSeparator1.AccessibleName = null;
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.concluirToolStripMenuItem.AccessibleDescription = null;
			this.concluirToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.concluirToolStripMenuItem, "concluirToolStripMenuItem");
			this.concluirToolStripMenuItem.BackgroundImage = null;
			this.concluirToolStripMenuItem.Name = "concluirToolStripMenuItem";
			this.concluirToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.concluirToolStripMenuItem.Click += new EventHandler(this.concluirToolStripMenuItem_Click);
			this.cancelarToolStripMenuItem.AccessibleDescription = null;
			this.cancelarToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.cancelarToolStripMenuItem, "cancelarToolStripMenuItem");
			this.cancelarToolStripMenuItem.BackgroundImage = null;
			this.cancelarToolStripMenuItem.Name = "cancelarToolStripMenuItem";
			this.cancelarToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.cancelarToolStripMenuItem.Click += new EventHandler(this.cancelarToolStripMenuItem_Click);
			this.toolStripSeparator2.AccessibleDescription = null;
			this.toolStripSeparator2.AccessibleName = null;
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.coordenadaGPSToolStripMenuItem.AccessibleDescription = null;
			this.coordenadaGPSToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.coordenadaGPSToolStripMenuItem, "coordenadaGPSToolStripMenuItem");
			this.coordenadaGPSToolStripMenuItem.BackgroundImage = null;
			this.coordenadaGPSToolStripMenuItem.Name = "coordenadaGPSToolStripMenuItem";
			this.coordenadaGPSToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.coordenadaGPSToolStripMenuItem.Click += new EventHandler(this.coordenadaGPSToolStripMenuItem_Click);
			this.coordenadaXYToolStripMenuItem.AccessibleDescription = null;
			this.coordenadaXYToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.coordenadaXYToolStripMenuItem, "coordenadaXYToolStripMenuItem");
			this.coordenadaXYToolStripMenuItem.BackgroundImage = null;
			this.coordenadaXYToolStripMenuItem.Name = "coordenadaXYToolStripMenuItem";
			this.coordenadaXYToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.coordenadaXYToolStripMenuItem.Click += new EventHandler(this.coordenadaXYToolStripMenuItem_Click);
			this.coordenadaAzimuteToolStripMenuItem.AccessibleDescription = null;
			this.coordenadaAzimuteToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.coordenadaAzimuteToolStripMenuItem, "coordenadaAzimuteToolStripMenuItem");
			this.coordenadaAzimuteToolStripMenuItem.BackgroundImage = null;
			this.coordenadaAzimuteToolStripMenuItem.Name = "coordenadaAzimuteToolStripMenuItem";
			this.coordenadaAzimuteToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.coordenadaAzimuteToolStripMenuItem.Click += new EventHandler(this.coordenadaAzimuteToolStripMenuItem_Click);
			this.toolStripSeparator3.AccessibleDescription = null;
			this.toolStripSeparator3.AccessibleName = null;
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.propriedadesToolStripMenuItem.AccessibleDescription = null;
			this.propriedadesToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.propriedadesToolStripMenuItem, "propriedadesToolStripMenuItem");
			this.propriedadesToolStripMenuItem.BackgroundImage = null;
			this.propriedadesToolStripMenuItem.Name = "propriedadesToolStripMenuItem";
			this.propriedadesToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.propriedadesToolStripMenuItem.Click += new EventHandler(this.propriedadesToolStripMenuItem_Click);
			this.tmrFlash.Interval = 300;
			this.tmrFlash.Tick += new EventHandler(this.tmrFlash_Tick);
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.FromArgb(225, 225, 225);
			this.BackgroundImage = null;
			this.Controls.Add(this.splitterHorizontal);
			this.Font = null;
			this.Name = "FrmMapa";
			this.MapTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.Load += new EventHandler(this.FrmMapa_Load);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FrmMapa_MouseMove);
			this.Resize += new EventHandler(this.FrmMapa_Resize);
			this.Enter += new EventHandler(this.FrmMapa_Enter);
			this.splitterHorizontal.Panel1.ResumeLayout(false);
			this.splitterHorizontal.Panel2.ResumeLayout(false);
			this.splitterHorizontal.ResumeLayout(false);
			this.splitterVertical.Panel1.ResumeLayout(false);
			this.splitterVertical.Panel2.ResumeLayout(false);
			this.splitterVertical.ResumeLayout(false);
			((ISupportInitialize)this.imgErro).EndInit();
			this.tcDados.ResumeLayout(false);
			this.tpExplorador.ResumeLayout(false);
			this.ctxMapa.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
