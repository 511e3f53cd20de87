// Replacement for SharpMap, written from this project's calls: GDI+ drawing of geometries and labels, the per-layer vector and label renderers and the whole-map image renderer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using SharpMap.Layers;
using SharpMap.Rendering;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using Point = SharpMap.Geometries.Point;

namespace SharpMap.Rendering
{
    /// <summary>
    /// Draws geometries given in world coordinates onto a map image.
    /// </summary>
    public static class VectorRenderer
    {
        /// <summary>
        /// Pixels kept around the image when clipping, so clipped edges stay out of sight.
        /// </summary>
        private const float ClipMargin = 20;
        /// <summary>
        /// Beyond this many pixels GDI+ back ends lose precision, so longer lines are clipped.
        /// </summary>
        private const float SafeCoordinate = 1e6f;

        internal static PointF[] ToImage(IList<Point> pts, Map map)
        {
            PointF[] res = new PointF[pts.Count];
            for (int i = 0; i < res.Length; i++)
                res[i] = map.WorldToImage(pts[i]);
            return res;
        }

        /// <summary>
        /// Fills the polygon with brush and outlines it with pen (either may be null); holes are
        /// left open. With clip the rings are first cut to the image area.
        /// </summary>
        public static void DrawPolygon(Graphics g, Polygon pol, Brush brush, Pen pen, bool clip, Map map)
        {
            if (pol == null || pol.ExteriorRing.Vertices.Count < 2)
                return;
            RectangleF area = new RectangleF(-ClipMargin, -ClipMargin, map.Size.Width + 2 * ClipMargin, map.Size.Height + 2 * ClipMargin);
            using (GraphicsPath gp = new GraphicsPath(FillMode.Alternate))
            {
                AddRing(gp, pol.ExteriorRing, clip, area, map);
                foreach (LinearRing r in pol.InteriorRings)
                    AddRing(gp, r, clip, area, map);
                if (gp.PointCount == 0)
                    return;
                if (brush != null)
                    g.FillPath(brush, gp);
                if (pen != null)
                    g.DrawPath(pen, gp);
            }
        }

        private static void AddRing(GraphicsPath gp, LinearRing ring, bool clip, RectangleF area, Map map)
        {
            PointF[] pts = ToImage(ring.Vertices, map);
            if (clip || !AllSafe(pts))
                pts = ClipPolygon(pts, area);
            if (pts.Length > 2)
                gp.AddPolygon(pts);
            else if (pts.Length == 2)
                gp.AddLine(pts[0], pts[1]);
        }

        public static void DrawLineString(Graphics g, LineString line, Pen pen, Map map)
        {
            if (line == null || pen == null || line.Vertices.Count < 2)
                return;
            PointF[] pts = ToImage(line.Vertices, map);
            if (AllSafe(pts))
            {
                g.DrawLines(pen, pts);
                return;
            }
            RectangleF area = new RectangleF(-ClipMargin, -ClipMargin, map.Size.Width + 2 * ClipMargin, map.Size.Height + 2 * ClipMargin);
            foreach (PointF[] part in ClipLine(pts, area))
                if (part.Length > 1)
                    g.DrawLines(pen, part);
        }

        /// <summary>
        /// Draws the symbol centred on the point, scaled by symbolscale, shifted by offset pixels
        /// and turned by rotation degrees; without a symbol a small dark disc is drawn.
        /// </summary>
        public static void DrawPoint(Graphics g, Point point, Bitmap symbol, float symbolscale, PointF offset, float rotation, Map map)
        {
            if (point == null)
                return;
            PointF pp = map.WorldToImage(point);
            if (float.IsNaN(pp.X) || float.IsNaN(pp.Y) || Math.Abs(pp.X) > SafeCoordinate || Math.Abs(pp.Y) > SafeCoordinate)
                return;
            // Real SharpMap draws its bundled default symbol bitmap when symbol is null. This stub
            // instead draws an 8-pixel dark disc scaled by symbolscale, and it ignores offset and
            // rotation.
            if (symbol == null)
            {
                using (Brush b = new SolidBrush(Color.DarkSlateGray))
                    DrawMarker(g, pp, b, null, 8 * symbolscale);
                return;
            }
            float w = symbol.Width * symbolscale, h = symbol.Height * symbolscale;
            GraphicsState state = g.Save();
            try
            {
                g.TranslateTransform(pp.X + offset.X, pp.Y + offset.Y);
                if (rotation != 0)
                    g.RotateTransform(rotation);
                lock (symbol)
                    g.DrawImage(symbol, -w / 2, -h / 2, w, h);
            }
            finally
            {
                g.Restore(state);
            }
        }

