// Replacement for SharpMap, written from this project's calls: vector and label styles, and the theme contract that picks a style per feature.
using System.Drawing;
using SharpMap.Data;
using SharpMap.Styles;

namespace SharpMap.Styles
{
    public interface IStyle
    {
        bool Enabled { get; set; }
        double MinVisible { get; set; }
        double MaxVisible { get; set; }
    }

    public class Style : IStyle
    {
        private bool _Enabled = true;
        private double _MinVisible = 0;
        private double _MaxVisible = double.MaxValue;

        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public double MinVisible
        {
            get { return _MinVisible; }
            set { _MinVisible = value; }
        }

        public double MaxVisible
        {
            get { return _MaxVisible; }
            set { _MaxVisible = value; }
        }
    }

    public interface IVectorStyle : IStyle
    {
        Brush Fill { get; set; }
        Pen Outline { get; set; }
        Pen Line { get; set; }
        bool EnableOutline { get; set; }
        Bitmap Symbol { get; set; }
        float SymbolScale { get; set; }
        PointF SymbolOffset { get; set; }
        float SymbolRotation { get; set; }
    }

    /// <summary>
    /// How polygons (Fill, Outline when EnableOutline), lines (Line, with Outline drawn beneath
    /// when EnableOutline) and points (Symbol, or a small disc in the Fill colour) are drawn.
    /// </summary>
    public class VectorStyle : Style, IVectorStyle
    {
        private Brush _Fill = new SolidBrush(Color.FromArgb(160, 190, 190, 190));
        private Pen _Outline = new Pen(Color.DimGray, 1);
        private Pen _Line = new Pen(Color.Black, 1);
        private bool _EnableOutline = true;
        private Bitmap _Symbol;
        private float _SymbolScale = 1f;
        private PointF _SymbolOffset = PointF.Empty;
        private float _SymbolRotation;

        public VectorStyle()
        {
        }

        public Brush Fill
        {
            get { return _Fill; }
            set { _Fill = value; }
        }

        public Pen Outline
        {
            get { return _Outline; }
            set { _Outline = value; }
        }

        public Pen Line
        {
            get { return _Line; }
            set { _Line = value; }
        }

        public bool EnableOutline
        {
            get { return _EnableOutline; }
            set { _EnableOutline = value; }
        }

        public Bitmap Symbol
        {
            get { return _Symbol; }
            set { _Symbol = value; }
        }

        public float SymbolScale
        {
            get { return _SymbolScale; }
            set { _SymbolScale = value; }
        }

        /// <summary>
        /// Shift of the symbol in pixels, relative to its centre on the point.
        /// </summary>
        public PointF SymbolOffset
        {
            get { return _SymbolOffset; }
            set { _SymbolOffset = value; }
        }

        /// <summary>
        /// Rotation of the symbol in degrees, clockwise on screen.
        /// </summary>
        public float SymbolRotation
        {
            get { return _SymbolRotation; }
            set { _SymbolRotation = value; }
        }
    }

    /// <summary>
    /// How labels are written: font and colour, optional back box (BackColor), halo (a pen
    /// drawn around the glyphs), pixel offset, alignment around the anchor point, and whether
    /// labels that overlap an earlier one (grown by CollisionBuffer) are dropped.
    /// </summary>
    public class LabelStyle : Style
    {
        public enum HorizontalAlignmentEnum
        {
            Left,
            Center,
            Right
        }

        public enum VerticalAlignmentEnum
        {
            Top,
            Middle,
            Bottom
        }

        private Font _Font = new Font(FontFamily.GenericSansSerif, 8.25f);
        private Color _ForeColor = Color.Black;
        private Brush _BackColor;
        private Pen _Halo;
        private PointF _Offset = PointF.Empty;
        private bool _CollisionDetection;
        private SizeF _CollisionBuffer = SizeF.Empty;
        private HorizontalAlignmentEnum _HorizontalAlignment = HorizontalAlignmentEnum.Center;
        private VerticalAlignmentEnum _VerticalAlignment = VerticalAlignmentEnum.Middle;

        public LabelStyle()
        {
        }

        public Font Font
        {
            get { return _Font; }
            set { _Font = value; }
        }

        public Color ForeColor
        {
            get { return _ForeColor; }
            set { _ForeColor = value; }
        }

        public Brush BackColor
        {
            get { return _BackColor; }
            set { _BackColor = value; }
        }

        public Pen Halo
        {
            get { return _Halo; }
            set { _Halo = value; }
        }

        /// <summary>
        /// Shift of the label in pixels (x right, y down).
        /// </summary>
        public PointF Offset
        {
            get { return _Offset; }
            set { _Offset = value; }
        }

        public bool CollisionDetection
        {
            get { return _CollisionDetection; }
            set { _CollisionDetection = value; }
        }

        /// <summary>
        /// Pixels added on each side of a label's box for the collision test.
        /// </summary>
        public SizeF CollisionBuffer
        {
            get { return _CollisionBuffer; }
            set { _CollisionBuffer = value; }
        }

        public HorizontalAlignmentEnum HorizontalAlignment
        {
            get { return _HorizontalAlignment; }
            set { _HorizontalAlignment = value; }
        }

        public VerticalAlignmentEnum VerticalAlignment
        {
            get { return _VerticalAlignment; }
            set { _VerticalAlignment = value; }
        }
    }
}

namespace SharpMap.Rendering.Thematics
{
    /// <summary>
    /// Picks the style of each feature (e.g. class breaks on an attribute); a null style leaves
    /// the feature undrawn.
    /// </summary>
    public interface ITheme
    {
        IStyle GetStyle(FeatureDataRow row);
    }
}
