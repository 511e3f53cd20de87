/*
 * Provides a map label layer that stays tied to a parent vector layer and can be saved to and
 * restored from a project XML file. Visibility and the scale range are narrowed by the parent
 * layer, so labels never show where the parent is hidden. Labels come from a column, or from a
 * compiled script when a script and an active expression are loaded. CarregaProjecto fills the
 * style from the XML and compiles the script last, so the script is only hooked in once the rest
 * of the layer is set.
 */
using System;
using System.Xml;
using System.Drawing.Drawing2D;
using SharpMap.Data;
using SharpMap.CoordinateSystems;
using SharpMap.Rendering;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Rendering.Thematics;
using SharpMap.Rendering.Decoration.Hatch;
using SharpMap.Converters;
using GeoAPI.Geometries;
using System.Xml.Serialization;
using RenleVan.Base;
using RenleVan.Core.Scripting;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SharpMap.Layers;
using SharpMap;
using System.Drawing;
using SharpMap.Styles;
namespace RenleVan.Core.Layers
{
	/// <summary>
	/// Classe que representa uma camada de rotulo
	/// </summary>
	public class VSLabelLayer : LabelLayer, IVSLayer
	{
		/// <summary>
		/// Holds the compiled label script. It stays null until CompilaScript runs.
		/// </summary>
		public Scripting.IScriptRotulo script;
		public bool ExpressaoActiva;
		public string ExpressaoRotulo = "";
		public string CodigoScript = "";
		/// <summary>
		/// Supplies the visibility, the scale limits and the coordinate system this layer defers
		/// to.
		/// </summary>
		public IVSVectorLayer ParentLayer;
		private IApplicationUI _app;
		public VSLabelLayer(string layername, IApplicationUI app, IVSVectorLayer parentLayer) : base(layername)
		{
			_app = app;
			ParentLayer  = parentLayer;
		}
		public override bool Enabled
		{
			get
			{
				// Labels are hidden whenever the parent is disabled, whatever this layer's own
				// flag says. The setter only changes the layer's own flag.
				return ParentLayer.Enabled && base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}
		private System.Drawing.SolidBrush BackBrush
		  {
			  get { return (System.Drawing.SolidBrush)base.Style.BackColor; }
		  }
		  public  string Caminho
		  {
			  get { return ""; }
		  }
		  /// <summary>
		  /// Any exception from the script, including a null script, becomes a label reading
		  /// "#ERRO#" followed by the message, so one bad row does not stop the rest from drawing.
		  /// </summary>
		  public string FuncaoRotulo(SharpMap.Data.FeatureDataRow row)
		  {
			  try
			  {
				  return script.FuncaoRotulo(row);
			  }
			  catch (Exception e)
			  {
				  return "#ERRO#" +  e.Message;
			  }
		  }

		  /// <summary>
		  /// Compiles CodigoScript through frmScript, stores the result in script, and then points
		  /// LabelStringDelegate at FuncaoRotulo. From then on, the label text comes from the
		  /// script.
		  /// </summary>
		  public void CompilaScript()
		  {
			  frmScript f= new frmScript();
			  f.ScriptSource =CodigoScript;
			  f.Compilar();
			  script= f.CompiledScript;
			  LabelStringDelegate = FuncaoRotulo;
		  }
    public IApplicationUI app
    {
        get
        {
            return _app;
        }
        set
        {
            _app = value;
        }
    }
    private IFrmMapa _mapa;
    public IFrmMapa Mapa
    {
        get { return _mapa; }
    }
    private bool _Activo;
    public bool Activo
    {
        get { return _Activo; }
        set
        {
            // Sets the stored flag and the layer's own Enabled flag together, so the two always
            // match after a set.
            _Activo = Enabled = value;
        }
    }
    /// <summary>
    /// This is the only place Mapa is assigned. Until it is called, Mapa stays null.
    /// </summary>
    public void AplicaPropriedades(IApplicationUI app, IFrmMapa mapa)
    {
        this.app = app;
        _mapa = mapa;
    }
    /// <summary>
    /// All attributes of the LabelLayer element must be written before the first child element is
    /// started, because XmlWriter attaches attributes to the element that is open. MaxVisible and
    /// MinVisible are written as their effective values, already narrowed by the parent.
    /// </summary>
    public void GravaProjecto(System.Xml.XmlWriter wr)
		{
			wr.WriteStartElement("LabelLayer");
			wr.WriteAttributeString("Nome", this.LayerName);		
			wr.WriteAttributeString("ColunaTexto", this.LabelColumn);
			wr.WriteAttributeString("ExpressaoRotulo", this.ExpressaoRotulo);
			wr.WriteAttributeString("ColunaRotacao", this.RotationColumn);
			wr.WriteAttributeString("Prioridade", this.Priority.ToString());
			wr.WriteAttributeString("CollisionDetection", this.Style.CollisionDetection.ToString());
			wr.WriteAttributeString("Cor", this.Style.ForeColor.ToArgb().ToString());
			wr.WriteAttributeString("Activo", this.Activo.ToString());
			wr.WriteAttributeString("ExpressaoActiva", this.ExpressaoActiva.ToString());
            wr.WriteAttributeString("MaxRotuloVisible", this.MaxVisible.ToString());
            wr.WriteAttributeString("MinRotuloVisible", this.MinVisible.ToString());
			// The script attribute is left out when it is empty. On load, a missing attribute
			// reads back as an empty string.
			if (CodigoScript!= "")
			{
				wr.WriteAttributeString("CodigoScript", this.CodigoScript);
			}

			wr.WriteAttributeString("CollisionBufferW", this.Style.CollisionBuffer.Width.ToString());
			wr.WriteAttributeString("CollisionBufferH", this.Style.CollisionBuffer.Height.ToString());

			// Colours are stored as signed ARGB integers from ToArgb, and CarregaProjecto reads
			// them back with FromArgb.
			if (this.BackBrush != null)
			{
				wr.WriteStartElement("CorFundo");			
				wr.WriteAttributeString("Cor", this.BackBrush.Color.ToArgb().ToString());
				wr.WriteEndElement();
			}
			if (this.Style.Halo != null)
			{
				wr.WriteStartElement("Halo");			
				wr.WriteAttributeString("HaloCor", this.Style.Halo.Color.ToArgb().ToString());
				wr.WriteAttributeString("HaloTamanho", this.Style.Halo.Width.ToString());
				wr.WriteEndElement();
			}

			wr.WriteStartElement("Offset");
			wr.WriteAttributeString("OffsetX", this.Style.Offset.X.ToString());
			wr.WriteAttributeString("OffsetY", this.Style.Offset.Y.ToString());
			wr.WriteEndElement();

			VSUtils.GravaFonte(wr, this.Style.Font);
			wr.WriteEndElement();
		}
		/// <summary>
		/// Returns false if anything throws, for example when the required Nome attribute is
		/// missing. Values assigned before the failure stay on the layer. Optional attributes that
		/// are missing fall back to 0, false, an empty string or Color.Empty.
		/// </summary>
		public bool CarregaProjecto(System.Xml.XmlNode childnode,IApplicationUI app)
        {
            bool ok = true;
            try
            {
			this.app=app;
            this.LayerName = childnode.Attributes["Nome"].Value;
			this.Priority  = (childnode.Attributes["Prioridade"] != null) ? Base.Utils.LeNoInt(childnode.Attributes["Prioridade"].Value) : 0;
			this.RotationColumn = (childnode.Attributes["ColunaRotacao"]!= null) ? childnode.Attributes["ColunaRotacao"].Value : "" ;
			this.LabelColumn = (childnode.Attributes["ColunaTexto"] != null) ? childnode.Attributes["ColunaTexto"].Value : "";
			this.ExpressaoRotulo = (childnode.Attributes["ExpressaoRotulo"] != null) ? childnode.Attributes["ExpressaoRotulo"].Value : "";
			this.CodigoScript = (childnode.Attributes["CodigoScript"] != null) ? childnode.Attributes["CodigoScript"].Value : "";
			this.ExpressaoActiva = (childnode.Attributes["ExpressaoActiva"] != null) ?  Base.Utils.LeNoBoolean(childnode.Attributes["ExpressaoActiva"].Value) : false;
			this.Style.CollisionDetection  = (childnode.Attributes["CollisionDetection"] != null) ? Base.Utils.LeNoBoolean(childnode.Attributes["CollisionDetection"].Value) : false;
			this.Activo  = (childnode.Attributes["Activo"] != null) ? Base.Utils.LeNoBoolean(childnode.Attributes["Activo"].Value) :false;
			// A background brush is always set here, from a CorFundo attribute if one exists. A
			// CorFundo child element, handled further down, replaces it.
			this.Style.BackColor = new SolidBrush(childnode.Attributes["CorFundo"] != null ? System.Drawing.Color.FromArgb(RenleVan.Base.Utils.LeNoInt(childnode.Attributes["CorFundo"].Value)) : System.Drawing.Color.Empty);
			this.Style.ForeColor = childnode.Attributes["Cor"] !=null ? System.Drawing.Color.FromArgb(RenleVan.Base.Utils.LeNoInt(childnode.Attributes["Cor"].Value)): System.Drawing.Color.Empty;
            // The buffer size is read into locals first and applied as a single SizeF further
            // down.
            float CollisionBufferW = childnode.Attributes["CollisionBufferW"] != null ? RenleVan.Base.Utils.LeNoInt(childnode.Attributes["CollisionBufferW"].Value) : 0;
            float CollisionBufferH = childnode.Attributes["CollisionBufferH"] != null ? RenleVan.Base.Utils.LeNoInt(childnode.Attributes["CollisionBufferH"].Value) : 0;
            this.MaxVisible = (childnode.Attributes["MaxRotuloVisible"] != null) ? RenleVan.Base.Utils.LeNoDouble(childnode.Attributes["MaxRotuloVisible"].Value) : 0;
            this.MinVisible = (childnode.Attributes["MinRotuloVisible"] != null) ? RenleVan.Base.Utils.LeNoDouble(childnode.Attributes["MinRotuloVisible"].Value) : 0;
            this.Style.CollisionBuffer = new System.Drawing.SizeF(CollisionBufferW, CollisionBufferH);
            XmlNode fonte = null, halo = null, cor = null, offset=null;
			// Only the four known child names are kept. If a name appears more than once, the last
			// one wins.
			foreach (XmlNode childnode2 in childnode)
			{
				
				switch(childnode2.Name)
				{
					case "Fonte":
						fonte = childnode2;
						break;
					case "Halo":
						halo= childnode2;
						break;
					case "CorFundo":
						cor = childnode2;
						break;
					case "Offset":
						offset =childnode2;
						break;
				}
			}
			if (fonte != null)
			{
				System.Drawing.Font f = VSUtils.CarregaFonte(fonte);
				// Copies the loaded font into a new Font object with the same style.
				this.Style.Font = new System.Drawing.Font(f, f.Style);
			}
			if (halo != null)
			{
				// A missing size gives a zero-width pen, and a missing colour gives Color.Empty.
				int  HaloTamanho = halo.Attributes["HaloTamanho"] != null ? RenleVan.Base.Utils.LeNoInt(halo.Attributes["HaloTamanho"].Value) : 0 ;
				System.Drawing.Color HaloCor = halo.Attributes["HaloCor"] !=null ? System.Drawing.Color.FromArgb(RenleVan.Base.Utils.LeNoInt(halo.Attributes["HaloCor"].Value)) : System.Drawing.Color.Empty;					        
				this.Style.Halo = new System.Drawing.Pen(HaloCor, HaloTamanho);
			}
			if (cor != null)
			{		
				Color corfundo = cor.Attributes["Cor"] != null ? System.Drawing.Color.FromArgb(RenleVan.Base.Utils.LeNoInt(cor.Attributes["Cor"].Value)) : System.Drawing.Color.Empty;
				this.Style.BackColor = new System.Drawing.SolidBrush(corfundo);				        
			}
			if (offset != null)
			{
				float offsetx = offset.Attributes["OffsetX"] != null ? RenleVan.Base.Utils.LeNoInt(offset.Attributes["OffsetX"].Value) : 0;
				float offsety = offset.Attributes["OffsetY"] != null ? RenleVan.Base.Utils.LeNoInt(offset.Attributes["OffsetY"].Value) : 0;
				this.Style.Offset = new System.Drawing.PointF(offsetx, offsety);
			}
			//Compilar orgigem dos scripts
			
			if (CodigoScript!= "" && this.ExpressaoActiva)
			{			
				CompilaScript();
			}
			}catch(Exception)
            {
                ok = false;
            }

            return ok;
		}

		#region IVSLayer Members

		/// <summary>
		/// The layer has no coordinate system of its own and always reports its parent's.
		/// </summary>
		public ICoordinateSystem CoordinateSystem
		{
			get
			{
				return ParentLayer.CoordinateSystem;
			}
		}

		#endregion

		#region ILayer Members

		/// <summary>
		/// Label layers draw nothing in the legend.
		/// </summary>
		public void DesenhaLegenda(Graphics g, int offsetx, int offsety, int altura, Font f)
        {
        }
		#endregion

		#region ITransformableLayer Members
		/// <summary>
		/// Gives the stricter of the two lower limits. For example, an own value of 0 and a parent
		/// value of 100 give 100.
		/// </summary>
		public override double MinVisible
		{
			get
			{
				if (ParentLayer == null)
					return _MinVisible;
				return Math.Max(_MinVisible, ParentLayer.MinVisible);
			}
			set
			{
				_MinVisible = value;

			}
		}
		/// <summary>
		/// Gives the stricter of the two upper limits. For example, an own value of 5000 and a
		/// parent value of double.MaxValue give 5000, so the effective range becomes 100 to 5000.
		/// </summary>
		public override double MaxVisible
		{
			get
			{
				if (ParentLayer == null)
					return _MaxVisible;
				return Math.Min(_MaxVisible, ParentLayer.MaxVisible);
			}
			set
			{
				_MaxVisible = value;

			}
		}

		#endregion
		private double _MinVisible;
		/// <summary>
		/// Starting at double.MaxValue means the layer's own limit never narrows the range until a
		/// value is set.
		/// </summary>
		private double _MaxVisible = double.MaxValue;
	}
}