        /// <summary>
        /// A disc of the given pixel size centred on pp.
        /// </summary>
        internal static void DrawMarker(Graphics g, PointF pp, Brush fill, Pen outline, float size)
        {
            RectangleF r = new RectangleF(pp.X - size / 2, pp.Y - size / 2, size, size);
            if (fill != null)
                g.FillEllipse(fill, r);
            if (outline != null)
                g.DrawEllipse(outline, r);
        }

        private static bool AllSafe(PointF[] pts)
        {
            foreach (PointF p in pts)
                if (float.IsNaN(p.X) || float.IsNaN(p.Y) || Math.Abs(p.X) > SafeCoordinate || Math.Abs(p.Y) > SafeCoordinate)
                    return false;
            return true;
        }

        /// <summary>
        /// Sutherland-Hodgman clipping of a ring to a rectangle.
        /// </summary>
        internal static PointF[] ClipPolygon(PointF[] pts, RectangleF r)
        {
            List<PointF> poly = new List<PointF>(pts);
            for (int edge = 0; edge < 4 && poly.Count > 0; edge++)
            {
                List<PointF> output = new List<PointF>(poly.Count + 4);
                PointF prev = poly[poly.Count - 1];
                foreach (PointF cur in poly)
                {
                    bool curIn = Inside(cur, edge, r), prevIn = Inside(prev, edge, r);
                    if (curIn)
                    {
                        if (!prevIn)
                            output.Add(Intersect(prev, cur, edge, r));
                        output.Add(cur);
                    }
                    else if (prevIn)
                        output.Add(Intersect(prev, cur, edge, r));
                    prev = cur;
                }
                poly = output;
            }
            return poly.ToArray();
        }

        private static bool Inside(PointF p, int edge, RectangleF r)
        {
            switch (edge)
            {
                case 0: return p.X >= r.Left;
                case 1: return p.X <= r.Right;
                case 2: return p.Y >= r.Top;
                default: return p.Y <= r.Bottom;
            }
        }

        private static PointF Intersect(PointF a, PointF b, int edge, RectangleF r)
        {
            double t;
            switch (edge)
            {
                case 0: t = (r.Left - a.X) / (double)(b.X - a.X); break;
                case 1: t = (r.Right - a.X) / (double)(b.X - a.X); break;
                case 2: t = (r.Top - a.Y) / (double)(b.Y - a.Y); break;
                default: t = (r.Bottom - a.Y) / (double)(b.Y - a.Y); break;
            }
            return new PointF((float)(a.X + t * (b.X - a.X)), (float)(a.Y + t * (b.Y - a.Y)));
        }

