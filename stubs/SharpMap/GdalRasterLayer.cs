// Replacement for SharpMap, written from this project's calls: the raster layer that reads images through the OSGeo.GDAL replacement and draws the part in view.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using OSGeo.GDAL;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Geometries;
using Point = SharpMap.Geometries.Point;

namespace SharpMap.Layers
{
    /// <summary>
    /// An image (any format GDAL reads) placed by its geotransform. Only the window of the image
    /// under the view is read, at about screen resolution, and drawn scaled (and rotated or
    /// sheared as the geotransform and the layer's transformation say). One band is drawn as grey
    /// or through its palette, two as grey and alpha, three or more as red, green, blue (and
    /// alpha). Bands that are not bytes are stretched from their minimum to their maximum. Nodata
    /// pixels are transparent. With ColorCorrect, LstCurveLut[0..2] map the red, green and blue
    /// values (a grey band goes through all three). Transparency runs from 0 (opaque) to 1
    /// (invisible).
    /// </summary>
    public class GdalRasterLayer : Layer, IGdiRasterLayer, IDisposable
    {
        protected Dataset _GdalDataset;
        protected BoundingBox _Envelope;

        private string _Filename;
        private string _Projection = "";
        private double[] _GeoTransform = new double[6];
        private float _Transparency;
        private bool _ColorCorrect;
        private List<int[]> _LstCurveLut;
        private readonly Dictionary<int, double[]> _BandRanges = new Dictionary<int, double[]>();

        /// <summary>
        /// Largest bitmap side read for one draw.
        /// </summary>
        private const int MaxBufferSide = 4096;

        public GdalRasterLayer(string layername, string imageFilename)
        {
            LayerName = layername;
            Open(imageFilename);
        }

        private void Open(string imageFilename)
        {
            _Filename = imageFilename;
            _BandRanges.Clear();
            _GdalDataset = Gdal.Open(imageFilename, Access.GA_ReadOnly);
            if (_GdalDataset == null)
                throw new ApplicationException("Could not open the image " + imageFilename + ": " + Gdal.GetLastErrorMsg());
            _GeoTransform = GeoTransformOf(_GdalDataset);
            _Envelope = EnvelopeOf(_GdalDataset, _GeoTransform);
            _Projection = _GdalDataset.GetProjectionRef();
            if (string.IsNullOrEmpty(_Projection))
            {
                string prj = Path.ChangeExtension(imageFilename, ".prj");
                if (File.Exists(prj))
                    _Projection = File.ReadAllText(prj).Trim();
            }
        }

        public string Filename
        {
            get { return _Filename; }
            set
            {
                Dispose();
                Open(value);
            }
        }

        /// <summary>
        /// Coordinate system of the image as WKT ("" when unknown).
        /// </summary>
        public string Projection
        {
            get { return _Projection; }
        }

        public float Transparency
        {
            get { return _Transparency; }
            set { _Transparency = Math.Max(0f, Math.Min(1f, value)); }
        }

        public bool ColorCorrect
        {
            get { return _ColorCorrect; }
            set { _ColorCorrect = value; }
        }

        /// <summary>
        /// Curves of 256 entries each: [0] red (or grey), [1] green, [2] blue; more are kept but
        /// not used.
        /// </summary>
        public List<int[]> LstCurveLut
        {
            get { return _LstCurveLut; }
            set { _LstCurveLut = value; }
        }

        /// <summary>
        /// Extent of the image in map coordinates.
        /// </summary>
        public override BoundingBox Envelope
        {
            get { return ToMapBox(this, _Envelope); }
        }

        /// <summary>
        /// The geotransform of the dataset; an image without one is placed with its lower-left
        /// corner at (0, 0) and one unit per pixel.
        /// </summary>
        private static double[] GeoTransformOf(Dataset ds)
        {
            double[] gt = new double[6];
            ds.GetGeoTransform(gt);
            if (gt[0] == 0 && gt[1] == 1 && gt[2] == 0 && gt[3] == 0 && gt[4] == 0 && gt[5] == 1)
                gt = new double[] { 0, 1, 0, ds.RasterYSize, 0, -1 };
            return gt;
        }

