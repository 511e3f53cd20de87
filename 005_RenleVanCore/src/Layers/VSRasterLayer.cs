/*
 * Wraps a GDAL raster layer for the map application. On construction, single-band byte rasters get
 * a contrast-stretch lookup table built from the band's statistics. The layer can then save and
 * restore its visibility settings as project XML, draw a legend entry with a thumbnail, and report
 * driver and cell-size details. The map form is known only after AplicaPropriedades is called; the
 * thumbnail is rendered on the first legend draw and reused after that.
 */
namespace RenleVan.Core.Layers
{
    using OSGeo.GDAL;
    using SharpMap.CoordinateSystems;
    using SharpMap.Layers;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Xml;
    using RenleVan.Base;

    public class VSRasterLayer : GdalRasterLayer, IVSRasterLayer
    {
        #region Campos

        private IApplicationUI _app;
        private IFrmMapa _mapa;
        private Bitmap _TOCImage;

        #endregion Campos

        #region Propriedades

        public string Caminho
        {
            get { return Filename; }
        }

        public VSRasterLayer(string layername, string imageFileName, IApplicationUI app)
            : base(layername, imageFileName)
        {
            _app = app;
            // The stretch is set up only for rasters with exactly one band of byte data; every
            // other raster keeps the base class's default colour handling.
            if (_GdalDataset.RasterCount == 1)
            {
                Band band = _GdalDataset.GetRasterBand(1);
                if (band.DataType == DataType.GDT_Byte)
                {
                    ColorCorrect = true;

                    // Four 256-entry tables, indexes 0 to 3, are filled with identical values, so
                    // every channel gets the same mapping of grey level.
                    LstCurveLut = new List<int[]>();
                    LstCurveLut.Add(new int[256]);
                    LstCurveLut.Add(new int[256]);
                    LstCurveLut.Add(new int[256]);
                    LstCurveLut.Add(new int[256]);

                    double min, max, mean, stddev;
                    // The arguments approx_ok=0 and force=1 ask GDAL for exact statistics,
                    // computed now if they are not already stored.
                    band.GetStatistics(0, 1, out min, out max, out mean, out stddev);
                    for (int i = 0; i < 256; i++)
                    {
                        int v;
                        // This is a linear stretch of [min, max] onto 0–255. For example, with
                        // min=50 and max=150, i=100 gives (50*255/100)=127.5, truncated to 127;
                        // i≤50 maps to 0 and i≥150 maps to 255.
                        if (i <= min)
                            v = 0;
                        else if (i >= max)
                            v = 255;
                        else
                            v = (int)((i - min) * 255d / (max - min));
                        if (v < 0)
                            v = 0;
                        if (v > 255)
                            v = 255;
                        // When the mean is below the standard deviation the whole table is
                        // inverted, so 127 becomes 128 and 0 becomes 255.
                        if (mean < stddev)
                            v = 255 - v;
                        LstCurveLut[0][i] = v;
                        LstCurveLut[1][i] = v;
                        LstCurveLut[2][i] = v;
                        LstCurveLut[3][i] = v;
                    }
                }
            }
        }
        #endregion Propriedades

        #region Interface

        public IApplicationUI app
        {
            get { return _app; }
            set { _app = value; }
        }

        public IFrmMapa Mapa
        {
            get { return _mapa; }
        }

        #endregion Interface

        #region Metodos

        public void AplicaPropriedades(IApplicationUI app, IFrmMapa mapa)
        {
            this.app = app;
            _mapa = mapa;
        }

        /// <summary>
        /// Only name, file and visibility settings are stored. The bool and double values are
        /// turned into text by string concatenation, which uses the current culture's formatting.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("RasterVSLayer");
            wr.WriteAttributeString("Nome", LayerName);
            wr.WriteAttributeString("Filename", Filename);
            wr.WriteAttributeString("Enabled", "" + Enabled);
            wr.WriteAttributeString("MinVisible", "" + MinVisible);
            wr.WriteAttributeString("MaxVisible", "" + MaxVisible);