        /// <summary>
        /// Liang-Barsky clipping of a polyline to a rectangle; gives the visible pieces.
        /// </summary>
        internal static List<PointF[]> ClipLine(PointF[] pts, RectangleF r)
        {
            List<PointF[]> parts = new List<PointF[]>();
            List<PointF> cur = new List<PointF>();
            for (int i = 1; i < pts.Length; i++)
            {
                PointF a = pts[i - 1], b = pts[i];
                double t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
                bool visible = Clip(-dx, a.X - r.Left, ref t0, ref t1) && Clip(dx, r.Right - a.X, ref t0, ref t1)
                    && Clip(-dy, a.Y - r.Top, ref t0, ref t1) && Clip(dy, r.Bottom - a.Y, ref t0, ref t1);
                if (!visible)
                {
                    if (cur.Count > 1) parts.Add(cur.ToArray());
                    cur = new List<PointF>();
                    continue;
                }
                PointF p0 = new PointF((float)(a.X + t0 * dx), (float)(a.Y + t0 * dy));
                PointF p1 = new PointF((float)(a.X + t1 * dx), (float)(a.Y + t1 * dy));
                if (cur.Count == 0 || t0 > 0)
                {
                    if (cur.Count > 1) parts.Add(cur.ToArray());
                    cur = new List<PointF>();
                    cur.Add(p0);
                }
                cur.Add(p1);
                if (t1 < 1)
                {
                    parts.Add(cur.ToArray());
                    cur = new List<PointF>();
                }
            }
            if (cur.Count > 1) parts.Add(cur.ToArray());
            return parts;
        }

        private static bool Clip(double p, double q, ref double t0, ref double t1)
        {
            if (p == 0)
                return q >= 0;
            double t = q / p;
            if (p < 0)
            {
                if (t > t1) return false;
                if (t > t0) t0 = t;
            }
            else
            {
                if (t < t0) return false;
                if (t < t1) t1 = t;
            }
            return true;
        }

        /// <summary>
        /// Point where a label is anchored: the point itself, the middle of a line along its
        /// length, the centroid of a polygon (its box centre when the centroid falls outside), or
        /// that of the largest part of a collection.
        /// </summary>
        internal static Point LabelPoint(Geometry g)
        {
            if (g == null)
                return null;
            if (g is Point)
                return (Point)g;
            if (g is LineString)
            {
                LineString l = (LineString)g;
                if (l.Vertices.Count == 0)
                    return null;
                double half = l.Length / 2, run = 0;
                for (int i = 1; i < l.Vertices.Count; i++)
                {
                    Point a = l.Vertices[i - 1], b = l.Vertices[i];
                    double d = a.Distance(b);
                    if (run + d >= half && d > 0)
                    {
                        double t = (half - run) / d;
                        return new Point(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
                    }
                    run += d;
                }
                return l.Vertices[0];
            }
            if (g is Polygon)
            {
                Polygon p = (Polygon)g;
                Point c = p.Centroid;
                if (c != null && !p.IsPointWithin(c))
                {
                    BoundingBox b = p.GetBoundingBox();
                    c = b == null ? c : b.GetCentroid();
                }
                return c;
            }
            if (g is GeometryCollection)
            {
                Geometry best = null;
                double bestSize = -1;
                foreach (Geometry part in (GeometryCollection)g)
                {
                    double size = part is Polygon ? ((Polygon)part).Area : part is LineString ? ((LineString)part).Length : 0;
                    if (part != null && size > bestSize)
                    {
                        best = part;
                        bestSize = size;
                    }
                }
                return LabelPoint(best);
            }
            return null;
        }
    }
}

namespace SharpMap.Renderer.DefaultImage
{
    /// <summary>
    /// Common part of the layer renderers: the rows of a layer's provider inside the view.
    /// </summary>
    internal static class LayerQuery
    {
        /// <summary>
        /// Rows whose geometry meets the map's envelope (expressed in the layer's coordinates);
        /// the provider is opened for the query if it is closed.
        /// </summary>
        public static FeatureDataTable RowsInView(ILayer layer, IProvider ds, Map map)
        {
            BoundingBox box = Layer.ToLayerBox(layer, map.Envelope);
            FeatureDataSet fds = new FeatureDataSet();
            bool wasOpen = ds.IsOpen;
            if (!wasOpen)
                ds.Open();
            try
            {
                ds.ExecuteIntersectionQuery(box, fds);
            }
            finally
            {
                if (!wasOpen)
                    ds.Close();
            }
            return fds.Tables.Count > 0 ? fds.Tables[0] : null;
        }