        private static BoundingBox EnvelopeOf(Dataset ds, double[] gt)
        {
            List<BoundingBox> corners = new List<BoundingBox>();
            foreach (double[] c in new double[][] { new double[] { 0, 0 }, new double[] { ds.RasterXSize, 0 },
                new double[] { 0, ds.RasterYSize }, new double[] { ds.RasterXSize, ds.RasterYSize } })
            {
                Point p = PixelToWorld(gt, c[0], c[1]);
                corners.Add(p.GetBoundingBox());
            }
            return BoundingBox.Join(corners);
        }

        private static Point PixelToWorld(double[] gt, double px, double py)
        {
            return new Point(gt[0] + px * gt[1] + py * gt[2], gt[3] + px * gt[4] + py * gt[5]);
        }

        private static double[] WorldToPixel(double[] gt, double x, double y)
        {
            double det = gt[1] * gt[5] - gt[2] * gt[4];
            double dx = x - gt[0], dy = y - gt[3];
            return new double[] { (gt[5] * dx - gt[2] * dy) / det, (-gt[4] * dx + gt[1] * dy) / det };
        }

        /// <summary>
        /// Draws the part of the image under the map's view.
        /// </summary>
        public void DrawToGraphics(Map m, BoundingBox e, Graphics g, EventHandler layerPartialRendered)
        {
            if (_GdalDataset == null || m.PixelWidth <= 0)
                return;
            BoundingBox view = ToLayerBox(this, e ?? m.Envelope);
            ITransformableLayer tl = this;
            IMathTransform forward = tl.CoordinateTransformation != null ? tl.CoordinateTransformation.MathTransform : null;
            DrawRegion(_GdalDataset, _GeoTransform, view, g, delegate (Point world)
            {
                if (forward != null)
                    world = GeometryTransform.TransformPoint(world, forward);
                return m.WorldToImage(world);
            });
            if (layerPartialRendered != null)
                layerPartialRendered(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws the part of the dataset inside bbox (the raster's own coordinates) stretched over
        /// the whole of size on g, e.g. for a legend thumbnail. proj is not used: the preview is
        /// drawn in the raster's coordinates.
        /// </summary>
        protected void GetNonRotatedPreview(Dataset dataset, Size size, Graphics g, BoundingBox bbox, object proj)
        {
            if (dataset == null || bbox == null || bbox.Width <= 0 || bbox.Height <= 0)
                return;
            double[] gt = dataset == _GdalDataset ? _GeoTransform : GeoTransformOf(dataset);
            DrawRegion(dataset, gt, bbox, g, delegate (Point world)
            {
                return new PointF((float)((world.X - bbox.Left) / bbox.Width * size.Width),
                    (float)((bbox.Top - world.Y) / bbox.Height * size.Height));
            });
        }

        private delegate PointF WorldToImage(Point world);

        /// <summary>
        /// Reads the pixel window covering box at about the size it takes on g and draws it as a
        /// parallelogram through toImage.
        /// </summary>
        private void DrawRegion(Dataset ds, double[] gt, BoundingBox box, Graphics g, WorldToImage toImage)
        {
            int w = ds.RasterXSize, h = ds.RasterYSize;
            double minPx = double.MaxValue, minPy = double.MaxValue, maxPx = double.MinValue, maxPy = double.MinValue;
            foreach (Point c in new Point[] { box.TopLeft, box.TopRight, box.BottomLeft, box.BottomRight })
            {
                double[] p = WorldToPixel(gt, c.X, c.Y);
                minPx = Math.Min(minPx, p[0]); maxPx = Math.Max(maxPx, p[0]);
                minPy = Math.Min(minPy, p[1]); maxPy = Math.Max(maxPy, p[1]);
            }
            int x0 = Math.Max(0, (int)Math.Floor(minPx)), y0 = Math.Max(0, (int)Math.Floor(minPy));
            int x1 = Math.Min(w, (int)Math.Ceiling(maxPx)), y1 = Math.Min(h, (int)Math.Ceiling(maxPy));
            if (x1 <= x0 || y1 <= y0)
                return;

            PointF tl = toImage(PixelToWorld(gt, x0, y0));
            PointF tr = toImage(PixelToWorld(gt, x1, y0));
            PointF bl = toImage(PixelToWorld(gt, x0, y1));
            if (float.IsNaN(tl.X) || float.IsNaN(tr.X) || float.IsNaN(bl.X))
                return;
            int bufW = Clamp(Math.Ceiling(Distance(tl, tr)), 1, Math.Min(x1 - x0, MaxBufferSide));
            int bufH = Clamp(Math.Ceiling(Distance(tl, bl)), 1, Math.Min(y1 - y0, MaxBufferSide));

            using (Bitmap bmp = ReadBitmap(ds, x0, y0, x1 - x0, y1 - y0, bufW, bufH))
            {
                if (bmp == null)
                    return;
                GraphicsState state = g.Save();
                try
                {
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    using (ImageAttributes ia = new ImageAttributes())
                    {
                        if (_Transparency > 0)
                        {
                            ColorMatrix cm = new ColorMatrix();
                            cm.Matrix33 = 1f - _Transparency;
                            ia.SetColorMatrix(cm);
                        }
                        g.DrawImage(bmp, new PointF[] { tl, tr, bl }, new RectangleF(0, 0, bufW, bufH), GraphicsUnit.Pixel, ia);
                    }
                }
                finally
                {
                    g.Restore(state);
                }
            }
        }

        private static double Distance(PointF a, PointF b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static int Clamp(double v, int min, int max)
        {
            return (int)Math.Max(min, Math.Min(max, v));
        }

        /// <summary>
        /// The window (x, y, w, h) of the dataset resampled to bufW x bufH as an ARGB bitmap.
        /// </summary>
        private Bitmap ReadBitmap(Dataset ds, int x, int y, int w, int h, int bufW, int bufH)
        {
            int n = bufW * bufH;
            byte[] r, gr, b, a = null;
            ColorTable palette = null;
            lock (ds)
            {
                int count = ds.RasterCount;
                if (count == 0)
                    return null;
                Band first = ds.GetRasterBand(1);
                if (count >= 3)
                {
                    r = ReadBand(ds, 1, x, y, w, h, bufW, bufH, ref a);
                    gr = ReadBand(ds, 2, x, y, w, h, bufW, bufH, ref a);
                    b = ReadBand(ds, 3, x, y, w, h, bufW, bufH, ref a);
                    if (count >= 4 && ds.GetRasterBand(4).GetRasterColorInterpretation() == ColorInterp.GCI_AlphaBand)
                        a = ReadBand(ds, 4, x, y, w, h, bufW, bufH, ref a);
                }
                else
                {
                    if (first.GetRasterColorInterpretation() == ColorInterp.GCI_PaletteIndex)
                        palette = first.GetRasterColorTable();
                    r = ReadBand(ds, 1, x, y, w, h, bufW, bufH, ref a);
                    gr = r;
                    b = r;
                    if (count == 2)
                        a = ReadBand(ds, 2, x, y, w, h, bufW, bufH, ref a);
                }

                int[] argb = new int[n];
                int[] pal = palette != null ? PaletteColours(palette) : null;
                bool lut = _ColorCorrect && _LstCurveLut != null && _LstCurveLut.Count >= 3;
                for (int i = 0; i < n; i++)
                {
                    int alpha = a == null ? 255 : a[i];
                    if (pal != null)
                    {
                        int c = pal[r[i]];
                        argb[i] = alpha == 255 ? c : (int)(((uint)c & 0x00FFFFFF) | ((uint)((((c >> 24) & 0xFF) * alpha) / 255) << 24));
                        continue;
                    }
                    int rv = r[i], gv = gr[i], bv = b[i];
                    if (lut)
                    {
                        rv = Lut(0, rv);
                        gv = Lut(1, gv);
                        bv = Lut(2, bv);
                    }
                    argb[i] = (alpha << 24) | (rv << 16) | (gv << 8) | bv;
                }

                Bitmap bmp = new Bitmap(bufW, bufH, PixelFormat.Format32bppArgb);
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, bufW, bufH), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int row = 0; row < bufH; row++)
                        Marshal.Copy(argb, row * bufW, new IntPtr(data.Scan0.ToInt64() + (long)row * data.Stride), bufW);
                }
                finally
                {
                    bmp.UnlockBits(data);
                }
                return bmp;
            }
        }

        private int Lut(int table, int v)
        {
            int[] t = _LstCurveLut[table];
            if (t == null || v >= t.Length)
                return v;
            return Math.Max(0, Math.Min(255, t[v]));
        }

        private static int[] PaletteColours(ColorTable palette)
        {
            int[] pal = new int[256];
            int count = Math.Min(256, palette.GetCount());
            for (int i = 0; i < count; i++)
            {
                ColorEntry e = palette.GetColorEntry(i);
                if (e != null)
                    pal[i] = ((e.c4 & 0xFF) << 24) | ((e.c1 & 0xFF) << 16) | ((e.c2 & 0xFF) << 8) | (e.c3 & 0xFF);
            }
            return pal;
        }

        /// <summary>
        /// One band as bytes; values that are not bytes are stretched from the band's minimum to
        /// its maximum. Nodata pixels clear the matching entries of alpha (created on demand).
        /// </summary>
        private byte[] ReadBand(Dataset ds, int index, int x, int y, int w, int h, int bufW, int bufH, ref byte[] alpha)
        {
            Band band = ds.GetRasterBand(index);
            int n = bufW * bufH;
            double noData;
            int hasNoData;
            band.GetNoDataValue(out noData, out hasNoData);
            byte[] res = new byte[n];
            if (band.DataType == DataType.GDT_Byte)
            {
                band.ReadRaster(x, y, w, h, res, bufW, bufH, 0, 0);
                if (hasNoData != 0 && noData >= 0 && noData <= 255)
                {
                    for (int i = 0; i < n; i++)
                        if (res[i] == (byte)noData)
                            ClearAlpha(ref alpha, n, i);
                }
                return res;
            }

            double[] values = new double[n];
            band.ReadRaster(x, y, w, h, values, bufW, bufH, 0, 0);
            double[] range = BandRange(ds, index, band);
            double span = range[1] - range[0];
            for (int i = 0; i < n; i++)
            {
                double v = values[i];
                if ((hasNoData != 0 && v == noData) || double.IsNaN(v))
                {
                    ClearAlpha(ref alpha, n, i);
                    continue;
                }
                double s = span > 0 ? (v - range[0]) * 255.0 / span : 0;
                res[i] = (byte)Math.Max(0, Math.Min(255, s));
            }
            return res;
        }

        private static void ClearAlpha(ref byte[] alpha, int n, int i)
        {
            if (alpha == null)
            {
                alpha = new byte[n];
                for (int k = 0; k < n; k++)
                    alpha[k] = 255;
            }
            alpha[i] = 0;
        }

        private double[] BandRange(Dataset ds, int index, Band band)
        {
            double[] range;
            if (ds == _GdalDataset && _BandRanges.TryGetValue(index, out range))
                return range;
            range = new double[2];
            band.ComputeRasterMinMax(range, 1);
            if (ds == _GdalDataset)
                _BandRanges[index] = range;
            return range;
        }

        public override object Clone()
        {
            GdalRasterLayer l = new GdalRasterLayer(LayerName, _Filename);
            l.Enabled = Enabled;
            l.MinVisible = MinVisible;
            l.MaxVisible = MaxVisible;
            l.Transparency = _Transparency;
            l.ColorCorrect = _ColorCorrect;
            l.LstCurveLut = _LstCurveLut;
            l.CoordinateTransformation = CoordinateTransformation;
            l.CoordinateTransformationInverse = CoordinateTransformationInverse;
            return l;
        }

        /// <summary>
        /// Closes the image.
        /// </summary>
        public void Dispose()
        {
            if (_GdalDataset != null)
            {
                lock (_GdalDataset)
                    _GdalDataset.Dispose();
                _GdalDataset = null;
            }
        }
    }
}
