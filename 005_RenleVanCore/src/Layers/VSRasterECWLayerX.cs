/*
 * Wraps an ECW raster layer so it can be saved to and restored from project XML, drawn as a legend
 * entry with a small thumbnail, described as text and given a coordinate system. The constructor
 * stores only the application, and the map stays null until AplicaPropriedades is called.
 * GravaProjecto writes the Enabled, MinVisible and MaxVisible attributes that CarregaProjecto
 * reads back. The thumbnail is built once, on first request, and then reused.
 */
using SharpMap.CoordinateSystems;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Xml;
using SharpMap.Rendering;

namespace RenleVan.Core.Layers {
	/// <summary>
	/// VSLayer para imagens ECW versao X
	/// </summary>
    class VSRasterECWLayerX : SharpMap.Layers.EcwRasterLayer, RenleVan.Core.Layers.IVSRasterLayer {
        private RenleVan.Core.IApplicationUI _app;
        private RenleVan.Core.IFrmMapa _mapa;

        /// <summary>
        /// Cached thumbnail. After the first GetTOCImage call, later calls with a different size
        /// still return this first bitmap.
        /// </summary>
        private Bitmap _TOCImage;

        /// <summary>
        /// Only the application is kept here. Mapa returns null until AplicaPropriedades sets the
        /// map.
        /// </summary>
        public VSRasterECWLayerX(string layername, string imageFileName, RenleVan.Core.IApplicationUI app) : base(layername, imageFileName) {
            _app = app;
        }
        public string Caminho {
            get {
                return Filename;
            }
        }
        public RenleVan.Core.IApplicationUI app {
            get { return _app; }
            set { _app = value; }
        }

		public RenleVan.Core.IFrmMapa Mapa {
            get {
                return _mapa;
            }
        }

        #region Implementation of IVSLayer

        public void AplicaPropriedades(RenleVan.Core.IApplicationUI app, RenleVan.Core.IFrmMapa mapa) {
            this.app = app;
            _mapa = mapa;
        }

        /// <summary>
        /// Writes one RasterVSLayer element. Booleans and doubles are written by string
        /// concatenation, so they use their default ToString text.
        /// </summary>
        public void GravaProjecto(System.Xml.XmlWriter wr) {
            wr.WriteStartElement("RasterVSLayer");
            wr.WriteAttributeString("Nome", LayerName);
            wr.WriteAttributeString("Filename", Filename);
            wr.WriteAttributeString("Enabled", "" + Enabled);
            wr.WriteAttributeString("MinVisible", "" + MinVisible);
            wr.WriteAttributeString("MaxVisible", "" + MaxVisible);
            wr.WriteEndElement();
        }
        /// <summary>
        /// Static, and fully delegated to the factory. Unlike CarregaProjecto, it does not fill in
        /// this instance.
        /// </summary>
        public static RenleVan.Core.Layers.IVSLayer CarregaProjecto2(System.Xml.XmlNode childnode, RenleVan.Core.IApplicationUI app) {
            return RenleVan.Core.Layers.LayerFactory.LayerFactory.CarregaProjectoRaster(childnode, app);
        }

        public SharpMap.CoordinateSystems.ICoordinateSystem CoordinateSystem {
            // Uses the image's own projection WKT unless it is empty or starts with LOCAL_CS. In
            // that case it reads a .prj beside the image, for example "map.ecw" gives "map.prj".
            // If no .prj exists, the original WKT still goes to the factory. Any exception returns
            // null.
            get { try {
                        SharpMap.CoordinateSystems.CoordinateSystemFactory csfactory = new SharpMap.CoordinateSystems.CoordinateSystemFactory();
                        string wkt = ecw.Projection;
                        if (wkt == "" || wkt.StartsWith("LOCAL_CS")) {
                            if (System.IO.File.Exists(System.IO.Path.ChangeExtension(Filename, ".prj"))) {
                                wkt = System.IO.File.ReadAllText(System.IO.Path.ChangeExtension(Filename, ".prj"));
                            }
                        }
                        return csfactory.CreateFromWkt(wkt);
                    } catch (Exception) { return null; }
            }
        }

        #endregion