        /// <summary>
        /// Layer-to-map transform of the layer, or null.
        /// </summary>
        public static IMathTransform Transform(ILayer layer)
        {
            ITransformableLayer t = layer as ITransformableLayer;
            return t != null && t.CoordinateTransformation != null ? t.CoordinateTransformation.MathTransform : null;
        }
    }

    /// <summary>
    /// Draws the features of a vector layer in the view with the layer's style or theme.
    /// </summary>
    public class DefaultVectorRenderer
    {
        public DefaultVectorRenderer()
        {
        }

        public void RenderLayer(ILayer layer, Map map, Graphics g, Image img)
        {
            IVectorLayer vlayer = layer as IVectorLayer;
            if (vlayer == null || vlayer.DataSource == null || map.PixelWidth <= 0)
                return;
            VectorLayer vl = layer as VectorLayer;
            FeatureDataTable table = LayerQuery.RowsInView(layer, vlayer.DataSource, map);
            IMathTransform transform = LayerQuery.Transform(layer);
            VectorStyle defaultStyle = vl != null && vl.Style != null ? vl.Style : new VectorStyle();
            ITheme theme = vl != null ? vl.Theme : null;

            List<FeatureDataRow> drawn = new List<FeatureDataRow>();
            List<KeyValuePair<Geometry, IVectorStyle>> items = new List<KeyValuePair<Geometry, IVectorStyle>>();
            if (table != null)
            {
                foreach (FeatureDataRow row in table)
                {
                    if (row.Geometry == null)
                        continue;
                    IVectorStyle style = theme != null ? theme.GetStyle(row) as IVectorStyle : defaultStyle;
                    if (style == null || !style.Enabled || map.Zoom < style.MinVisible || map.Zoom > style.MaxVisible)
                        continue;
                    Geometry geom = transform != null ? GeometryTransform.TransformGeometry(row.Geometry, transform) : row.Geometry;
                    items.Add(new KeyValuePair<Geometry, IVectorStyle>(geom, style));
                    drawn.Add(row);
                }
            }

            SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = vl != null ? vl.SmoothingMode : SmoothingMode.AntiAlias;
            try
            {
                // Line outlines go underneath every line, so crossing lines join cleanly.
                foreach (KeyValuePair<Geometry, IVectorStyle> it in items)
                    if (it.Value.EnableOutline && it.Value.Outline != null)
                        DrawLines(g, it.Key, it.Value.Outline, map);
                foreach (KeyValuePair<Geometry, IVectorStyle> it in items)
                    DrawGeometry(g, it.Key, it.Value, map);
            }
            finally
            {
                g.SmoothingMode = oldMode;
            }

            if (vl != null)
                vl.SetDrawFeatures(drawn);
            else if (vlayer.NecessitaDrawFeatures && vlayer.DrawFeatures != null)
            {
                vlayer.DrawFeatures.Clear();
                vlayer.DrawFeatures.AddRange(drawn);
            }
        }

        private static void DrawLines(Graphics g, Geometry geom, Pen pen, Map map)
        {
            if (geom is LineString && !(geom is LinearRing))
                VectorRenderer.DrawLineString(g, (LineString)geom, pen, map);
            else if (geom is GeometryCollection)
                foreach (Geometry part in (GeometryCollection)geom)
                    DrawLines(g, part, pen, map);
        }

