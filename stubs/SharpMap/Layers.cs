// Replacement for SharpMap, written from this project's calls: layer contracts, the layer base class, layer collections and groups, vector and label layers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;

namespace SharpMap.Layers
{
    public interface ILayer
    {
        string LayerName { get; set; }
        bool Enabled { get; set; }
        /// <summary>
        /// Visibility range, in the scale unit of whoever draws the map.
        /// </summary>
        double MinVisible { get; set; }
        double MaxVisible { get; set; }
        /// <summary>
        /// Extent of the layer in map coordinates; null when unknown.
        /// </summary>
        BoundingBox Envelope { get; }
        int SRID { get; set; }
    }

    /// <summary>
    /// A layer whose data is in another coordinate system than the map: CoordinateTransformation
    /// goes from layer to map, CoordinateTransformationInverse from map to layer. Null means the
    /// data is drawn as it is.
    /// </summary>
    public interface ITransformableLayer
    {
        ICoordinateTransformation CoordinateTransformation { get; set; }
        ICoordinateTransformation CoordinateTransformationInverse { get; set; }
    }

    public interface IDataLayer
    {
        IProvider DataSource { get; }
    }

    public interface IVectorLayer : ILayer
    {
        IProvider DataSource { get; set; }
        /// <summary>
        /// When true, each render keeps the rows it drew in DrawFeatures (used for snapping).
        /// </summary>
        bool NecessitaDrawFeatures { get; set; }
        /// <summary>
        /// Rows drawn by the last render while NecessitaDrawFeatures was true; null otherwise.
        /// </summary>
        List<FeatureDataRow> DrawFeatures { get; }
    }

    public interface ILabelLayer : ILayer
    {
        IProvider DataSource { get; set; }
        LabelStyle Style { get; set; }
        string LabelColumn { get; set; }
        string RotationColumn { get; set; }
        LabelLayer.GetLabelMethod LabelStringDelegate { get; set; }
    }

    /// <summary>
    /// A layer that draws itself onto a GDI+ surface for the given map and view box.
    /// </summary>
    public interface IGdiRasterLayer
    {
        void DrawToGraphics(Map m, BoundingBox e, Graphics g, EventHandler layerPartialRendered);
    }

    public abstract class Layer : ILayer, ITransformableLayer
    {
        private string _LayerName;
        private bool _Enabled = true;
        private double _MinVisible = 0;
        private double _MaxVisible = double.MaxValue;
        private int _SRID = -1;
        private ICoordinateTransformation _CoordinateTransformation;
        private ICoordinateTransformation _CoordinateTransformationInverse;

        protected Layer()
        {
        }

        public virtual string LayerName
        {
            get { return _LayerName; }
            set { _LayerName = value; }
        }

        public virtual bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public virtual double MinVisible
        {
            get { return _MinVisible; }
            set { _MinVisible = value; }
        }

        public virtual double MaxVisible
        {
            get { return _MaxVisible; }
            set { _MaxVisible = value; }
        }

        public abstract BoundingBox Envelope { get; }

        public virtual int SRID
        {
            get { return _SRID; }
            set { _SRID = value; }
        }

        public virtual ICoordinateTransformation CoordinateTransformation
        {
            get { return _CoordinateTransformation; }
            set { _CoordinateTransformation = value; }
        }

        public virtual ICoordinateTransformation CoordinateTransformationInverse
        {
            get { return _CoordinateTransformationInverse; }
            set { _CoordinateTransformationInverse = value; }
        }

        public abstract object Clone();

        public override string ToString()
        {
            return LayerName;
        }

        /// <summary>
        /// Map box expressed in the layer's own coordinates (through the inverse transformation,
        /// or by inverting the forward one).
        /// </summary>
        internal static BoundingBox ToLayerBox(ILayer layer, BoundingBox mapBox)
        {
            ITransformableLayer t = layer as ITransformableLayer;
            if (t == null || t.CoordinateTransformation == null)
                return mapBox;
            IMathTransform inv = t.CoordinateTransformationInverse != null
                ? t.CoordinateTransformationInverse.MathTransform
                : t.CoordinateTransformation.MathTransform.Inverse();
            return GeometryTransform.TransformBox(mapBox, inv) ?? mapBox;
        }

