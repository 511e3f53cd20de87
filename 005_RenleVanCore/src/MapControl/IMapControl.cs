/*
 * Contract for the map view: it holds the active IMapTool, exposes the SharpMap map with its
 * layers, envelope, center and pixel width, raises view, refresh, zoom, measure, paint and mouse
 * events, draws geometries onto a Graphics, converts between world and image points, and offers
 * interactive tracing of rectangles, lines, polygons and points. The delegates its events use are
 * declared after the interface.
 */
using System;
using System.Windows.Forms;
using SharpMap.Geometries;
using SharpMap.Layers;
using System.Drawing;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Core.MapControl
{
    public interface IMapControl : IWin32Window
    {
        #region tool

        IMapTool ActiveTool { get; set; }
        event ActiveToolChangedHandler ActiveToolChanged;
        void CancelRenderer();

        #endregion

        void FazRefreshDaquiABocado();
        Image Image { get; }
        bool IsRenderering { get;}
        SharpMap.Map GetMap();
        LayerCollection Layers { get;}
        BoundingBox Envelope { get;}
        Point Center { get; }
        ILayer GetLayerByName(string nome);
        double PixelWidth { get; }

        #region events

        event MapViewChangedHandler MapViewOnChange;
        event EventHandler MapBeginRefresh;
        event MapCenterChangedHandler MapCenterChanged;
        event MapMeasureHandler MapMeasured;
        event MapPaintHandler MapPaint;  
        event EventHandler MapRefreshed;
        event MapZoomHandler MapZoomChanged;
        /// <summary>
        /// MouseEventHandler here resolves to the delegate declared in this namespace, not the
        /// WinForms one, so these events pass a world point, the MouseEventArgs and the sender.
        /// </summary>
        event MouseEventHandler MouseDown;
        event MouseEventHandler MouseDrag;
        event MouseEventHandler MouseMove;
        event MouseEventHandler MouseUp;
        #endregion

        bool PreProcessMessage(ref Message msg);
        void Refresh();
        void Refresh(ILayer lyr);
        void Refresh(bool LimpaBuffers);
        void Invalidate();
        void ZoomEscala(Int32 escala);
        void ZoomToBox(BoundingBox b);
        void ZoomTo(Point Center, double Zoom);
        void CenterAt(Point pt);
        /// <summary>
        /// The Draw methods paint onto a caller-supplied Graphics; areas take a brush and a pen,
        /// lines a pen, and points a bitmap symbol scaled by symbolScale.
        /// </summary>
        void DrawBoundingBox(Graphics g, BoundingBox bb, Brush br,  Pen p);
        void DrawPolygon(Graphics g, SharpMap.Geometries.Polygon pol, Brush br, Pen p);
        void DrawLineString(Graphics g, LineString ln,  Pen p);
        void DrawPoint(Graphics g, Point pt, Bitmap bmp, float symbolScale, Pen p);

        void DrawMultiPolygon(Graphics g, MultiPolygon pol, Brush br, Pen p);
        void DrawMultiLineString(Graphics g, MultiLineString ln, Brush br,Pen p);
        void DrawMultiPoint(Graphics g, MultiPoint pt, Bitmap bmp, float symbolScale, Pen p);

        /// <summary>
        /// DrawGeometry takes the union of the other Draw methods' arguments, so one signature
        /// covers every geometry kind.
        /// </summary>
        void DrawGeometry(Graphics g, Geometry feature,  Brush br, Pen p, Bitmap bmp, float symbolScale );
        void DrawString(Graphics g, Point pt, Brush br, string text, bool Centrado, bool ComFundo);


        IMapRenderer ImageRenderer { get;}
        Cursor Cursor { get; set; }
        Size Size { get; set; }
        bool Visible { get; set; }
        Font Font { get;}
        Color BackColor { get;}
        bool UtilizaThreads { get; set; }
        ContextMenuStrip ContextMenuStrip { get; set; }
        void DeslocaBackBuffer(Int32 x, Int32 y);
        /// <summary>
        /// WorldToImage and ImageToWorld convert between SharpMap world points and PointF image
        /// positions.
        /// </summary>
        PointF WorldToImage(Point p);
        Point ImageToWorld(PointF p);
        double GetEscala();
        double GetZoomFromEscala(Int32 escala);
        void LayerRendered(Bitmap img);
        void Init(IApplicationUI app);

        void MapaDescarregado();
        BoundingBox ValidaBoundingBox(BoundingBox bbox);
        bool IsTracking  { get; }
        /// <summary>
        /// Track calls take the world point where tracing starts, except TrackPoint, and return the
        /// traced SharpMap geometry.
        /// </summary>
        BoundingBox TrackRectangle(Point ptInicial);
        Polygon TrackPolygon(Point ptInicial);
        LineString TrackLine(Point ptInicial);
        Point TrackPoint();
    }

    #region delegates

    public delegate void ActiveToolChangedHandler(IMapTool newTool);
    public delegate void MapCenterChangedHandler(IMapControl mapControl, Point center);
    /// <summary>
    /// Measurement events carry the segment length, total length, area and comprimentoTotal as
    /// doubles.
    /// </summary>
    public delegate void MapMeasureHandler(IMapControl mapControl, double segmentLength, double totalLength, double area, double comprimentoTotal);
    public delegate void MapPaintHandler(IMapControl mapControl, Graphics g, Bitmap bmpToDaw);
    public delegate void MapViewChangedHandler();
    public delegate void MapZoomHandler(IMapControl mapControl, double zoom);
    public delegate void MouseEventHandler(Point WorldPos, MouseEventArgs ImagePos, object sender);
    #endregion
}