        private static void DrawGeometry(Graphics g, Geometry geom, IVectorStyle style, Map map)
        {
            if (geom is Polygon)
                VectorRenderer.DrawPolygon(g, (Polygon)geom, style.Fill, style.EnableOutline ? style.Outline : null, true, map);
            else if (geom is LineString)
                VectorRenderer.DrawLineString(g, (LineString)geom, style.Line, map);
            else if (geom is Point)
            {
                if (style.Symbol != null)
                    VectorRenderer.DrawPoint(g, (Point)geom, style.Symbol, style.SymbolScale, style.SymbolOffset, style.SymbolRotation, map);
                else
                {
                    PointF pp = map.WorldToImage((Point)geom);
                    if (!float.IsNaN(pp.X) && Math.Abs(pp.X) < 1e6 && Math.Abs(pp.Y) < 1e6)
                        VectorRenderer.DrawMarker(g, new PointF(pp.X + style.SymbolOffset.X, pp.Y + style.SymbolOffset.Y),
                            style.Fill, style.EnableOutline ? style.Outline : null, 8 * style.SymbolScale);
                }
            }
            else if (geom is GeometryCollection)
                foreach (Geometry part in (GeometryCollection)geom)
                    DrawGeometry(g, part, style, map);
        }
    }

    /// <summary>
    /// Writes the labels of a label layer for the features in the view.
    /// </summary>
    public class DefaultLabelRenderer
    {
        public DefaultLabelRenderer()
        {
        }

        public void RenderLayer(ILayer layer, Map map, Graphics g, Image img)
        {
            ILabelLayer ll = layer as ILabelLayer;
            if (ll == null || ll.DataSource == null || map.PixelWidth <= 0)
                return;
            LabelStyle style = ll.Style ?? new LabelStyle();
            if (!style.Enabled)
                return;
            FeatureDataTable table = LayerQuery.RowsInView(layer, ll.DataSource, map);
            if (table == null)
                return;
            IMathTransform transform = LayerQuery.Transform(layer);

            LabelLayer labelLayer = layer as LabelLayer;
            SmoothingMode oldMode = g.SmoothingMode;
            System.Drawing.Text.TextRenderingHint oldHint = g.TextRenderingHint;
            if (labelLayer != null)
            {
                g.SmoothingMode = labelLayer.SmoothingMode;
                g.TextRenderingHint = labelLayer.TextRenderingHint;
            }
            List<RectangleF> placed = new List<RectangleF>();
            try
            {
                using (Brush fore = new SolidBrush(style.ForeColor))
                {
                    foreach (FeatureDataRow row in table)
                    {
                        string text = LabelText(ll, row, table);
                        if (string.IsNullOrEmpty(text))
                            continue;
                        Point anchor = VectorRenderer.LabelPoint(row.Geometry);
                        if (anchor == null)
                            continue;
                        if (transform != null)
                            anchor = GeometryTransform.TransformPoint(anchor, transform);
                        PointF pp = map.WorldToImage(anchor);
                        if (float.IsNaN(pp.X) || Math.Abs(pp.X) > 1e6 || Math.Abs(pp.Y) > 1e6)
                            continue;
                        DrawLabel(g, text, pp, Rotation(ll, row, table), style, fore, placed);
                    }
                }
            }
            finally
            {
                g.SmoothingMode = oldMode;
                g.TextRenderingHint = oldHint;
            }
        }

        private static string LabelText(ILabelLayer ll, FeatureDataRow row, FeatureDataTable table)
        {
            if (ll.LabelStringDelegate != null)
                return ll.LabelStringDelegate(row);
            string col = ll.LabelColumn;
            if (string.IsNullOrEmpty(col) || !table.Columns.Contains(col) || row.IsNull(col))
                return null;
            return Convert.ToString(row[col], CultureInfo.CurrentCulture);
        }

