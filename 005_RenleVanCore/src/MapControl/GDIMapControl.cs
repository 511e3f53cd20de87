/*
 * Shows a SharpMap map as a Windows Forms control, drawing rendered images from an off-screen back
 * buffer and forwarding mouse, wheel and key input to subscribers and an active tool. Refresh
 * renders the map, on a background thread when threads are enabled and layers exist, and the
 * result reaches the UI thread through DoRefresh, which swaps in the new back buffer. View changes
 * (zoom, center, wheel) first stretch or shift the current back buffer as a preview, then request
 * a full render. View changes made while a render runs are stored in the mt_ fields and applied by
 * a timer once that render ends. Modal TrackRectangle, TrackLine and TrackPoint loops pump
 * messages while the mouse handlers update the tracked shape, which OnPaint draws over the map.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using SharpMap;
using SharpMap.Geometries;
using SharpMap.Layers;
using GeoAPI.CoordinateSystems.Transformations;
using RenleVan.Base;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Core.MapControl
{
    /// <summary>
    /// Map display control that is also its own message filter, so wheel messages can reach it
    /// without focus; the mt_running flag, the back buffer and the tracking state are shared by the
    /// UI handlers and the render path.
    /// </summary>
    public class GDIMapControl : UserControl, IMapControl, IMessageFilter
    {
        private IApplicationUI app;

        public GDIMapControl()
        {
            InitializeComponent();

            // The screen device context gives the physical width of the display in millimetres and
            // in pixels, e.g. 520 mm over 1920 px gives about 0.271 mm per pixel.
            IntPtr hdc = Win32API.GetDC(IntPtr.Zero);
            double w_mm = Win32API.GetDeviceCaps(hdc, Win32API.HORZSIZE);
            double w_px = Win32API.GetDeviceCaps(hdc, Win32API.HORZRES);
            w_px_mon = w_mm / w_px;
        }

        /// <summary>
        /// Millimetres per screen pixel; GetEscala and GetZoomFromEscala divide or multiply by it
        /// to convert between map scale and zoom.
        /// </summary>
        public double w_px_mon;

        public void Init(IApplicationUI app)
        {
            // Without this, the status text and error notices in ThreadProc and the wheel
            // forwarding in PreFilterMessage are skipped, and MostraMensagem in the catch blocks
            // of Refresh and DoRefresh would have no target.
            this.app = app;
        }

        private delegate void RefreshHandler();

        /// <summary>
        /// Set by CancelRenderer before aborting the render thread so the general catch in
        /// ThreadProc does not report the abort as a map error; ThreadProc resets it when it
        /// starts.
        /// </summary>
        private bool Aborting = false;

        /// <summary>
        /// Only acts while a render is running; the aborted thread keeps the current back buffer
        /// and still ends through DoRefresh, which clears mt_running.
        /// </summary>
        public void CancelRenderer()
        {
            if (IsRenderering)
            {
                Aborting = true;
                mt.Abort();
            }
        }

        /// <summary>
        /// Restarting the timer on each call debounces refreshes: a burst of calls closer together
        /// than the timer interval causes a single refresh that clears the renderer buffers when
        /// the calls stop.
        /// </summary>
        public void FazRefreshDaquiABocado()
        {
            tmrRefreshDaquiABocado.Stop();
            tmrRefreshDaquiABocado.Start();
        }

        private void tmrRefreshDaquiABocado_Tick(object sender, EventArgs e)
        {
            tmrRefreshDaquiABocado.Stop();
            Refresh(true);
        }
        #region Properties

        public Image Image
        {
            get { return _BackBuffer; }
        }

        public bool IsRenderering
        {
            get { return mt_running; }
        }

        public SharpMap.Map Map
        {
            get { return _Map; }
        }

        private SharpMap.Map _Map = new SharpMap.Map();

        /// <summary>
        /// Builds a preview of the view bbDestino from an image of the view bbOrigem by drawing the
        /// old image scaled and shifted into a new bitmap of the same size; areas the old image
        /// does not cover stay transparent. For a 800 px wide image, old width 1000 and new width
        /// 500 with the same centre: ZoomFactor 0.5, wd 1600, posX 400, so the old image is drawn
        /// at x -400, twice as wide.
        /// </summary>
        public static Bitmap GeraImagemZoom(Bitmap imgOrigem, BoundingBox bbOrigem, BoundingBox bbDestino)
        {
            Bitmap img = new Bitmap(imgOrigem.Width, imgOrigem.Height);

            // World units per pixel in the new view; Y uses the same value, which holds when both
            // boxes share the image's aspect ratio as ValidaBoundingBox makes them.
            double pixelWidth = bbDestino.Width / imgOrigem.Width;
            double ZoomFactor = bbDestino.Width / bbOrigem.Width;

            Point ptCentroOrigem = bbOrigem.GetCentroid();
            Point ptCentroDestino = bbDestino.GetCentroid();

            // calcula a posição do ptCentroOrigem em pixel, através da bbDestino (está deslocado em X e Y)
            int posX_PointCenter = (int)((ptCentroOrigem.X - bbDestino.Left) / pixelWidth + 0.5);
            // Image rows grow downward, so the row is measured from the top edge of the new view.
            int posY_PointCenter = (int) ((bbDestino.Top - ptCentroOrigem.Y) / pixelWidth + 0.5);

            // calcula as dimensões do centro da bb de origem, em pixel
            int wd = (int)(imgOrigem.Width / ZoomFactor + 0.5);
            int ht = (int)(imgOrigem.Height / ZoomFactor + 0.5);

            Rectangle rc = new Rectangle(posX_PointCenter - (wd / 2), posY_PointCenter - (ht / 2), wd, ht);
            using (Graphics g = Graphics.FromImage(img))
            {
                g.DrawImage(imgOrigem,rc);
            }

            return img;
        }

        /// <summary>
        /// Returns a box with the same centre as bbox, widened along one axis until its
        /// width-to-height ratio equals the control's map size; it never shrinks either axis. With
        /// a map of 800x400 (ratio 2) and a 100x100 box, mapRatio exceeds ratio, so the width
        /// becomes 200 and the result spans 100 left and right of the centre.
        /// </summary>
        public BoundingBox ValidaBoundingBox(BoundingBox bbox)
        {
            // positivo
            bbox.CheckMinMax();

            // obtém a ratio dos dois mapas para tornar proporcional a bb do novo zoom
            double mapRatio = (double)Map.Size.Width / (double)Map.Size.Height;
            // A zero-height box makes this ratio infinite or NaN, which chooses the else branch.
            double ratio = bbox.Width / bbox.Height;
            double newWidth = bbox.Width;
            double newHeight = bbox.Height;
            if (mapRatio > ratio)
            {
                newWidth = newHeight * mapRatio;
            }
            else
            {
                newHeight = newWidth / mapRatio;
            }

            // calcula o centro da bb original
            Point ptCenterPoint = bbox.GetCentroid();

            // cria a bb de destino
            BoundingBox bbDestino = new BoundingBox(ptCenterPoint.X - newWidth / 2d,
                ptCenterPoint.Y - newHeight / 2d,
                ptCenterPoint.X + newWidth / 2d,
                ptCenterPoint.Y + newHeight / 2d);

            // A NaN coordinate in the input means no valid box can be built, so the caller gets an
            // exception rather than a NaN view.
            if (double.IsNaN(bbox.Left) || double.IsNaN(bbox.Top))
            {
                throw new Exception("BoundingBox inválida");
            }
            return bbDestino;
        }

        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Keeps the current centre and converts the scale into a view width through
        /// GetZoomFromEscala.
        /// </summary>
        public void ZoomEscala(int escala)
        {
            this.ZoomTo(Center, this.GetZoomFromEscala(escala));
        }

        public void ZoomToBox(BoundingBox b)
        {
            ZoomToBox(b, true);
        }

        /// <summary>
        /// The box is first made proportional to the map. While a render runs, the new centre and
        /// width are stored for tmrRefresh_Tick to apply when that render ends; otherwise the map
        /// view changes now and, if asked, the old back buffer is stretched into a preview before
        /// the full render. The wheel path passes false because it has already shown its own
        /// preview.
        /// </summary>
        public void ZoomToBox(BoundingBox b, bool fazPreview)
        {
            b = ValidaBoundingBox(b);

            if (mt_running)
            {
                mt_center = b.GetCentroid();
                mt_zoom = b.Width;
                mt_refresh_pending = true;
            }
            else
            {
                // preparação do efeito usando imagem de preview
                BoundingBox bbOld = _Map.Envelope.Clone();

                // zoomtobox
                this._Map.ZoomToBox(b);

                // se sinalizado preview, gera imagem de zoom a partir da imagem de origem
                if (_BackBuffer != null && fazPreview)
                {
                    _BackBuffer = GeraImagemZoom(_BackBuffer, bbOld, _Map.Envelope);
                    Invalidate();
                    // Lets the preview paint before Refresh starts, or in synchronous mode runs,
                    // the full render.
                    Application.DoEvents();
                }
            }

            Refresh();
        }

        /// <summary>
        /// Unlike ZoomToBox, this changes the map view even while a render is running and always
        /// builds a preview when a back buffer exists.
        /// </summary>
        public void ZoomTo(Point Center, double Zoom)
        {
            BoundingBox bbOld = _Map.Envelope.Clone();

            this.Map.Center = Center;
            this.Map.Zoom = Zoom;

            if (_BackBuffer != null)
            {
                _BackBuffer = GeraImagemZoom(_BackBuffer, bbOld, _Map.Envelope);

                this.Invalidate();
                Application.DoEvents();
            }

            Refresh();
        }

        /// <summary>
        /// A null point is ignored. While a render is running, the centre is only stored for
        /// tmrRefresh_Tick; otherwise the pan offsets are cleared because the preview built from
        /// the old envelope already places the image at the new centre.
        /// </summary>
        public void CenterAt(Point pt)
        {
            if (pt != null)
            {
                if (mt_running)
                {
                    mt_center = pt;
                    mt_refresh_pending = true;
                }
                else
                {
                    _BackBufferDeslocaX = 0;
                    _BackBufferDeslocaY = 0;

                    // preparação do efeito usando imagem de preview
                    BoundingBox bbOld = _Map.Envelope.Clone();

                    // center at
                    _Map.Center = pt;

                    if (_BackBuffer != null)
                    {
                        _BackBuffer = GeraImagemZoom(_BackBuffer, bbOld, _Map.Envelope);
                        Invalidate();
                        Application.DoEvents();
                    }
                }

                Refresh();
            }
        }

        #endregion Public Methods

        #region Event Handling

        private IMapTool _ActiveTool;

        public IMapTool ActiveTool
        {
            get { return _ActiveTool; }
            // The cursor follows each non-null tool; ActiveToolChanged fires only when a different
            // tool is set, including null.
            set
            {
                bool alterada = _ActiveTool != value;
                _ActiveTool = value;

                // altera o cursor ativo no mapcontrol
                if (_ActiveTool != null)
                {
                    this.Cursor = _ActiveTool.MapCursor;
                }

                // notifica tool active changed
                if (alterada && ActiveToolChanged != null)
                {
                    ActiveToolChanged(value);
                }
            }
        }

        public event ActiveToolChangedHandler ActiveToolChanged;

        /// <summary>
        /// Screen scale: world units per pixel divided by millimetres per pixel, times 1000. With
        /// PixelWidth 2 and 0.25 mm per pixel this gives 8000.
        /// </summary>
        public double GetEscala()
        {
            return PixelWidth / w_px_mon * 1000d;
        }

        /// <summary>
        /// Inverse of GetEscala: the view width that gives the requested scale across the control's
        /// width. Scale 8000 on an 800 px map with 0.25 mm per pixel gives 8000*800*0.25/1000 =
        /// 1600, i.e. a PixelWidth of 2.
        /// </summary>
        public double GetZoomFromEscala(int escala)
        {
            return (double)escala * _Map.Size.Width * w_px_mon / 1000d;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            try
            {
                // Input is ignored during a render because ImageToWorld would convert through a
                // view that may already have changed.
                if (IsRenderering)
                {
                    return;
                }

                // Converts the click position to world coordinates once, so subscribers and the
                // tool receive the same point.
                Point pWorld = _Map.ImageToWorld(e.Location);

                if (MouseDown != null)
                {
                    MouseDown(pWorld, e, this);
                }

                if (ActiveTool != null)
                {
                    ActiveTool.MouseDown(this, e, pWorld);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        /// <summary>
        /// Like OnMouseDown, ignored during a render.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            try
            {
                if (IsRenderering)
                {
                    return;
                }

                Point pWorld = _Map.ImageToWorld(e.Location);
                // Any mouse up ends the tracking loop in TrackRectangle or TrackPoint. The
                // subscribers and the active tool receive MouseUp only when nothing is being
                // tracked.
                switch(_Tracking)
                {
                    case TrackMode.Rectangle:
                        _Tracking = TrackMode.None;
                        break;
                    case TrackMode.Line:
                        // A left click fixes the moving end of the line where it is and starts the
                        // next segment; a click on the last fixed vertex (the press that started
                        // the line, the second click of a double click) adds nothing.
                        int n = _TrackLine.Vertices.Count;
                        if (e.Button == MouseButtons.Left && !_TrackLine.Vertices[n - 2].Equals(pWorld))
                        {
                            _TrackLine.Vertices[n - 1] = pWorld;
                            Mede();
                            _TrackLine.Vertices.Add(pWorld.Clone());
                        }
                        break;
                    case TrackMode.Polygon:
                        _Tracking = TrackMode.None;
                        break;
                    case TrackMode.Point:
                        _TrackPoint = pWorld;
                        _Tracking = TrackMode.None;
                        break;
                    case TrackMode.None:
                        if (MouseUp != null)
                        {
                            MouseUp(pWorld, e, this);
                        }
                        if (ActiveTool != null)
                        {
                            ActiveTool.MouseUp(this, e, pWorld);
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
        /// Subscribers always see the move first; a tracked rectangle or line then follows the
        /// cursor, and the active tool is told last, even while tracking.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            try
            {
                if (IsRenderering)
                {
                    return;
                }

                Point pWorld = _Map.ImageToWorld(e.Location);

                // avisa os subscribers sobre o evento MouseMove
                if (MouseMove != null)
                {
                    MouseMove(pWorld, e, this);
                }

                // opcional: desenha o BB, como está aninhado, poupa um if
                switch (_Tracking)
                {
                    case TrackMode.Rectangle:
                        // Only Max moves, so Min stays at the press point and the box can end up
                        // with Min above or right of Max when dragged up or left.
                        _TrackRectangle.Max = pWorld;
                        Invalidate();
                        // Repaints at once since the TrackRectangle loop pumps messages only every
                        // 50 ms.
                        Application.DoEvents();
                        break;
                    case TrackMode.Line:
                        // The last vertex is the moving end; Mede reports the measurements with it
                        // included.
                        _TrackLine.Vertices[_TrackLine.Vertices.Count - 1] = pWorld;
                        Mede();
                        Invalidate();
                        break;
                }

                // passa evento para ActiveTool
                if (ActiveTool != null)
                {
                    ActiveTool.MouseMove(this, e, pWorld);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        /// <summary>
        /// Target view built up across wheel notches that come closer together than the wheel timer
        /// interval; null when no wheel zoom is pending.
        /// </summary>
        private BoundingBox _bbMouseWheel = null;

        /// <summary>
        /// Each notch only updates _bbMouseWheel and stretches the back buffer as a preview; the
        /// actual zoom happens in tmrMouseWheel_Tick once the wheel has been still for 500 ms, so
        /// fast scrolling causes a single render.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            try
            {
                base.OnMouseWheel(e);

                if (IsRenderering)
                {
                    return;
                }

                Point pWorld = _Map.ImageToWorld(e.Location);

                // passa evento para ActiveTool
                if (ActiveTool != null)
                {
                    ActiveTool.MouseWheel(this, e, pWorld);
                }

                // o mousewheel tem um timer 
                tmrMouseWheel.Stop();
                tmrMouseWheel.Start();

                // calcula a nova bounding box - bounding box resultante do zoom
                BoundingBox bbOld = (_bbMouseWheel == null) ? Map.Envelope : _bbMouseWheel;
                // A negative delta (wheel turned toward the user) grows the box and zooms out;
                // zero or positive shrinks it and zooms in.
                if (e.Delta < 0)
                {
                    _bbMouseWheel = bbOld.Grow(bbOld.Width / 10, bbOld.Height / 10);
                }
                else
                {
                    _bbMouseWheel = bbOld.Grow(-bbOld.Width / 10, -bbOld.Height / 10);
                }

                // valida a bounding box que é gerada - deve ser corrigida para manter em formato retangular
                _bbMouseWheel = ValidaBoundingBox(_bbMouseWheel);

                if (_BackBuffer != null)
                {
                    _BackBuffer = GeraImagemZoom(_BackBuffer, bbOld, _bbMouseWheel);
                    Invalidate();
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        /// <summary>
        /// Applies the accumulated wheel zoom without another preview, since OnMouseWheel has
        /// already stretched the back buffer.
        /// </summary>
        private void tmrMouseWheel_Tick(object sender, EventArgs e)
        {
            tmrMouseWheel.Stop();

            if (_bbMouseWheel != null)
            {
                ZoomToBox(_bbMouseWheel, false);
                _bbMouseWheel = null;
            }
        }

        /// <summary>
        /// Tells the active tool the pointer left; exceptions from the tool are shown rather than
        /// thrown out of the event.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            try
            {
                if (ActiveTool != null)
                {
                    ActiveTool.MouseLeave(this);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            try
            {
                if (ActiveTool != null)
                {
                    ActiveTool.MouseLeave(this);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }
        public event System.EventHandler MapBeginRefresh;

        #endregion Event Handling

        #region OnPaint

        /// <summary>
        /// Last completed map image, in control pixel size; replaced whole by DoRefresh and the
        /// zoom previews, drawn onto in place by DoRefreshPartial.
        /// </summary>
        private Bitmap _BackBuffer;

        /// <summary>
        /// Paints the back buffer shifted by the pan offsets, then the tracked rectangle or line
        /// straight onto the screen graphics, so tracking overlays never enter the buffer. A clone
        /// is made only when MapPaint subscribers or a painting tool exist, so their drawing does
        /// not stay in the back buffer after this paint.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                VSUtils.DrawBorder(this);

                if (_BackBuffer != null)
                {
                    Bitmap img = null;
                    if ((MapPaint != null) || (ActiveTool is IPaintMapTool))
                    {
                        img = (Bitmap)_BackBuffer.Clone();
                        using (Graphics g = Graphics.FromImage(img))
                        {
                            if (MapPaint != null)
                            {
                                MapPaint(this, g, img);
                            }

                            if (ActiveTool is IPaintMapTool)
                            {
                                ((IPaintMapTool)ActiveTool).MapPaint(this, g, img);
                            }
                        }
                    }
                    else
                    {
                        // poupa um clone no backbuffer
                        img = _BackBuffer;
                    }

                    e.Graphics.Clear(this.BackColor);
                    // efeito de deslocamento inicial de hand, deslocaX e DeslocaY é setado no MouseMove
                    e.Graphics.DrawImageUnscaled(img, _BackBufferDeslocaX, _BackBufferDeslocaY, this.Width, this.Height);
                    // Only the clone is disposed; the back buffer itself must survive for later
                    // paints and previews.
                    if (img != _BackBuffer)
                        img.Dispose();
                    switch(_Tracking)
                    {
                        case TrackMode.Rectangle:
                            DrawBoundingBox(e.Graphics, _TrackRectangle, TrackingBrush, TrackingPen);
                            break;
                        case TrackMode.Line:
                            DrawLineString(e.Graphics, _TrackLine, TrackingPen);
                            break;
                    }
                }
                else
                {
                    e.Graphics.Clear(this.BackColor);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }
        /// <summary>
        /// Pan offset in pixels for the back buffer, set by DeslocaBackBuffer and reset to zero
        /// whenever a new or re-centred image replaces it.
        /// </summary>
        int _BackBufferDeslocaX = 0;
        int _BackBufferDeslocaY = 0;

        #endregion OnPaint

        #region Renderizacao

        /// <summary>
        /// True from the start of a render in Refresh until DoRefresh finishes; other members use
        /// it to defer view changes and ignore mouse input.
        /// </summary>
        public bool mt_running;
        /// <summary>
        /// Image produced by the render thread, handed to DoRefresh on the UI thread and cleared
        /// there.
        /// </summary>
        private Bitmap mt_img;
        /// <summary>
        /// Set when a refresh or view change arrived during a render; DoRefresh then restarts
        /// tmrRefresh to render again.
        /// </summary>
        private bool mt_refresh_pending;
        private RefreshHandler mt_DoRefresh;
        private RefreshPartialHandler mt_DoRefreshPartial;
        /// <summary>
        /// Deferred centre and width, applied by tmrRefresh_Tick; null and NaN mean nothing is
        /// pending.
        /// </summary>
        private Point mt_center;
        private double mt_zoom = double.NaN;
        private Thread mt;

        /// <summary>
        /// Renders the map, on the render thread or synchronously, and always ends by passing the
        /// result to DoRefresh on the UI thread, which resets mt_running. With no layers or no
        /// positive zoom the result is a blank bitmap in the map's back colour; on any failure the
        /// result is the current back buffer, so the screen keeps its image.
        /// </summary>
        private void ThreadProc()
        {
            Aborting = false;
            try
            {
                if (Layers == null || Layers.Count == 0 || _Map.Zoom <= 0)
                {
                    // cria imagem em branco
                    mt_img = new Bitmap(_Map.Size.Width, _Map.Size.Height);
                    Graphics g = Graphics.FromImage(mt_img);
                    g.Clear(_Map.BackColor);
                    g.Dispose();
                }
                else
                {
                    mt_img = ImageRenderer.RenderMap(this);
                }

                if (this.InvokeRequired)
                {
                    // Invoke blocks until DoRefresh has run on the UI thread, so mt_img is not
                    // reused before it is taken.
                    this.Invoke(mt_DoRefresh);
                }
                else
                {
                    DoRefresh();
                }
            }
            catch (ThreadAbortException)
            {
                // On abort the image on screen is kept. The runtime rethrows ThreadAbortException
                // at the end of this block. The status bar is written on the UI thread.
                mt_img = _BackBuffer;

                if (app != null)
                    this.Invoke(new MethodInvoker(() => app.stStrip.Items[0].Text = "Mapa Cancelado"));

                if (this.InvokeRequired)
                {
                    this.Invoke(mt_DoRefresh);
                }
                else
                {
                    DoRefresh();
                }
            }
            catch (Exception ex)
            {
                mt_img = _BackBuffer;

                // Errors caused by an abort are not reported as map errors.
                if (!Aborting && app != null)
                {
                    app.mapaActivo.NotificaErro(null, ex);
                }

                if (this.InvokeRequired)
                {
                    this.Invoke(mt_DoRefresh);
                }
                else
                {
                    DoRefresh();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread: installs the rendered image, clears the pan offsets, notifies
        /// MapRefreshed and schedules another render if one was requested meanwhile. The finally
        /// block releases the running state even if a subscriber throws, so later refreshes are not
        /// blocked.
        /// </summary>
        private void DoRefresh()
        {
            try
            {
                _BackBufferDeslocaX = 0;
                _BackBufferDeslocaY = 0;

                _BackBuffer = mt_img;

                if (MapRefreshed != null)
                {
                    MapRefreshed(this, null);
                }

                this.Invalidate();
                if (mt_refresh_pending)
                {
                    // Disabling and re-enabling restarts the timer, so tmrRefresh_Tick runs one
                    // interval after this render ends.
                    tmrRefresh.Enabled = false;
                    tmrRefresh.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                app.MostraMensagem("Erro:"+ex.Message + "\n" + ex.StackTrace); 
            }
            finally
            {
                mt_running = false;
                mt_img = null;
                mt = null;
            }
        }

        // metodo disparado pelo layer renderizado
        private delegate void RefreshPartialHandler(Image img);

        /// <summary>
        /// Draws one layer's image over the back buffer at the origin and repaints at once, so
        /// layers appear as they finish; a missing back buffer is first created at the control's
        /// size.
        /// </summary>
        private void DoRefreshPartial(Image img)
        {
            _BackBufferDeslocaX = 0;
            _BackBufferDeslocaY = 0;

            if (_BackBuffer == null)
            {
                _BackBuffer = new Bitmap(this.Width, this.Height);
            }

            using (Graphics g = Graphics.FromImage(_BackBuffer))
            {
                // draw the buffered layer on this graphics
                g.DrawImage(img, 0, 0);
            }

            // requesting a redraw of the mapimage
            this.Invalidate();
            Application.DoEvents();
        }

        /// <summary>
        /// Can be called from the render thread; the image is drawn on the UI thread through
        /// Invoke, which waits until it is done.
        /// </summary>
        public void LayerRendered(Bitmap img)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(mt_DoRefreshPartial, new object[] { img });
            }
            else
            {
                DoRefreshPartial(img);
            }
        }

        /// <summary>
        /// Applies the view change deferred during the last render, then renders again. The NaN
        /// test works because Double.Equals treats NaN as equal to NaN.
        /// </summary>
        private void tmrRefresh_Tick(object sender, EventArgs e)
        {
            tmrRefresh.Enabled = false;
            if (mt_center != null)
            {
                _Map.Center = mt_center;
                mt_center = null;
            }
            if (!mt_zoom.Equals(double.NaN))
            {
                _Map.Zoom = mt_zoom;
                mt_zoom = double.NaN;
            }
            mt_refresh_pending = false;

            Refresh();
        }

        #endregion Renderizacao

        #region PublicMethods

        private bool _UtilizaThreads = true;

        public bool UtilizaThreads
        {
            get { return _UtilizaThreads; }
            set { _UtilizaThreads = value; }
        }

        /// <summary>
        /// Clears the renderer's buffers for that layer only, so the next render rebuilds it while
        /// other layers may come from their buffers.
        /// </summary>
        public void Refresh(ILayer lyr)
        {
            this.ImageRenderer.LimpaBuffers(lyr);
            this.Refresh();
        }

        public void Refresh(bool LimpaBuffers)
        {
            if (LimpaBuffers)
                this.ImageRenderer.LimpaBuffers();
            this.Refresh();
        }

        /// <summary>
        /// Always runs on the UI thread. A positive zoom with layers and threads enabled starts a
        /// background render, or only marks a refresh as pending if one is running; with threads
        /// disabled or no layers, ThreadProc runs synchronously and installs the image before
        /// returning. With no positive zoom only the begin and refreshed events fire.
        /// </summary>
        public override void Refresh()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RefreshHandler(this.Refresh));
                return;
            }

            try
            {
                // atualizado a imagem para acompanhar o tamanho do objeto MapControl
                // o que antes era feito no windows.forms.picturebox. SizeChanged event
                // como outros winform - controls não tem este evento (já os wpf tem!)
                // podemos ajustar aqui
                if (Map.Size != this.Size)
                {
                    // The map image size follows the control size, so a resized control renders at
                    // its new size.
                    Map.Size = this.Size;
                }

                if (_Map != null && _Map.Zoom > 0)
                {
                    if ((this.UtilizaThreads) && (Layers.Count > 0))
                    {

                        if (mt_running)
                        {
                            mt_refresh_pending = true;
                        }
                        else
                        {
                            // ajusta o _Map pela dimensao atual do controle
                            _Map.Size = this.Size;

                            if (MapBeginRefresh != null)
                            {
                                MapBeginRefresh(this, null);
                            }

                            mt_running = true;

                            mt = new Thread(new ThreadStart(ThreadProc));
                            mt.Name = "GDIMapControl";
                            // A background thread does not keep the process alive if the
                            // application exits during a render.
                            mt.IsBackground = true;
                            mt.Start();
                        }
                    }
                    else
                    {
                        if (MapBeginRefresh != null)
                        {
                            MapBeginRefresh(this, null);
                        }

                        // In this path ThreadProc calls DoRefresh directly, since InvokeRequired
                        // is false on the UI thread.
                        ThreadProc();
                    }
                }
                else
                {
                    // limpa tela
                    if (MapBeginRefresh != null)
                    {
                        MapBeginRefresh(this, null);
                    }

                    if (MapRefreshed != null)
                    {
                        MapRefreshed(this, null);
                    }
                }
                // Forces an immediate repaint of whatever image the back buffer now holds.
                base.Refresh();
            }
            catch (System.Exception ex)
            {
                app.MostraMensagem("Erro:" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        #endregion PublicMethods

        /// <summary>
        /// Current tracking mode; the mouse handlers change the tracked shape only in the matching
        /// mode, and the modal loops end when it changes.
        /// </summary>
        private TrackMode _Tracking;
        private BoundingBox _TrackRectangle;
        private LineString _TrackLine;
        private Polygon _TrackPolygon;
        private Point _TrackPoint;
        /// <summary>
        /// Set by Escape in OnKeyDown and checked by each tracking loop.
        /// </summary>
        private bool CancelTrack;

        public bool IsTracking
        {
            get
            {
                return this._Tracking != TrackMode.None;
            }
        }  
        
        /// <summary>
        /// Blocks the caller while pumping messages every 50 ms; mouse moves stretch the box from
        /// ptInicial and the next mouse up ends the loop. Escape returns null; otherwise the box as
        /// last moved is returned.
        /// </summary>
        public BoundingBox TrackRectangle (Point ptInicial)
        {
            _Tracking = TrackMode.Rectangle;
            _TrackRectangle = new BoundingBox(ptInicial, ptInicial);
            _TrackRectangle.CheckMinMax();

            while (_Tracking == TrackMode.Rectangle)
            {
                if (CancelTrack)
                {
                    CancelTrack = false;
                    _Tracking = TrackMode.None;
                    Invalidate();
                    return null;
                }
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
            _Tracking = TrackMode.None;
            return _TrackRectangle;
        }
        
        public Polygon TrackPolygon (Point ptInicial)
        {
            return null;
        }

        /// <summary>
        /// Same loop as TrackRectangle. Each click adds a vertex, the last segment follows the
        /// mouse, and MapMeasured reports the line as it grows; a double click ends it and returns
        /// the clicked vertices. Escape while the line is tracked returns null.
        /// </summary>
        public LineString TrackLine (Point ptInicial)
        {
            // Two equal vertices: the fixed start and the moving end that OnMouseMove updates;
            // Mede and the mouse-up check both rely on at least two vertices.
            _Tracking = TrackMode.Line;
            CancelTrack = false;
            _TrackLine = new LineString();
            _TrackLine.Vertices.Add(ptInicial);
            _TrackLine.Vertices.Add(ptInicial.Clone());

            // The IsDisposed check ends the loop if the control is closed while the line is
            // tracked.
            while (_Tracking == TrackMode.Line && !IsDisposed)
            {
                if (CancelTrack)
                {
                    CancelTrack = false;
                    _Tracking = TrackMode.None;
                    Invalidate();
                    return null;
                }
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
            _Tracking = TrackMode.None;
            Invalidate();
            // The moving end is not a clicked vertex.
            _TrackLine.Vertices.RemoveAt(_TrackLine.Vertices.Count - 1);
            return _TrackLine;
        }

        /// <summary>
        /// On a double click, the mouse up of the first click has already added a vertex and the
        /// second click added nothing, so ending the line here keeps only the clicked vertices.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (_Tracking == TrackMode.Line)
                _Tracking = TrackMode.None;
        }

        /// <summary>
        /// Raises MapMeasured for the tracked line: its last segment, its length, and the area
        /// and perimeter of the polygon it closes with its first vertex.
        /// </summary>
        private void Mede()
        {
            if (MapMeasured == null)
                return;
            IList<Point> v = _TrackLine.Vertices;
            double total = 0, area = 0;
            for (int i = 1; i < v.Count; i++)
                total += v[i - 1].Distance(v[i]);
            for (int i = 0; i < v.Count; i++)
            {
                Point a = v[i], b = v[(i + 1) % v.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            double segmento = v[v.Count - 2].Distance(v[v.Count - 1]);
            MapMeasured(this, segmento, total, Math.Abs(area) / 2, total + v[v.Count - 1].Distance(v[0]));
        }

        /// <summary>
        /// Waits, pumping messages, until the next mouse up stores its world point; Escape returns
        /// null. No mode check runs on the mouse up, so the release of the click that led here
        /// could end it at once if it arrives later.
        /// </summary>
        public Point TrackPoint()
        {
            _Tracking = TrackMode.Point;

            while (_Tracking == TrackMode.Point)
            {
                if (CancelTrack)
                {
                    CancelTrack = false;
                    _Tracking = TrackMode.None;
                    Invalidate();
                    return null;
                }
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
            _Tracking = TrackMode.None;
            return _TrackPoint;
        }

        #region Draw Métodos

        /// <summary>
        /// Half-transparent grey fill and red outline for the tracked rectangle and line.
        /// </summary>
        private SolidBrush TrackingBrush = new SolidBrush(Color.FromArgb(127, Color.Gray));
        private Pen TrackingPen = Pens.Red;
        /// <summary>
        /// Semi-transparent background drawn behind text by DrawString when asked.
        /// </summary>
        private SolidBrush BrushDrawString = new SolidBrush(Color.FromArgb(200, Color.LightGray));

        /// <summary>
        /// Closes the ring by repeating the first corner and draws it as a polygon through
        /// DrawPolygon.
        /// </summary>
        public void DrawBoundingBox(Graphics g, BoundingBox bb, Brush br, Pen p)
        {
            // define a ListLinearRing
            LinearRing linRing = new LinearRing();
            linRing.Vertices.Add(bb.BottomLeft);
            linRing.Vertices.Add(bb.TopLeft);
            linRing.Vertices.Add(bb.TopRight);
            linRing.Vertices.Add(bb.BottomRight);
            linRing.Vertices.Add(bb.BottomLeft);

            // define o polygono de acordo com os pontos recebidos
            Polygon p1 = new Polygon(linRing);

            // finalmente é um polygono, chama este método para ser mais generico
            DrawPolygon(g, p1, br, p);
        }
        public void DrawMultiPolygon(Graphics g, MultiPolygon multipol, Brush br, Pen p)
        {
            foreach (Polygon p1 in multipol.Polygons)
            {
                SharpMap.Rendering.VectorRenderer.DrawPolygon(g, p1, br, p, false, _Map);
            }
        }
        /// <summary>
        /// These helpers pass _Map to SharpMap's renderer so world coordinates are mapped to pixels
        /// of the current view.
        /// </summary>
        public void DrawPolygon(Graphics g, Polygon pol, Brush br, Pen p)
        {
            SharpMap.Rendering.VectorRenderer.DrawPolygon(g, pol, br, p, false, _Map);
        }
        public void DrawLineString(Graphics g, LineString ln, Pen p)
        {
            SharpMap.Rendering.VectorRenderer.DrawLineString(g, ln, p, _Map);
        }
        public void DrawMultiLineString(Graphics g, MultiLineString multiln, Brush br, Pen p)
        {
            foreach (LineString ln in multiln.LineStrings)
            {
                SharpMap.Rendering.VectorRenderer.DrawLineString(g, ln, p, _Map);
            }
        }
        public void DrawPoint(Graphics g, Point pt, Bitmap bmp, float symbolScale, Pen p)
        {
            SharpMap.Rendering.VectorRenderer.DrawPoint(g, pt, bmp, symbolScale, new PointF(0,0), 0, _Map);
        }
        public void DrawMultiPoint(Graphics g, MultiPoint multipt, Bitmap bmp, float symbolScale, Pen p) 
        {
            foreach (Point pt in multipt.Points)
            {
                SharpMap.Rendering.VectorRenderer.DrawPoint(g, pt, bmp, symbolScale, new PointF(0, 0), 0, _Map);
            }
        }

        /// <summary>
        /// Dispatches on geometry type; types without a case draw nothing.
        /// </summary>
        public void DrawGeometry(Graphics g, Geometry feature, Brush br, Pen p, Bitmap bmp, float symbolScale)
        {
            // triagem das propriedades Brush e Pen
            switch (feature.GeometryType)
            {
                case GeometryType2.Polygon:
                    DrawPolygon(g, feature as Polygon, br, p);
                    break;
                case GeometryType2.MultiPolygon:
                    DrawMultiPolygon(g, feature as MultiPolygon, br, p);
                    break;

                case GeometryType2.LineString:
                    DrawLineString(g, feature as LineString, p);
                    break;
                case GeometryType2.MultiLineString:
                    DrawMultiLineString(g, feature as MultiLineString, br, p);
                    break;

                case GeometryType2.Point:
                    DrawPoint(g, feature as Point, bmp, symbolScale, p);
                    break;
                case GeometryType2.MultiPoint:
                    DrawMultiPoint(g, feature as MultiPoint, bmp, symbolScale, p);
                    break;
            }
        }

        /// <summary>
        /// Converts the world point to control pixels and draws the text with the control's font.
        /// When centred, StringAlignment.Center places the text around the point horizontally, so
        /// the background rectangle is moved left by half the measured width to match.
        /// </summary>
        public void DrawString(Graphics g, Point pt, Brush br, string text, bool Centrado, bool ComFundo)
        {
            PointF img = WorldToImage(pt);

            StringFormat sf = new StringFormat();
            if (Centrado) sf.Alignment = StringAlignment.Center;

            // desenha um fundo (semi transparente) para o texto
            if (ComFundo)
            {
                SizeF size = g.MeasureString(text, Font, img, sf);
                if (Centrado)
                {
                    g.FillRectangle(BrushDrawString, img.X - (size.Width / 2), img.Y, size.Width, size.Height);
                }
                else
                {
                    g.FillRectangle(BrushDrawString, img.X, img.Y, size.Width, size.Height);
                }
            }

            // finalmente, desenha string
            g.DrawString(text, Font, br, img, sf);
        }

        #endregion Draw Métodos

        #region Events
        public event MapCenterChangedHandler MapCenterChanged;

        public event MapMeasureHandler MapMeasured;

        public event MapPaintHandler MapPaint;

        public event System.EventHandler MapRefreshed;

        public event MapZoomHandler MapZoomChanged;

        public event MouseEventHandler MouseDown;

        public event MouseEventHandler MouseDrag;

        public event MouseEventHandler MouseMove;

        public event MouseEventHandler MouseUp;

        /// <summary>
        /// Renderer used by ThreadProc for full renders and by the Refresh overloads to clear its
        /// buffers.
        /// </summary>
        private IMapRenderer _ImageRenderer = new VSMapRenderer();

        public IMapRenderer ImageRenderer
        {
            get { return _ImageRenderer; }
        }

        #endregion Events

        #region ImageRenderer

        /// <summary>
        /// Moves the back buffer on screen without rendering, e.g. to show a drag; the offsets stay
        /// until DoRefresh, DoRefreshPartial or CenterAt clear them.
        /// </summary>
        public void DeslocaBackBuffer(int x, int y)
        {
            _BackBufferDeslocaX = x;
            _BackBufferDeslocaY = y;
        }

        #endregion ImageRenderer

        #region OnPreFilter

        /// <summary>
        /// Key input reaches this only while the control has focus.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                // A tracking loop clears this flag, and TrackLine when it starts; an Escape pressed
                // while nothing is tracked cancels the next rectangle or point track at once.
                CancelTrack = true;
            }
        }

        private void GDIMapControl_Load(object sender, EventArgs e)
        {
            // ThreadProc and LayerRendered marshal through these delegates, so they are built when
            // the control loads.
            mt_DoRefresh = new RefreshHandler(this.DoRefresh);
            mt_DoRefreshPartial = new RefreshPartialHandler(DoRefreshPartial);
            // Registers the control for PreFilterMessage; MapaDescarregado removes it again.
            Application.AddMessageFilter(this);

            this.Map.MapViewOnChange += new SharpMap.Map.MapViewChangedHandler(Map_MapViewOnChange);
        }

        void Map_MapViewOnChange()
        {
            if (MapViewOnChange != null)
            {
                MapViewOnChange();
            }
        }

        /// <summary>
        /// Forwards wheel messages to this control when it is the active map's image and the cursor
        /// is inside it, even if it lacks focus. lParam holds screen coordinates in its low and
        /// high words; wParam's high word is the signed wheel delta, kept by the arithmetic shift,
        /// e.g. -120 for one notch toward the user. Returning false lets the message be dispatched
        /// normally as well.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            try
            {
                if (!this.IsDisposed && app != null &&
                    app.mapaActivo != null &&
                    object.ReferenceEquals(app.mapaActivo.MapImage, this))
                {
                    switch (m.Msg)
                    {
                        case Win32API.WM_MOUSEWHEEL:
                            {
                                int x = (int)m.LParam & 0x0000ffff;
                                int y = ((int)m.LParam >> 16) & 0x0000ffff;
                                int delta = (int)(long)m.WParam >> 16;
                                System.Drawing.Point p = this.PointToClient(new System.Drawing.Point(x, y));
                                // Points on the left or top edge, at zero, are not forwarded.
                                if (p.X > 0 && p.Y > 0 && p.X < this.Width && p.Y < this.Height)
                                {
                                    this.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, delta));
                                }
                                return false;
                            }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion OnPreFilter

        #region IMapControl Members

        public LayerCollection Layers
        {
            get
            {

                return this.Map.Layers;
            }
        }

        public BoundingBox Envelope
        {
            get { return this.Map.Envelope; }
        }

        /// <summary>
        /// Any exception from the name lookup yields null, so callers test for null instead of
        /// catching.
        /// </summary>
        public ILayer GetLayerByName(string nome)
        {
            ILayer lyr = null;
            try
            {
                lyr = this.Layers[nome];
            }
            catch (Exception)
            {
                // nao faz nada, apenas devolve null
            }
            return lyr;
        }

        public double PixelWidth
        {
            get { return Map.PixelWidth; }
        }

        public Point Center
        {
            get { return Map.Center; }
        }
        public PointF WorldToImage(Point p)
        {
            return this.Map.WorldToImage(p);
        }

        public Point ImageToWorld(PointF p)
        {
            return this.Map.ImageToWorld(p);
        }

        public SharpMap.Map GetMap()
        {
            return Map;
        }

        void IMapControl.Invalidate()
        {
            this.Invalidate();
        }

        Size IMapControl.Size
        {
            get { return this.Size; }
            set { this.Size = value; }
        }

        bool IMapControl.Visible
        {
            get { return this.Visible; }
            set { this.Visible = value; }
        }

        #endregion

        public event MapViewChangedHandler MapViewOnChange;

        #region IMapControl Members

        /// <summary>
        /// Removes the message filter added on load, so wheel messages stop being inspected for
        /// this control.
        /// </summary>
        public void MapaDescarregado()
        {
            Application.RemoveMessageFilter(this);
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer tmrRefresh;
        private System.Windows.Forms.Timer tmrRefreshDaquiABocado;
        private System.Windows.Forms.Timer tmrMouseWheel;

        /// <summary>
        /// Disposing components also disposes the three timers created with it.
        /// </summary>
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
            this.components = new System.ComponentModel.Container();
            this.tmrRefresh = new System.Windows.Forms.Timer(this.components);
            this.tmrRefreshDaquiABocado = new System.Windows.Forms.Timer(this.components);
            this.tmrMouseWheel = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmrRefresh
            // 
            this.tmrRefresh.Tick += new System.EventHandler(this.tmrRefresh_Tick);
            // 
            // tmrRefreshDaquiABocado
            // 
            this.tmrRefreshDaquiABocado.Tick += new System.EventHandler(this.tmrRefreshDaquiABocado_Tick);
            // 
            // tmrMouseWheel
            // 
            this.tmrMouseWheel.Interval = 500;
            this.tmrMouseWheel.Tick += new System.EventHandler(this.tmrMouseWheel_Tick);
            // 
            // GDIMapControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DoubleBuffered = true;
            this.Name = "GDIMapControl";
            this.Size = new System.Drawing.Size(148, 148);
            this.Load += new System.EventHandler(this.GDIMapControl_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
