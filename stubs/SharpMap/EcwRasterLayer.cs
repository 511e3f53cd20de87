// Replacement for SharpMap, written from this project's calls: a plain stand-in for the ECW raster layer.
// ECW images cannot be decoded here (no ECW decoder is available), so this layer compiles and runs
// but draws nothing; it only reports what the files next to the image (.eww world file, .prj) say.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using SharpMap.Geometries;

namespace SharpMap.Layers
{
    /// <summary>
    /// What VSRasterECWLayerX asks of an open ECW image. Cell sizes come from the .eww world
    /// file and the projection from the .prj file next to the image, when they exist; the
    /// image itself is never read, so NumberOfBands is 0 and nothing is drawn.
    /// </summary>
    public class EcwImage
    {
        private readonly string _Filename;
        private double _CellIncrementX;
        private double _CellIncrementY;
        private string _Projection = "";
        private double[] _View;

        public EcwImage(string filename)
        {
            _Filename = filename;
            string eww = Path.ChangeExtension(filename, ".eww");
            if (File.Exists(eww))
            {
                string[] lines = File.ReadAllLines(eww);
                double v;
                if (lines.Length >= 4 && double.TryParse(lines[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                    _CellIncrementX = v;
                if (lines.Length >= 4 && double.TryParse(lines[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                    _CellIncrementY = v;
            }
            string prj = Path.ChangeExtension(filename, ".prj");
            if (File.Exists(prj))
                _Projection = File.ReadAllText(prj).Trim();
        }

        public int NumberOfBands
        {
            get { return 0; }
        }

        public double CellIncrementX
        {
            get { return _CellIncrementX; }
        }

        public double CellIncrementY
        {
            get { return _CellIncrementY; }
        }

        /// <summary>
        /// Unknown without decoding the file: 0.
        /// </summary>
        public double CompressionRatio
        {
            get { return 0; }
        }

        public string Projection
        {
            get { return _Projection; }
        }

        /// <summary>
        /// Records the requested view (world corners); no image data can be produced for it.
        /// </summary>
        public void SetView(int NumberOfBands, ref object pBandList, int Width, int Height, double WorldTLX, double WorldTLY, double WorldBRX, double WorldBRY)
        {
            _View = new double[] { WorldTLX, WorldTLY, WorldBRX, WorldBRY, Width, Height };
        }

        public void ReadImage(double dWorldTLX, double dWorldTLY, double dWorldBRX, double dWorldBRY, int nWidth, int nHeight)
        {
            _View = new double[] { dWorldTLX, dWorldTLY, dWorldBRX, dWorldBRY, nWidth, nHeight };
        }

        /// <summary>
        /// Would paint the view onto the device context; ECW data cannot be decoded here, so the
        /// target is left as it is.
        /// </summary>
        public void DrawImage(int hOutputDC, int nRectTLX, int nRectTLY, int nRectBRX, int nRectBRY, double dWorldTLX, double dWorldTLY, double dWorldBRX, double dWorldBRY)
        {
        }
    }

    /// <summary>
    /// Stand-in for a layer showing an ECW image: keeps the file name and transparency, has no
    /// known extent and draws nothing.
    /// </summary>
    public class EcwRasterLayer : Layer, IGdiRasterLayer, IDisposable
    {
        protected EcwImage ecw;
        private string _Filename;
        private float _Transparency;

        public EcwRasterLayer(string layername, string imageFilename)
        {
            LayerName = layername;
            _Filename = imageFilename;
            ecw = new EcwImage(imageFilename);
        }

        public string Filename
        {
            get { return _Filename; }
            set
            {
                _Filename = value;
                ecw = new EcwImage(value);
            }
        }

        public float Transparency
        {
            get { return _Transparency; }
            set { _Transparency = value; }
        }

        /// <summary>
        /// Unknown without reading the image: null.
        /// </summary>
        public override BoundingBox Envelope
        {
            get { return null; }
        }

        /// <summary>
        /// Draws nothing (ECW cannot be decoded here).
        /// </summary>
        public void DrawToGraphics(Map m, BoundingBox e, Graphics g, EventHandler layerPartialRendered)
        {
        }

        public override object Clone()
        {
            EcwRasterLayer l = new EcwRasterLayer(LayerName, _Filename);
            l.Transparency = _Transparency;
            l.Enabled = Enabled;
            l.MinVisible = MinVisible;
            l.MaxVisible = MaxVisible;
            return l;
        }

        public void Dispose()
        {
            ecw = null;
        }
    }
}