        private static float Rotation(ILabelLayer ll, FeatureDataRow row, FeatureDataTable table)
        {
            string col = ll.RotationColumn;
            if (string.IsNullOrEmpty(col) || !table.Columns.Contains(col) || row.IsNull(col))
                return 0;
            try
            {
                return Convert.ToSingle(row[col], CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes one label at pp (pixels), turned counter-clockwise by rotation degrees, unless
        /// collision detection finds it overlapping a label already placed.
        /// </summary>
        internal static void DrawLabel(Graphics g, string text, PointF pp, float rotation, LabelStyle style, Brush fore, List<RectangleF> placed)
        {
            Font font = style.Font ?? new Font(FontFamily.GenericSansSerif, 8.25f);
            SizeF size = g.MeasureString(text, font);
            float x = style.HorizontalAlignment == LabelStyle.HorizontalAlignmentEnum.Left ? 0
                : style.HorizontalAlignment == LabelStyle.HorizontalAlignmentEnum.Right ? -size.Width : -size.Width / 2;
            float y = style.VerticalAlignment == LabelStyle.VerticalAlignmentEnum.Top ? 0
                : style.VerticalAlignment == LabelStyle.VerticalAlignmentEnum.Bottom ? -size.Height : -size.Height / 2;
            PointF origin = new PointF(pp.X + style.Offset.X, pp.Y + style.Offset.Y);

            if (style.CollisionDetection)
            {
                RectangleF box = new RectangleF(origin.X + x, origin.Y + y, size.Width, size.Height);
                box.Inflate(style.CollisionBuffer);
                foreach (RectangleF r in placed)
                    if (r.IntersectsWith(box))
                        return;
                placed.Add(box);
            }

            GraphicsState state = g.Save();
            try
            {
                g.TranslateTransform(origin.X, origin.Y);
                if (rotation != 0)
                    g.RotateTransform(-rotation);
                if (style.BackColor != null)
                    g.FillRectangle(style.BackColor, x, y, size.Width, size.Height);
                if (style.Halo != null)
                {
                    using (GraphicsPath path = new GraphicsPath())
                    {
                        float emSize = g.DpiY * font.SizeInPoints / 72f;
                        path.AddString(text, font.FontFamily, (int)font.Style, emSize, new PointF(x, y), StringFormat.GenericDefault);
                        g.DrawPath(style.Halo, path);
                        g.FillPath(fore, path);
                    }
                }
                else
                    g.DrawString(text, font, fore, x, y);
            }
            finally
            {
                g.Restore(state);
            }
        }
    }
}

namespace SharpMap.Renderer
{
    using SharpMap.Renderer.DefaultImage;

    /// <summary>
    /// Base of a renderer that draws a whole map into an image (Render), one layer at a time
    /// (RenderLayer), raising LayerRendered and RenderDone.
    /// </summary>
    public abstract class DefaultImageRenderer
    {
        protected Image img;

        /// <summary>
        /// Raised by OnLayerRendered after each layer, with the layer as sender.
        /// </summary>
        public event EventHandler LayerRendered;
        public event EventHandler RenderDone;

        public DefaultImageRenderer()
        {
        }

        public abstract Image Render(Map map, out string mimeType);

        /// <summary>
        /// Draws one layer (a group draws its enabled members) and raises LayerRendered.
        /// </summary>
        protected void RenderLayer(ILayer layer, Map map, Graphics g, Image img)
        {
            DrawLayer(layer, map, g, img);
            OnLayerRendered(layer, img);
        }

        private static void DrawLayer(ILayer layer, Map map, Graphics g, Image img)
        {
            if (layer is LayerGroup)
            {
                foreach (Layer l in ((LayerGroup)layer).Layers)
                    if (l.Enabled)
                        DrawLayer(l, map, g, img);
            }
            else if (layer is IGdiRasterLayer)
                ((IGdiRasterLayer)layer).DrawToGraphics(map, map.Envelope, g, null);
            else if (layer is IVectorLayer)
                new DefaultVectorRenderer().RenderLayer(layer, map, g, img);
            else if (layer is ILabelLayer)
                new DefaultLabelRenderer().RenderLayer(layer, map, g, img);
        }

        protected void OnRenderDone()
        {
            EventHandler h = RenderDone;
            if (h != null)
                h(this, EventArgs.Empty);
        }

        protected void OnLayerRendered(ILayer layer, Image img)
        {
            EventHandler h = LayerRendered;
            if (h != null)
                h(layer, EventArgs.Empty);
        }
    }
}
