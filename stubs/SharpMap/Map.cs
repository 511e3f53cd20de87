// Replacement for SharpMap, written from this project's calls: the map view (size, centre, zoom, envelope and the world/image transforms) and its layers.
using System;
using System.Drawing;
using System.Globalization;
using SharpMap.Geometries;
using SharpMap.Layers;
using SharpMap.Renderer;
using Point = SharpMap.Geometries.Point;

namespace SharpMap
{
    /// <summary>
    /// View state of a map. Zoom is the width of the view in world units; the height follows from
    /// the image size (square pixels). Image y grows downwards, world y upwards.
    /// </summary>
    public class Map
    {
        /// <summary>
        /// en-US number format, for writing numbers independently of the machine's locale.
        /// </summary>
        public static NumberFormatInfo numberFormat_EnUS = new CultureInfo("en-US", false).NumberFormat;

        public delegate void MapViewChangedHandler();

        /// <summary>
        /// Raised when the centre, zoom or size changes.
        /// </summary>
        public event MapViewChangedHandler MapViewOnChange;

        private Size _Size;
        private Point _Center = new Point(0, 0);
        private double _Zoom = 1;
        private Color _BackColor = Color.Transparent;
        private LayerCollection _Layers = new LayerCollection();

        public Map()
            : this(new Size(640, 480))
        {
        }

        public Map(Size size)
        {
            _Size = size;
        }

        public Size Size
        {
            get { return _Size; }
            set
            {
                if (_Size != value)
                {
                    _Size = value;
                    OnViewChange();
                }
            }
        }

        public LayerCollection Layers
        {
            get { return _Layers; }
            set { _Layers = value ?? new LayerCollection(); }
        }

        public Color BackColor
        {
            get { return _BackColor; }
            set { _BackColor = value; }
        }

        public Point Center
        {
            get { return _Center; }
            set
            {
                _Center = value ?? new Point(0, 0);
                OnViewChange();
            }
        }

        /// <summary>
        /// Width of the view in world units (never negative).
        /// </summary>
        public double Zoom
        {
            get { return _Zoom; }
            set
            {
                _Zoom = Math.Max(0, value);
                OnViewChange();
            }
        }

        /// <summary>
        /// World units per image pixel.
        /// </summary>
        public double PixelWidth
        {
            get { return _Size.Width > 0 ? _Zoom / _Size.Width : 0; }
        }

        /// <summary>
        /// Height of the view in world units.
        /// </summary>
        public double MapHeight
        {
            get { return _Size.Width > 0 ? _Zoom * _Size.Height / _Size.Width : 0; }
        }

        /// <summary>
        /// The world box shown in the image.
        /// </summary>
        public BoundingBox Envelope
        {
            get
            {
                double w = _Zoom / 2, h = MapHeight / 2;
                return new BoundingBox(_Center.X - w, _Center.Y - h, _Center.X + w, _Center.Y + h);
            }
        }

        public PointF WorldToImage(Point p)
        {
            double pw = PixelWidth;
            if (pw <= 0)
                return new PointF(float.NaN, float.NaN);
            double left = _Center.X - _Zoom / 2, top = _Center.Y + MapHeight / 2;
            return new PointF((float)((p.X - left) / pw), (float)((top - p.Y) / pw));
        }

        public Point ImageToWorld(PointF p)
        {
            double pw = PixelWidth;
            double left = _Center.X - _Zoom / 2, top = _Center.Y + MapHeight / 2;
            return new Point(left + p.X * pw, top - p.Y * pw);
        }

        /// <summary>
        /// Centres on the box and zooms so that all of it is visible.
        /// </summary>
        public void ZoomToBox(BoundingBox b)
        {
            if (b == null)
                return;
            double zoom = b.Width;
            if (_Size.Height > 0 && b.Height * _Size.Width / _Size.Height > zoom)
                zoom = b.Height * _Size.Width / _Size.Height;
            _Center = b.GetCentroid();
            Zoom = zoom;
        }

        private void OnViewChange()
        {
            MapViewChangedHandler h = MapViewOnChange;
            if (h != null)
                h();
        }
    }
}
