/*
 * Runs an interactive map-editing session on one vector layer at a time. IniciaEdicao binds the
 * layer and its editable data source, and TerminaEdicao saves or discards, runs its handlers and
 * resets all session state. In between, the map control forwards mouse events here. AnalizaPonto
 * first snaps each position to the nearest vertex of the edit layer or of snap layers, then passes
 * it to the active IFuncaoEdicao chosen through SetFuncao. MapPaint draws the overlay: selected
 * vertices, the sketch line, extra geometries, the active vertex and the snap marker. The static
 * command fields are filled by CriaUI, which must run before any session starts.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SharpMap;
using SharpMap.Converters.NTS;
using SharpMap.Data;
using SharpMap.Geometries;
using SharpMap.Layers;
using SharpMap.Rendering;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using RenleVan.Base;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;
using RenleVan.Core.UI;
using RenleVan.Edicao.Botoes;
using RenleVan.Edicao.Funcoes;
using GeometryFactory = GisSharpBlog.NetTopologySuite.Geometries.GeometryFactory;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Edicao
{
    /// <summary>
    /// One instance per FrmMapa. Its internal fields are the shared state that edit functions read
    /// and change through the MotorEdicao passed to each of their calls.
    /// </summary>
    public class MotorEdicao
    {
        internal FrmMapa owner;
        internal ApplicationUI app;
        /// <summary>
        /// Nearest vertex found by the last snap search, or null when none lay within tolerance.
        /// MapPaint draws a red square on it and MapRefreshed clears it.
        /// </summary>
        private Point ptSnap;
        private Point ptSnapOrigem; //id poiter para não ter que procurar de novo, passa a descobrir novo snap point ao mudar esta referencia
        internal Point VerticeActivo;
        /// <summary>
        /// True from MouseDown until MouseUp, or until MouseLeave during a session. While it is
        /// set, snapping no longer moves VerticeActivo, so the vertex being dragged stays the
        /// active one.
        /// </summary>
        internal bool Dragging;
        /// <summary>
        /// These static command fields are filled by CriaUI. cmdEdicaoIniciar, cmdCancelar,
        /// cmdConcluir and cmdEditar are dereferenced by instance methods, so CriaUI has to run
        /// first.
        /// </summary>
        public static Botoes.Editar cmdEditar = null;
        internal static Botoes.Cancelar cmdCancelar;
        internal static Botoes.Concluir cmdConcluir;
        public static IEditCommand cmdNovaGeom = null;
        public static IEditCommand cmdReshape = null;
        public static IEditCommand cmdMove = null;
        internal static Botoes.EdicaoIniciar cmdEdicaoIniciar;
        public static ICommand cmdSelecionar = null;

        //guarda a info sobre o ponto inicial do drag
        internal Point StartDragWorldPos;
        internal MouseEventArgs StartDragImagePos;
        /// <summary>
        /// Last position seen by MouseMove or MouseAction. MouseMove updates it only after the
        /// active function has handled the move, so during that call it still holds the previous
        /// position.
        /// </summary>
        internal Point LastDragWorldPos;
        internal MouseEventArgs LastDragImagePos;

        internal Point DragWorldPos;
        internal MouseEventArgs DragImagePos;

        public bool podeApagar = true;

        /// <summary>
        /// Snap radius in screen pixels. AnalizaPonto converts it to world units with the current
        /// pixel width, so the radius on screen stays the same at every zoom. Example: 5 px at 0.2
        /// world units per pixel gives 1.0.
        /// </summary>
        private int ToleranciaSnapPx = 5;
        private double ToleranciaSnap = 5; //em world units
        /// <summary>
        /// Sketch line of the active function. MapPaint draws it with its vertices, SetFuncao and
        /// TerminaEdicao empty it, and ExecutaAccao takes its last vertex as the reference point.
        /// </summary>
        internal LineString LinhaTemp = new LineString();
        /// <summary>
        /// Extra geometries that MapPaint draws in its main style. They are emptied when switching
        /// to a different function and when editing ends.
        /// </summary>
        internal GeometryCollection GeomsEdit = new GeometryCollection();
        /// <summary>
        /// When set, MapPaint draws this shape with thick red and pink pens and marks its vertices
        /// with pink squares.
        /// </summary>
        internal Geometry ShapeDebug;
        public IFuncaoEdicao FuncaoActiva;
        /// <summary>
        /// Command whose function is active. SetFuncao compares against it to tell a switch apart
        /// from reselecting the same command.
        /// </summary>
        internal IEditCommand cmdFuncaoActiva;
        //para os algoritmos
        internal static GeometryFactory gFact = new GeometryFactory();
        /// <summary>
        /// Style for every vertex drawn in vertices-only mode. Its symbol is the 4-pixel green
        /// square set in the constructor.
        /// </summary>
        private SharpMap.Styles.IVectorStyle styleVertices = new SharpMap.Styles.VectorStyle();

        public MotorEdicao(FrmMapa owner)
        {
            this.owner = owner;
            styleVertices.Symbol = CriaPonto(4, Color.Green);
        }

        /// <summary>
        /// Rows of the edit layer's selection table, meaning the features under edit. It reads
        /// through _LayerEdicao, so it is only usable while a session is open.
        /// </summary>
        internal DataRowCollection Selecionados
        {
            get { return _LayerEdicao.Seleccao.DataTable.Rows; }
        }
        #region eventos

        public delegate void ActivarFuncao(MotorEdicao me, IFuncaoEdicao FuncaoAntiga, IFuncaoEdicao FuncaoNova);
        public event ActivarFuncao OnActivarFuncao;

        /// <summary>
        /// Backing delegates for the three events below. IniciaEdicao uses the start delegate's
        /// return value to veto the session; the return values of the end handlers are not read.
        /// </summary>
        private EdicaoHandler iniciaEdicao;
        private EdicaoHandler beforeTerminaEdicao;
        private EdicaoHandler afterTerminaEdicao;

        public event EdicaoHandler OnIniciaEdicao
        {
            add { iniciaEdicao += value; }
            remove { iniciaEdicao -= value; }
        }
        public event EdicaoHandler OnBeforeTerminaEdicao
        {
            add { beforeTerminaEdicao += value; }
            remove { beforeTerminaEdicao -= value; }
        }
        public event EdicaoHandler OnAfterTerminaEdicao
        {
            add { afterTerminaEdicao += value; }
            remove { afterTerminaEdicao -= value; }
        }

        #endregion
        internal IMapControl mapBox
        {
            get { return owner.mapControl1; }
        }

        /// <summary>
        /// A session is open exactly while an edit layer is set. Every guard in this class checks
        /// _LayerEdicao, so clearing that field ends the session for all of them.
        /// </summary>
        public bool EmEdicao
        {
            get { return (_LayerEdicao != null); }
        }

        public IVSEditavel DSEdicao
        {
            get { return _DSEdicao; }
        }

        /// <summary>
        /// Setting the layer also derives the editable data source from the layer's DataSource.
        /// That source is null when the data source is not IVSEditavel.
        /// </summary>
        public IVSVectorLayer LayerEdicao
        {
            get { return _LayerEdicao; }
            set
            {
                _LayerEdicao = value;
                // This reads the new layer's DataSource, so code that clears the layer writes the
                // _LayerEdicao field directly instead of using this setter.
                _DSEdicao = (_LayerEdicao as IDataLayer).DataSource as IVSEditavel;
            }
        }

        internal IVSVectorLayer _LayerEdicao;
        internal IVSEditavel _DSEdicao;

        /// <summary>
        /// Inicializa motor de edicao. O motor só faz edição em uma camada de cada vez.
        /// </summary>
        public bool IniciaEdicao(IApplicationUI app, CtlLayerTOC itemTOC, object caller)
        {
            LayerEdicao = itemTOC.Vslyr as IVSVectorLayer;
            // The layer is set before the handlers run, so a handler can inspect it. If a handler
            // refuses, the layer is cleared again and EmEdicao stays false.
            if (iniciaEdicao != null && !(iniciaEdicao(this, itemTOC, caller, false)))
            {
                _LayerEdicao = null;
                return false;
            }
            // app and itemTOC are stored only once the handlers accept, and TerminaEdicao later
            // relies on both.
            this.app = app as ApplicationUI;
            this.itemTOC = itemTOC;
            this.itemTOC.ImgEdicaoVisible = true;
           
            // The data source runs with its cache unlimited for the whole session. TerminaEdicao
            // restores the limit and clears the cache.
            LayerEdicao.DataSourceVS.LimitarCache = false;
            _DSEdicao.EmEdicao = true;

            (app.mapaActivo as FrmMapa).SetContextMenuMode(ContextMenuMode.Edicao);
            
            // Runs after the layer is set, so the start button is configured with EmEdicao true.
            cmdEdicaoIniciar.ConfiguraBotao(EmEdicao);
            app.ActualizaEstadoInterface();
            
            // NecessitaDrawFeatures becomes true only for the edit layer and for layers flagged
            // UsadaParaSnap, and false for every other vector layer. ExtraiSnap later reads
            // DrawFeatures from this same set of layers.
            foreach (CtlLayerTOC item in owner.TOC.lstLayers)
            {
                if (item.Vslyr is IVSVectorLayer)
                {
                    IVSVectorLayer lyr = item.Vslyr as IVSVectorLayer;
                    lyr.NecessitaDrawFeatures = lyr.UsadaParaSnap || item.Vslyr == _LayerEdicao;
                }
            }
            // Full refresh, so the map redraws with the new layer flags.
            app.mapaActivo.MapImage.Refresh(true);
            return true;
        }

        private CtlLayerTOC itemTOC;

        /// <summary>
        /// Termina a edicao. Se Grava == true, então é para gravar os dados. Caso
        /// contrario, restauro os dados na layer.
        /// </summary>
        public void TerminaEdicao(IVSEditavel vslyr, bool Grava)
        {
            // Before-handlers run first, even when saving then fails and the session stays open.
            if (beforeTerminaEdicao != null)
            {
                beforeTerminaEdicao(this, itemTOC, null, Grava);
            }
            
            // If saving fails, the error is shown and the session stays open with its edits, to be
            // saved again or discarded.
            if (Grava)
            {
                if(!_DSEdicao.GravaAlteracoesEmCache())
                {
                    MessageBox.Show(Mensagens.ErroGravarAlteracoes + "\n" + _DSEdicao.MensagemErro);
                    return;
                }
            }

            // The attribute table reloads its data after the edits have been saved or discarded.
            if (_LayerEdicao.TabelaAtributos != null)
            {
                _LayerEdicao.TabelaAtributos.ActualizaDados();
            }
         
            // After-handlers run while the edit layer and data source are still set, before the
            // session state is reset below.
            if (afterTerminaEdicao != null)
            {
                afterTerminaEdicao(this, itemTOC, null, Grava);
            }

            (app.mapaActivo as FrmMapa).SetContextMenuMode(ContextMenuMode.Normal);

            // Every piece of session state is reset from here on. The selection is cleared on the
            // layer and on the row collection before the layer reference is dropped, because
            // Selecionados reads through _LayerEdicao.
            GeomsEdit.Collection.Clear();
            ShapeDebug = null;
            LinhaTemp.Vertices.Clear();
            _DSEdicao.EmEdicao = false;
            _LayerEdicao.DataSourceVS.LimitarCache = true;
            _LayerEdicao.DataSourceVS.LimpaCache();

            LayerEdicao.Seleccao.Clear();
            Selecionados.Clear();
            _LayerEdicao = null;
            VerticeActivo = null;
            if (itemTOC != null)
            {
                itemTOC.ImgEdicaoVisible = false;
            }

            // EmEdicao is now false, so the start button and the interface show the non-editing
            // state.
            cmdEdicaoIniciar.ConfiguraBotao(EmEdicao);
            app.ActualizaEstadoInterface();

            app.mapaActivo.MapImage.Refresh(true);

            // Unlike IniciaEdicao, this turns the flag off for every vector layer, snap layers
            // included.
            foreach (CtlLayerTOC item in owner.TOC.lstLayers)
            {
                if (item.Vslyr is IVSVectorLayer)
                {
                    IVSVectorLayer lyr = item.Vslyr as IVSVectorLayer;
                    lyr.NecessitaDrawFeatures = false;
                }
            }
        }

        /// <summary>
        /// Draws the edit overlay onto g. Each call builds fresh styles, so the ShapeDebug changes
        /// below only affect this paint. Later drawings cover earlier ones, and the snap marker
        /// comes last so it sits on top.
        /// </summary>
        internal void MapPaint(System.Drawing.Graphics g, System.Drawing.Bitmap bmpToDaw)
        {
            if (_LayerEdicao == null)
            {
                return;
            }

            VectorStyle style = new VectorStyle();
            style.Fill = new SolidBrush(Color.FromArgb(127, Color.LightGoldenrodYellow));
            style.Line = new Pen(Color.Red, 1);
            style.Outline = new Pen(Color.Red, 1);
            style.Symbol = CriaPonto(5, Color.Yellow);

            style.EnableOutline = true;
            VectorStyle styleVertice = new VectorStyle();
            styleVertice.Symbol = CriaPonto(5, Color.Purple);
            styleVertice.Fill = new SolidBrush(Color.FromArgb(200,Color.LightYellow));

            // Selected features are drawn vertices only, as green squares from styleVertices. The
            // style argument is ignored in that mode.
            foreach (FeatureDataRow selecionado in Selecionados)
            {
                RenderGeometry(g, mapBox.GetMap(), false, selecionado.Geometry, style,true);
            }

            // LinhaTemp is drawn three times: first its vertices in green, then its line with
            // styleVertice, then each vertex again as a yellow 5-pixel square over the green ones.
            RenderGeometry(g, mapBox.GetMap(), false, LinhaTemp, style, true);
            if (VerticeActivo != null)
            {
                // The active vertex is drawn as a 5-pixel purple square.
                RenderGeometry(g, mapBox.GetMap(), false, VerticeActivo, styleVertice);
            }
            RenderGeometry(g, mapBox.GetMap(), false, LinhaTemp, styleVertice);

            //----vertices da linhatemp+

            foreach (Point pt in LinhaTemp.Vertices)
            {
                RenderGeometry(g, mapBox.GetMap(), false, pt, style);
            }

            foreach (Geometry geom in GeomsEdit)
            {
                RenderGeometry(g, mapBox.GetMap(), false, geom, style);
            }
            //--------------

            if (ShapeDebug != null)
            {
                styleVertice.Line.Color = Color.Red;
                styleVertice.Line.Width = 3;

                styleVertice.Outline.Color = Color.Pink;
                styleVertice.Outline.Width = 3;

                styleVertice.Fill = new SolidBrush(Color.Yellow);
                RenderGeometry(g, mapBox.GetMap(), false, ShapeDebug, styleVertice);
                //mostra todos os vertices a rosa
                LinearRing lr = null;

                // For polygons only the exterior ring's vertices are marked. A MultiLineString's
                // lines are gathered into one ring only so they can be walked; two lines of 3 and
                // 4 vertices give 7 pink markers.
                if (ShapeDebug is Polygon)
                {
                    lr = (ShapeDebug as Polygon).ExteriorRing;
                }

                if (ShapeDebug is LinearRing)
                {
                    lr = ShapeDebug as LinearRing;
                }

                if (ShapeDebug is MultiLineString)
                {
                    lr = new LinearRing();
                    MultiLineString mLine = ShapeDebug as MultiLineString;
                    foreach (LineString ls in mLine.LineStrings)
                    {
                        foreach (Point pt in ls.Vertices)
                        {
                            lr.Vertices.Add(pt);
                        }

                    }
                }

                if (lr != null)
                {
                    style.Symbol = CriaPonto(7, Color.Pink);
                    foreach (Point pt in lr.Vertices)
                    {
                        RenderGeometry(g, mapBox.GetMap(), false, pt, style);
                    }
                }
            }

            // The active function paints its own feedback after the engine's overlay.
            if (FuncaoActiva != null)
            {
                FuncaoActiva.MapPaint(mapBox, this, g, bmpToDaw);
            }

            if (ptSnap != null)
            {
                // The snap point is converted to image coordinates and marked with an 8x8 square
                // centred on it, from −4 to +4 pixels on each axis.
                PointF ptImg = ptSnap.TransformToImage(mapBox.GetMap());
                g.DrawRectangle(new Pen(Brushes.Red), ptImg.X - 4, ptImg.Y - 4, 8, 8);
            }
        }

        /// <summary>
        /// Returns a Width×Width bitmap filled with one colour, used as a point symbol. The
        /// Graphics is disposed in finally; the bitmap belongs to the caller.
        /// </summary>
        private Bitmap CriaPonto(int Width, Color cor)
        {
            Bitmap bmp = new Bitmap(Width, Width);
            Graphics g = Graphics.FromImage(bmp);
            try
            {
                g.Clear(cor);
            }
            finally
            {
                g.Dispose();
            }
            return bmp;
        }

        /// <summary>
        /// Public entry that always draws full geometries. The vertices-only mode is reached only
        /// through the private overload.
        /// </summary>
        public void RenderGeometry(System.Drawing.Graphics g, Map map, bool clipLayer, Geometry feature, IVectorStyle style)
        {
            RenderGeometry(g, map, clipLayer, feature, style, false);
        }

        /// <summary>
        /// Dispatches on the runtime type. Polygons and line strings are drawn in full, or as their
        /// vertices only when SoVertices is set. Points are always drawn with the style's symbol,
        /// and collections recurse with the same flag. Any other geometry type draws nothing.
        /// </summary>
        private void RenderGeometry(System.Drawing.Graphics g, Map map, bool clipLayer, Geometry feature, IVectorStyle style, bool SoVertices)
        {
            if (feature is Polygon)
            {
                Polygon p = feature as Polygon;
                if (SoVertices)
                {
                    RenderGeometryVertices(g, map, clipLayer, p.ExteriorRing);

                    //Interior rings 
                    foreach (LinearRing ir in p.InteriorRings)
                        RenderGeometryVertices(g, map, clipLayer, ir);
                }
                else
                {
                    // The outline pen is passed only when the style enables outlines; otherwise
                    // null is passed.
                    if (style.EnableOutline)
                        VectorRenderer.DrawPolygon(g, p, style.Fill, style.Outline, clipLayer, map);
                    else
                        VectorRenderer.DrawPolygon(g, p, style.Fill, null, clipLayer, map);
                }
            }
            else if (feature is LineString)
            {
                if (SoVertices)
                {
                    RenderGeometryVertices(g, map, clipLayer, feature as LineString);
                }
                else
                {
                    VectorRenderer.DrawLineString(g, (LineString) feature, style.Line, map);
                }
            }
            else if (feature is Point)
                VectorRenderer.DrawPoint(g, (Point) feature, style.Symbol, style.SymbolScale, style.SymbolOffset,
                                         style.SymbolRotation, map);
            else if (feature is GeometryCollection)
            {
                foreach (Geometry geom in (GeometryCollection)feature)
                {
                    RenderGeometry(g, map, clipLayer, geom, style, SoVertices);
                }
            }

        }
        /// <summary>
        /// Each vertex is drawn as a point with styleVertices, so the caller's style never affects
        /// vertex markers.
        /// </summary>
        private void RenderGeometryVertices(System.Drawing.Graphics g, Map map, bool clipLayer, LineString ls)
        {
            for (int i = 0; i < ls.Vertices.Count; i++)
            {
                Point vertice = ls.Vertices[i];
                RenderGeometry(g, map, clipLayer, vertice, styleVertices);
            }
        }

        /// <summary>
        /// Procura o ID do feature mais perto do ponto. Se não houver é -1.
        /// </summary>
        internal int FindFeature(Point WorldPos, double Tolerancia)
        {
            // Returns the index in Selecionados of the feature nearest to WorldPos, or -1.
            // Distances come from NetTopologySuite after each geometry is converted. Tolerancia
            // shrinks to each new best distance, so only a strictly closer row replaces the match.
            // Example: tolerance 3 with rows at 2, 1.5 and 2.5 gives index 1.
            double distnova;
            int Found = -1;

            for (int i = 0; i < Selecionados.Count; i++)
            {
                // A row whose geometry fails conversion or measurement is skipped by the empty
                // catch and does not stop the search.
                try
                {

                    FeatureDataRow feature = (Selecionados[i] as FeatureDataRow);
                    if (feature.Geometry != null)
                    {
                        GisSharpBlog.NetTopologySuite.Geometries.Point p1 = new GisSharpBlog.NetTopologySuite.Geometries.Point(WorldPos.X, WorldPos.Y);
                        GisSharpBlog.NetTopologySuite.Geometries.Geometry g1 = GeometryConverter.ToNTSGeometry(feature.Geometry, gFact);
                        if ((distnova = p1.Distance(g1)) < Tolerancia)
                        {
                            Found = i;
                            Tolerancia = distnova;
                            // An exact hit cannot be beaten, so the search stops there.
                            if (Tolerancia == 0) return Found;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return Found;
        }

        /// <summary>
        /// Snaps the position, lets the active function handle it, records it as the last drag
        /// position and repaints. Errors are shown to the user instead of reaching the map control.
        /// </summary>
        internal void MouseMove(Point WorldPos, MouseEventArgs ImagePos)
        {
            try
            {
                if (_LayerEdicao != null)
                {
                    WorldPos = AnalizaPonto(WorldPos);

                    if (FuncaoActiva != null)
                    {
                        FuncaoActiva.MouseMove(mapBox, this, WorldPos, ImagePos);
                    }

                    LastDragImagePos = ImagePos;
                    LastDragWorldPos = WorldPos;
                    mapBox.Invalidate();
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        internal void MouseUp(Point WorldPos, MouseEventArgs ImagePos)
        {
            try
            {
                if (_LayerEdicao != null)
                {
                    WorldPos = AnalizaPonto(WorldPos);
                    if (FuncaoActiva != null)
                    {
                        FuncaoActiva.MouseUp(mapBox, this, WorldPos, ImagePos);
                    }
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
            // Dragging is cleared outside the try, so it resets even when no session is open or
            // the function throws.
            Dragging = false;
        }

        /// <summary>
        /// Ends a drag when the pointer leaves the map, but only during a session. Nothing is
        /// snapped here because no position is passed.
        /// </summary>
        internal void MouseLeave(EventArgs e)
        {
            try
            {
                if (_LayerEdicao != null)
                {
                    Dragging = false;
                    if (FuncaoActiva != null)
                    {
                        FuncaoActiva.MouseLeave(mapBox, this, e);
                    }
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        /// <summary>
        /// Simulates a click at a given world point. Every start and last drag position is set to
        /// it, and it reaches the function as a mouse-up with no MouseDown and no snapping.
        /// ExecutaAccao uses this for GPS coordinates.
        /// </summary>
        internal void MouseAction(Point WorldPos, MouseEventArgs ImagePos)
        {
            StartDragImagePos = ImagePos;
            StartDragWorldPos = WorldPos;
            LastDragWorldPos = WorldPos;
            LastDragImagePos = ImagePos;
            if (FuncaoActiva != null)
            {
                FuncaoActiva.MouseUp(mapBox, this, WorldPos, ImagePos);
            }
            mapBox.Invalidate();
        }

        internal void MouseDown(Point WorldPos, MouseEventArgs ImagePos)
        {
            try
            {
                if (_LayerEdicao != null)
                {
                    // Dragging is set before snapping, so this snap leaves VerticeActivo as it was
                    // just before the press.
                    Dragging = true;
                    WorldPos = AnalizaPonto(WorldPos);

                    if (FuncaoActiva != null)
                    {
                        FuncaoActiva.MouseDown(mapBox, this, WorldPos, ImagePos);
                    }
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }
        #region CACHE VERTICES

        /// <summary>
        /// Walks a geometry down to its vertices and passes each one to AdicionaVertice with the
        /// line it belongs to, or null for a bare point. Collections recurse first. The switch
        /// matches exact type names, so any type not listed throws with its name.
        /// </summary>
        private void ExtraiVertices(SharpMap.Geometries.Geometry feature, IVSVectorLayer lyr_feature, bool snap)
        {
            if (feature is GeometryCollection)
            {
                foreach (Geometry geom in (GeometryCollection)feature)
                {
                    ExtraiVertices(geom, lyr_feature, snap);
                }
                return;
            }
            switch (feature.GetType().FullName)
            {
                case "SharpMap.Geometries.Polygon":

                    SharpMap.Geometries.Polygon p = feature as SharpMap.Geometries.Polygon;
                    ExtraiVertices(p.ExteriorRing, lyr_feature,snap);

                    //Interior rings 
                    foreach (LinearRing ir in p.InteriorRings)
                        ExtraiVertices(ir, lyr_feature, snap);
                    break;
                case "SharpMap.Geometries.LineString":
                case "SharpMap.Geometries.LinearRing":

                    LineString line = feature as LineString;
                    foreach (SharpMap.Geometries.Point pt in line.Vertices)
                    {
                        AdicionaVertice(pt, line, lyr_feature, snap);
                    }
                    break;
                case "SharpMap.Geometries.Point":
                    AdicionaVertice(feature as SharpMap.Geometries.Point,null ,lyr_feature, snap);
                    break;
                default:
                    throw new Exception(Mensagens.FeatureNaoImplementadaExtraiVertices + " " + feature.GetType().FullName);

            }
        }

        /// <summary>
        /// With snap set, keeps pt when it is strictly nearer to ptSnapOrigem than the best so far,
        /// which AnalizaPonto starts at the tolerance. Example: tolerance 2.5 and vertices at
        /// distances 3, 1.2 and 1.8 leave the 1.2 vertex in ptSnap. With snap false nothing is
        /// recorded.
        /// </summary>
        internal void AdicionaVertice(Point pt, LineString owner, IVSVectorLayer lyr_feature, bool snap)
        {
            if (snap)
            {
                double curr_dist = ptSnapOrigem.Distance(pt);
                if (curr_dist < dist_calc_snap)
                {
                    ptSnap = pt;
                    dist_calc_snap = curr_dist;

                    // Only a vertex of the edit layer becomes the active vertex, and only when the
                    // active function uses one and no drag is in progress.
                    if (lyr_feature == _LayerEdicao && FuncaoActiva != null && FuncaoActiva.UsaVerticeActivo && !Dragging)
                    {
                        VerticeActivo = pt;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the feature from the data source's cache by OID and walks its geometry with
        /// snapping off. That walk records nothing but throws on unsupported geometry types.
        /// Returns the index of the last selected row.
        /// </summary>
        internal int AddFeature(long OID)
        {
            FeatureCacheItem feature 
                = _DSEdicao.GetCacheItem(OID);
            
            ExtraiVertices(feature.Geometry, _LayerEdicao,false);
            return Selecionados.Count-1;
        }
        #endregion

        /// <summary>
        /// Creates each edit button once through the application. The buttons the engine refers to
        /// later are kept in the static fields.
        /// </summary>
        internal static void CriaUI(ApplicationUI app)
        {
            app.CriaBotao(cmdEdicaoIniciar = new Botoes.EdicaoIniciar());
            app.CriaBotao(cmdSelecionar = new Botoes.Selecionar());

            app.CriaBotao(cmdEditar = new Botoes.Editar());

            app.CriaBotao(cmdNovaGeom = new Botoes.NovaGeom());
            app.CriaBotao(cmdMove = new Botoes.Mover());

            app.CriaBotao(new Botoes.Vertice());
            app.CriaBotao(new EdicaoProps());
         

            app.CriaBotao(new Botoes.ApagaGeom());
            app.CriaBotao(new Botoes.Dividir());

            //todas as acções sobre atributos
            //---------------------tabela
            app.CriaBotao(new Botoes.EditarAtributos());
            //--------------------------
            //-----------------reshape
            app.CriaBotao(cmdReshape = new Botoes.Reshape());
            //--------------------------
            app.CriaBotao(new Botoes.CoordenadaFromGPS());

            app.CriaBotao(cmdConcluir = new Botoes.Concluir());
            app.CriaBotao(cmdCancelar = new Botoes.Cancelar());
        }

        /// <summary>
        /// Linear scan of the selected rows for a matching OID; returns false when nothing is
        /// selected.
        /// </summary>
        internal bool FeatureEmEdicao(long oid)
        {
            foreach (FeatureCacheItem item in Selecionados)
            {
                if (item.OID == oid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs a context-menu action. ptContext is the menu's top-left corner converted from
        /// screen to map-control coordinates. It anchors the coordinate and azimuth controls on
        /// screen and is also the fallback click position.
        /// </summary>
        internal void ExecutaAccao(AccoesEdicao accao, FrmMapa fm)
        {
            try
            {
                System.Drawing.Point ptContext = (fm.mapControl1 as UserControl).PointToClient(new System.Drawing.Point(fm.ctxMapa.Left, fm.ctxMapa.Top));
                Point ptWorld = null;

                // The reference point for the action comes first from the last vertex of the
                // temporary line or of the new geometry's sketch, then from the active vertex, and
                // last from where the context menu was opened.
                if (fm.mEdicao.LinhaTemp.Vertices.Count > 0)
                {
                    ptWorld = LinhaTemp.Vertices[fm.mEdicao.LinhaTemp.Vertices.Count - 1];
                }
                else if (FuncaoActiva is FNovaGeom && (FuncaoActiva as FNovaGeom).UltimoVertice != null)
                {
                    ptWorld = (FuncaoActiva as FNovaGeom).UltimoVertice;
                }
                else if (fm.mEdicao.VerticeActivo != null)
                {
                    ptWorld = fm.mEdicao.VerticeActivo;
                }
                else
                {
                    ptWorld = fm.mapControl1.ImageToWorld(ptContext);
                }

                switch (accao)
                {
                    case AccoesEdicao.CoordenadaXY:

                        fm.ctlCoordenada1.Mostra(ptContext, ptWorld,this);
                        break;
                    case AccoesEdicao.CoordenadaGPS:

                        // The GPS position goes to image coordinates and back to world
                        // coordinates. It is then fed to the active function through MouseAction
                        // as a left click at the menu position.
                        if (fm.pt_gps != null)
                        {
                            //transformar gps para world

                            PointF pt = owner.mapControl1.WorldToImage(new Point(fm.pt_gps.X, fm.pt_gps.Y));
                            Point worldMap = owner.mapControl1.ImageToWorld(pt);
                            MouseEventArgs me = new MouseEventArgs(MouseButtons.Left, 1, ptContext.X, ptContext.Y, 0);

                            MouseAction(worldMap, me);
                        }
                        else
                        {
                            MessageBox.Show(Mensagens.SemCoordenadaGPS);
                        }
                        break;
                    case AccoesEdicao.CoordenadaAzimute:
                        fm.ctlAzimute1.Mostra(ptContext, ptWorld, this);
                        break;
                    // Concluir and Cancelar do nothing without a session or without an active
                    // function.
                    case AccoesEdicao.Concluir:
                        if (_LayerEdicao != null && FuncaoActiva != null)
                        {
                            FuncaoActiva.Concluir(this);
                        }
                        break;
                    case AccoesEdicao.ApagarUltimoVertice:
                        FuncaoActiva.ApagarUltimoVertice(this);
                        break;
                    case AccoesEdicao.AdicionarVertice:
                        // Adding and removing vertices only apply while the vertex-editing
                        // function is active; otherwise the action does nothing.
                        if (FuncaoActiva is FVertice)
                        {
                            // The vertex goes on the segment where the map was right-clicked.
                            (FuncaoActiva as FVertice).AdicionaVertice(this, fm.WorldPos);
                        }
                        break;
                    case AccoesEdicao.RemoverVertice:
                        if (FuncaoActiva is FVertice)
                        {
                            (FuncaoActiva as FVertice).RemoveVertice(this);
                        }
                        break;
                    case AccoesEdicao.Cancelar:
                        if (_LayerEdicao != null && FuncaoActiva != null)
                        {
                            FuncaoActiva.Cancelar(this);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        /// <summary>
        /// After a redraw the cached snap result is dropped, so the next AnalizaPonto call searches
        /// again even for the same point.
        /// </summary>
        internal void MapRefreshed()
        {
            ptSnap = null;
        }

        /// <summary>
        /// Searches candidate layers for vertices near pt. A layer counts when it is the edit layer
        /// or flagged for snapping, is enabled, has the map scale strictly between its MinVisible
        /// and MaxVisible, and has DrawFeatures. Every vertex of every drawn feature goes to
        /// AdicionaVertice, which keeps the nearest.
        /// </summary>
        private void ExtraiSnap(Point pt)
        {
            if (_LayerEdicao != null)
            {
                FrmMapa fm = app.mapaActivo as FrmMapa;
                double radius = ToleranciaSnapPx * fm.mapControl1.PixelWidth;
                BoundingBox bb = new BoundingBox(pt.X - radius, pt.Y - radius, pt.X + radius, pt.Y + radius);

                foreach (CtlLayerTOC item in fm.TOC.lstLayers)
                {
                    if (item.Vslyr is IVSVectorLayer)
                    {
                        if (item.Vslyr == _LayerEdicao|| (item.Vslyr as IVSVectorLayer).UsadaParaSnap)
                        {

                            IVSVectorLayer lyr = item.Vslyr as IVSVectorLayer;

                            if (lyr.Enabled && fm.Escala > lyr.MinVisible && fm.Escala < lyr.MaxVisible && lyr.DrawFeatures != null)
                            {
                                foreach (FeatureDataRow feature in lyr.DrawFeatures)
                                {
                                    SharpMap.Geometries.Geometry geom = feature.Geometry;
                                    if (geom != null)
                                    {
                                        ExtraiVertices(geom, lyr, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Best snap distance so far during one search, in world units. AnalizaPonto resets it to
        /// the tolerance before each search.
        /// </summary>
        private double dist_calc_snap;
        /// <summary>
        /// Atracção
        /// </summary>
        internal Point AnalizaPonto(Point pt)
        {
            // Returns the snapped form of pt: the nearest vertex within ToleranciaSnapPx pixels,
            // or pt itself when none is near. A repeat of the last analysed point reuses the
            // cached snap point, but only when one was found; otherwise the search runs again.
            if (pt == ptSnapOrigem && ptSnap != null)
            {
                return ptSnap;
            }

            // The tolerance follows the current zoom: 5 px at 0.5 world units per pixel gives 2.5
            // world units, which is also the starting best distance.
            ToleranciaSnap = ToleranciaSnapPx * mapBox.PixelWidth;

            // The origin is stored before the search because AdicionaVertice measures each vertex
            // against ptSnapOrigem.
            ptSnapOrigem = pt;
            ptSnap = null;
            dist_calc_snap = ToleranciaSnap;

            ExtraiSnap(pt);

            if (ptSnap == null)
            {
                return pt;
            }

            return ptSnap;
        }

        /// <summary>
        /// Places the snap marker at pt and makes pt its own snap origin. MapPaint then draws the
        /// square there, and an AnalizaPonto call with this same point returns it without
        /// searching.
        /// </summary>
        internal void MostraCoordenada(Point pt)
        {
            ptSnap = pt;
            ptSnapOrigem = pt;
            mapBox.Invalidate();
        }

        /// <summary>
        /// Permite programaticamente seleccionar logo uma fucao
        /// </summary>
        public void SetFuncao(IEditCommand cmd)
        {
            // Activates the edit function behind cmd, or none when cmd is null. The map's tool
            // becomes cmdEditar, and its button is clicked when the application's active tool
            // differs, so editing mode is on before the function starts.
            app.mapaActivo.MapImage.ActiveTool = cmdEditar;
            if (app.ActiveTool != cmdEditar)
            {
                app.b_Click(cmdEditar.AssociatedComponent, null);
            }
            // Switching from another command clears the extra geometries, unchecks the old button
            // and disables Cancelar and Concluir. Reselecting the active command skips this step.
            if (cmdFuncaoActiva != null && cmd != cmdFuncaoActiva)
            {
                GeomsEdit.Collection.Clear();
                (cmdFuncaoActiva.AssociatedComponent as RibbonButton).Checked = false;
                cmdFuncaoActiva = cmd;
                cmdCancelar.Enable(false);
                cmdConcluir.Enable(false);
            }

            if (cmd != null)
            {
                (cmd.AssociatedComponent as RibbonButton).Checked = true;
            }

            // Listeners receive the old and new functions after the new one has run Iniciar.
            IFuncaoEdicao FuncaoAntiga =FuncaoActiva;
            cmdFuncaoActiva = cmd;
            if (cmd != null)
            {
                FuncaoActiva = cmd.GetFuncao();
                FuncaoActiva.Iniciar(this);
            }
            else
            {
                FuncaoActiva = null;
            }

            if (OnActivarFuncao != null)
            {
                OnActivarFuncao(this, FuncaoAntiga, FuncaoActiva);
            }
            // These resets run after Iniciar, so the sketch line, the active vertex and the debug
            // shape always start empty, even if Iniciar set them.
            VerticeActivo = null;
            ShapeDebug = null;
            LinhaTemp.Vertices.Clear();
            mapBox.Invalidate();
        }
    }
   
}