        /// <summary>
        /// Layer box expressed in map coordinates.
        /// </summary>
        internal static BoundingBox ToMapBox(ILayer layer, BoundingBox layerBox)
        {
            ITransformableLayer t = layer as ITransformableLayer;
            if (t == null || t.CoordinateTransformation == null || layerBox == null)
                return layerBox;
            return GeometryTransform.TransformBox(layerBox, t.CoordinateTransformation.MathTransform) ?? layerBox;
        }

        /// <summary>
        /// Extent of a provider, opening it for the call if it is closed.
        /// </summary>
        internal static BoundingBox ProviderExtents(IProvider ds)
        {
            if (ds == null)
                return null;
            bool wasOpen = ds.IsOpen;
            if (!wasOpen)
                ds.Open();
            try
            {
                return ds.GetExtents();
            }
            finally
            {
                if (!wasOpen)
                    ds.Close();
            }
        }
    }

    /// <summary>
    /// Layers of a map, drawn in index order; also looked up by name.
    /// </summary>
    public class LayerCollection : Collection<ILayer>
    {
        /// <summary>
        /// The first layer with this name (case-insensitive); null when there is none.
        /// </summary>
        public ILayer this[string layerName]
        {
            get
            {
                foreach (ILayer l in this)
                    if (string.Equals(l.LayerName, layerName, StringComparison.OrdinalIgnoreCase))
                        return l;
                return null;
            }
        }
    }

    /// <summary>
    /// A layer made of other layers, drawn in order.
    /// </summary>
    public class LayerGroup : Layer
    {
        private Collection<Layer> _Layers = new Collection<Layer>();

        public LayerGroup(string layername)
        {
            LayerName = layername;
        }

        public Collection<Layer> Layers
        {
            get { return _Layers; }
            set { _Layers = value ?? new Collection<Layer>(); }
        }

        public override BoundingBox Envelope
        {
            get
            {
                BoundingBox box = null;
                foreach (Layer l in _Layers)
                {
                    BoundingBox e = l.Envelope;
                    if (e != null)
                        box = box == null ? e.Clone() : box.Join(e);
                }
                return box;
            }
        }

        public override object Clone()
        {
            LayerGroup g = new LayerGroup(LayerName);
            g.Enabled = Enabled;
            g.MinVisible = MinVisible;
            g.MaxVisible = MaxVisible;
            foreach (Layer l in _Layers)
                g.Layers.Add((Layer)l.Clone());
            return g;
        }
    }

    /// <summary>
    /// Features of a provider drawn with a style, or with the style a theme gives each row.
    /// </summary>
    public class VectorLayer : Layer, IVectorLayer, IDataLayer
    {
        private IProvider _DataSource;
        private VectorStyle _Style = new VectorStyle();
        private ITheme _Theme;
        private SmoothingMode _SmoothingMode = SmoothingMode.AntiAlias;
        private bool _NecessitaDrawFeatures;
        private List<FeatureDataRow> _DrawFeatures;

        public VectorLayer(string layername)
        {
            LayerName = layername;
        }

        public VectorLayer(string layername, IProvider dataSource)
            : this(layername)
        {
            _DataSource = dataSource;
        }

        public IProvider DataSource
        {
            get { return _DataSource; }
            set { _DataSource = value; }
        }

        public VectorStyle Style
        {
            get { return _Style; }
            set { _Style = value; }
        }

        /// <summary>
        /// When set, it picks the style of each row instead of Style.
        /// </summary>
        public ITheme Theme
        {
            get { return _Theme; }
            set { _Theme = value; }
        }

        public SmoothingMode SmoothingMode
        {
            get { return _SmoothingMode; }
            set { _SmoothingMode = value; }
        }

        public bool NecessitaDrawFeatures
        {
            get { return _NecessitaDrawFeatures; }
            set
            {
                _NecessitaDrawFeatures = value;
                if (!value)
                    _DrawFeatures = null;
            }
        }

        public List<FeatureDataRow> DrawFeatures
        {
            get { return _DrawFeatures; }
        }