            wr.WriteEndElement();
        }

        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            bool res = true;
            try
            {
                // A missing Enabled attribute leaves the layer disabled.
                this.Enabled = childnode.Attributes["Enabled"] != null ? Utils.LeNoBoolean(childnode.Attributes["Enabled"].Value) : false;
                // MinVisible and MaxVisible change only when the attribute exists and parses to a
                // positive value; zero, negative or absent values keep the current setting.
                if (childnode.Attributes["MinVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value) > 0)
                {
                    this.MinVisible = Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value);
                }
                if (childnode.Attributes["MaxVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value) > 0)
                {
                    this.MaxVisible = Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value);
                }
            }
            catch (Exception exc)
            {
                // Any values assigned before the exception stay in place; the error is shown to
                // the user and reported through the false return.
                res = false;
                FrmException.Show("Erro ao carregar RasterVSLayer", exc);
            }
            return res;
        }

        public void MostraTabelaAtributos()
        {
            //apenas mostra para vectores e wmsvs
        }

        public ICoordinateSystem CoordinateSystem
        {
            get
            {
                try
                {
                    // The Projection WKT is parsed again on every access, and any parse failure
                    // gives null rather than throwing.
                    CoordinateSystemFactory csFactory = new CoordinateSystemFactory();
                    return csFactory.CreateFromWkt(Projection);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        #endregion Metodos

        #region IVSLayer Members

        /// <summary>
        /// This explicit interface member forwards to the base layer's Transparency, so both views
        /// of the layer share one value.
        /// </summary>
        float IVSRasterLayer.Transparency
        {
            get
            {
                return base.Transparency;
            }
            set
            {
                base.Transparency = value;
            }
        }
        #endregion IVSLayer Members

        #region IVSLayer Members
        internal Bitmap GetTOCImage(int w, int h)
        {
            // The first call fixes the bitmap size; later calls return the cached image and ignore
            // w and h.
            if (_TOCImage == null)
            {
                _TOCImage = new Bitmap(w, h);
                Graphics g = Graphics.FromImage(_TOCImage);
                try
                {
                    g.Clear(Color.Black);
                    // The preview of the whole envelope is drawn over a black background, which
                    // shows wherever the preview leaves pixels empty.
                    GetNonRotatedPreview(_GdalDataset, _TOCImage.Size, g, _Envelope, null);

                }
                finally
                {
                    if (g != null)
                        g.Dispose();
                }
            }
            return _TOCImage;
        }

        public void DesenhaLegenda(Graphics g, int offsetx, int offsety, int altura, Font f)
        {
            // The name starts 20 pixels right of offsetx, leaving room for the 16-pixel-wide
            // thumbnail drawn at offsetx.
            g.DrawString(LayerName, f, new SolidBrush(Color.Black), new PointF(offsetx + 15 + 5, offsety));
            g.DrawImageUnscaled(GetTOCImage(16, altura + 1), new Point(offsetx, offsety));
        }

        public string GetInfo()
        {
            string ret = "Driver:GDAL:";
            try
            {
                ret += _GdalDataset.GetDriver().LongName;
                double[] geotransform = new double[6];
                _GdalDataset.GetGeoTransform(geotransform);
                // In the GDAL geotransform, index 1 is the pixel width and index 5 the pixel
                // height, which is usually negative for north-up images.
                ret += "\nCellSizeX=" + geotransform[1];
                ret += "\nCellSizeY=" + geotransform[5];
                ret += "\nNº Bandas=" + _GdalDataset.RasterCount;
            }
            catch (Exception ex)
            {
                // Failures are appended to the returned text, including the stack trace, instead
                // of being thrown.
                ret += "\nErro ao obter informação:\n" + ex.Message + "\n" + ex.StackTrace;
            }
            return ret;
        }

        #endregion IVSLayer Members
    }
}