        public bool CarregaProjecto(XmlNode childnode, RenleVan.Core.IApplicationUI app) {
            // A missing Enabled attribute gives false. MinVisible and MaxVisible change only when
            // present and above 0, so a value of 0 or below keeps the current one. On error a
            // dialog is shown and false is returned, and values assigned before the failure
            // remain.
            bool ok = true;
            try {
                Enabled = childnode.Attributes["Enabled"] != null ? RenleVan.Base.Utils.LeNoBoolean(childnode.Attributes["Enabled"].Value) : false;
                if (childnode.Attributes["MinVisible"] != null && RenleVan.Base.Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value) > 0) { MinVisible = RenleVan.Base.Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value); }
                if (childnode.Attributes["MaxVisible"] != null && RenleVan.Base.Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value) > 0) { MaxVisible = RenleVan.Base.Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value); }
            } catch (Exception ex) {
                ok = false;
                RenleVan.Base.FrmException.Show("Erro ao carregar RasterVSLayer", ex);
            }
            return ok;
        }

        public Bitmap GetTOCImage(int width, int height) {
            if (_TOCImage == null) {
                // Draws the whole envelope at the requested pixel size onto a black background.
                // The bitmap is assigned to the cache before drawing, so it is cached even if
                // drawing fails.
                using (Graphics g = Graphics.FromImage(_TOCImage = new Bitmap(width, height))) {
                    try {
                        g.Clear(Color.Black);
                        double minX = Envelope.Left;
                        double maxY = Envelope.Top;
                        double maxX = Envelope.Right;
                        double minY = Envelope.Bottom;
                        // Requests every band by index, 0 to NumberOfBands-1. For 3 bands that is
                        // {0, 1, 2}.
                        object[] bands = new object[ecw.NumberOfBands];
                        for (int i = 0; i < bands.Length; i++) { bands[i] = i; }

                        object _bands = bands;

                        // The device context is locked while the decompressor draws into it, and
                        // it must be released in the finally block before the Graphics is
                        // disposed.
                        IntPtr gHdc = g.GetHdc();

                        try {
                            ecw.SetView(ecw.NumberOfBands, ref _bands, width, height, minX, maxY, maxX, minY);
                            ecw.ReadImage(minX, maxY, maxX, minY, width, height);
                            ecw.DrawImage(gHdc.ToInt32(), 0, 0, width, height, minX, maxY, maxX, minY);

                        } catch (System.Runtime.InteropServices.COMException ex) {
                            throw new System.ApplicationException("ECW Decompressor threw an exception: " + ex.Message, ex);
                        } catch (Exception ex) {
                            throw new System.ApplicationException("An unknown error occured in the ECW Decompressor: " + ex.Message, ex);
                        } finally {
                            g.ReleaseHdc(gHdc);
                        }
                    } catch (Exception) { }
                }
            }
            return _TOCImage;
        }

        public void DesenhaLegenda(Graphics g, int offsetx, int offsety, int altura, Font f) {
            // The name starts 20 pixels right of offsetx: room for the 16-pixel-wide thumbnail
            // plus a gap. The thumbnail is one pixel taller than altura.
            g.DrawString(LayerName, f, new SolidBrush(Color.Black), new System.Drawing.PointF(offsetx + 15 + 5, offsety));
            g.DrawImageUnscaled(GetTOCImage(16, altura + 1), new Point(offsetx, offsety));
        }

        public string GetInfo() {
            // Each value goes on its own line. If a getter throws, the lines already added stay
            // and the error message and stack trace follow them.
            string info = "Driver:ECW";
            try {
                info += "\nCellSizeX=" + ecw.CellIncrementX;
                info += "\nCellSizeY=" + ecw.CellIncrementY;
                info += "\nFactor de Compressão=" + ecw.CompressionRatio;
                info += "\nNº Bandas=" + ecw.NumberOfBands;
            } catch (Exception ex) {
                info += "\nErro ao obter informação:\n" + ex.Message + "\n" + ex.StackTrace;
            }
            return info;
        }

        /// <summary>
        /// Gets or Sets the transparency of the vectors.
        /// </summary>
        float IVSRasterLayer.Transparency {
            // Explicit interface implementation that forwards to the base layer's Transparency in
            // both directions.
            get {
                return Transparency;
            }
            set {
                Transparency = value;
            }
        }
    }
}