        /// <summary>
        /// Called by the renderer with the rows of a finished render.
        /// </summary>
        internal void SetDrawFeatures(List<FeatureDataRow> rows)
        {
            _DrawFeatures = _NecessitaDrawFeatures ? rows : null;
        }

        /// <summary>
        /// SRID of the data source (the layer's own value when it has none).
        /// </summary>
        public override int SRID
        {
            get { return _DataSource != null ? _DataSource.SRID : base.SRID; }
            set
            {
                if (_DataSource != null)
                    _DataSource.SRID = value;
                base.SRID = value;
            }
        }

        /// <summary>
        /// Extent of the data source, in map coordinates when a transformation is set.
        /// </summary>
        public override BoundingBox Envelope
        {
            get { return ToMapBox(this, ProviderExtents(_DataSource)); }
        }

        public override object Clone()
        {
            VectorLayer l = new VectorLayer(LayerName, _DataSource);
            l.Enabled = Enabled;
            l.MinVisible = MinVisible;
            l.MaxVisible = MaxVisible;
            l.Style = _Style;
            l.Theme = _Theme;
            l.SmoothingMode = _SmoothingMode;
            l.CoordinateTransformation = CoordinateTransformation;
            l.CoordinateTransformationInverse = CoordinateTransformationInverse;
            return l;
        }
    }

    /// <summary>
    /// Text labels for the features of a provider: the text of LabelColumn, or what
    /// LabelStringDelegate returns for the row.
    /// </summary>
    public class LabelLayer : Layer, ILabelLayer, IDataLayer
    {
        public delegate string GetLabelMethod(FeatureDataRow fdr);

        private IProvider _DataSource;
        private LabelStyle _Style = new LabelStyle();
        private string _LabelColumn = "";
        private string _RotationColumn = "";
        private int _Priority;
        private GetLabelMethod _LabelStringDelegate;
        private SmoothingMode _SmoothingMode = SmoothingMode.AntiAlias;
        private TextRenderingHint _TextRenderingHint = TextRenderingHint.AntiAlias;

        public LabelLayer(string layername)
        {
            LayerName = layername;
        }

        public IProvider DataSource
        {
            get { return _DataSource; }
            set { _DataSource = value; }
        }

        public LabelStyle Style
        {
            get { return _Style; }
            set { _Style = value; }
        }

        public string LabelColumn
        {
            get { return _LabelColumn; }
            set { _LabelColumn = value; }
        }

        /// <summary>
        /// Column holding each label's rotation in degrees (counter-clockwise); empty for none.
        /// </summary>
        public string RotationColumn
        {
            get { return _RotationColumn; }
            set { _RotationColumn = value; }
        }

        /// <summary>
        /// Priority of this layer's labels when collision detection drops overlapping ones.
        /// </summary>
        public int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        /// <summary>
        /// When set, gives each row's label text instead of LabelColumn.
        /// </summary>
        public GetLabelMethod LabelStringDelegate
        {
            get { return _LabelStringDelegate; }
            set { _LabelStringDelegate = value; }
        }

        public SmoothingMode SmoothingMode
        {
            get { return _SmoothingMode; }
            set { _SmoothingMode = value; }
        }

        public TextRenderingHint TextRenderingHint
        {
            get { return _TextRenderingHint; }
            set { _TextRenderingHint = value; }
        }

        public override BoundingBox Envelope
        {
            get { return ToMapBox(this, ProviderExtents(_DataSource)); }
        }

        public override object Clone()
        {
            LabelLayer l = new LabelLayer(LayerName);
            l.DataSource = _DataSource;
            l.Enabled = Enabled;
            l.MinVisible = MinVisible;
            l.MaxVisible = MaxVisible;
            l.Style = _Style;
            l.LabelColumn = _LabelColumn;
            l.RotationColumn = _RotationColumn;
            l.Priority = _Priority;
            l.LabelStringDelegate = _LabelStringDelegate;
            l.CoordinateTransformation = CoordinateTransformation;
            l.CoordinateTransformationInverse = CoordinateTransformationInverse;
            return l;
        }
    }
}
