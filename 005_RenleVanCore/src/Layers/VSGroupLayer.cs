using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using SharpMap.CoordinateSystems;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Layers;
using RenleVan.Base;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// A group of layers shown as one row of the table of contents and drawn in the order of
    /// Layers. Visibility, scale limits and the map transformation set on the group apply to its
    /// members.
    /// </summary>
    public class VSGroupLayer : LayerGroup, IVSGroupLayer
    {
        private IApplicationUI _app;
        private IFrmMapa _mapa;

        public VSGroupLayer(string layername, IApplicationUI app)
            : base(layername)
        {
            _app = app;
        }

        #region IVSLayer Members

        public IApplicationUI app
        {
            get { return _app; }
            set { _app = value; }
        }

        public IFrmMapa Mapa
        {
            get { return _mapa; }
        }

        /// <summary>
        /// Binds the group and every member that is an IVSLayer.
        /// </summary>
        public void AplicaPropriedades(IApplicationUI app, IFrmMapa mapa)
        {
            this.app = app;
            _mapa = mapa;
            foreach (Layer l in Layers)
            {
                if (l is IVSLayer)
                    ((IVSLayer)l).AplicaPropriedades(app, mapa);
            }
        }

        /// <summary>
        /// Element VSGroupLayer with the group's settings and, inside it, each member's own
        /// element, in drawing order.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("VSGroupLayer");
            wr.WriteAttributeString("Nome", LayerName);
            wr.WriteAttributeString("Enabled", "" + Enabled);
            wr.WriteAttributeString("MinVisible", "" + MinVisible);
            wr.WriteAttributeString("MaxVisible", "" + MaxVisible);
            foreach (Layer l in Layers)
            {
                if (l is IVSLayer)
                    ((IVSLayer)l).GravaProjecto(wr);
            }
            wr.WriteEndElement();
        }

        /// <summary>
        /// Reads the group's settings and rebuilds its members from their elements. A member that
        /// fails to load is left out and makes the result false.
        /// </summary>
        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            bool res = true;
            try
            {
                this.app = app;
                if (childnode.Attributes["Nome"] != null)
                    LayerName = childnode.Attributes["Nome"].Value;
                // Same rules as the raster layer: a missing Enabled disables the group, missing
                // or non-positive limits keep the defaults.
                Enabled = childnode.Attributes["Enabled"] != null ? Utils.LeNoBoolean(childnode.Attributes["Enabled"].Value) : false;
                if (childnode.Attributes["MinVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value) > 0)
                    MinVisible = Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value);
                if (childnode.Attributes["MaxVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value) > 0)
                    MaxVisible = Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value);

                Layers.Clear();
                foreach (XmlNode node in childnode.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element)
                        continue;
                    Layer membro = CarregaMembro(node, app);
                    if (membro != null)
                        Layers.Add(membro);
                    else
                        res = false;
                }
            }
            catch (Exception exc)
            {
                res = false;
                FrmException.Show("Erro ao carregar VSGroupLayer", exc);
            }
            return res;
        }

        /// <summary>
        /// The member elements LayerFactory.CarregaProjecto knows, loaded the same way but kept
        /// out of the table of contents. Null when the element is unknown or fails to load.
        /// </summary>
        internal static Layer CarregaMembro(XmlNode node, IApplicationUI app)
        {
            IVSLayer layer = null;
            if (node.Name == "VSVectorLayer")
            {
                IVSVectorLayer vl = LayerFactory.LayerFactory.CreateVSVectorLayer("", app);
                if (vl.CarregaProjecto(node, app))
                    layer = vl;
            }
            else if (node.Name == "RasterVSLayer")
            {
                layer = LayerFactory.LayerFactory.CarregaProjectoRaster(node, app);
            }
            else if (node.Name == "VSGroupLayer")
            {
                layer = LayerFactory.LayerFactory.CreateGroupLayer("", app);
                layer.CarregaProjecto(node, app);
            }
            else if (node.Name == "VSCatalogLayer")
            {
                layer = new VSCatalogLayer();
                if (!layer.CarregaProjecto(node, app))
                    layer = null;
            }
            return layer as Layer;
        }

        /// <summary>
        /// The coordinate system of the first member that has one.
        /// </summary>
        public ICoordinateSystem CoordinateSystem
        {
            get
            {
                foreach (Layer l in Layers)
                {
                    if (l is IVSLayer && ((IVSLayer)l).CoordinateSystem != null)
                        return ((IVSLayer)l).CoordinateSystem;
                }
                return null;
            }
        }

        /// <summary>
        /// The members' paths (those that have one), separated by ';'.
        /// </summary>
        public string Caminho
        {
            get
            {
                List<string> caminhos = new List<string>();
                foreach (Layer l in Layers)
                {
                    if (l is IVSLayer && !string.IsNullOrEmpty(((IVSLayer)l).Caminho))
                        caminhos.Add(((IVSLayer)l).Caminho);
                }
                return string.Join(";", caminhos.ToArray());
            }
        }

        /// <summary>
        /// The group's name beside a folder mark, then each member's legend indented below it,
        /// one row of height altura + 5 per member.
        /// </summary>
        public void DesenhaLegenda(Graphics g, int offsetx, int offsety, int altura, Font f)
        {
            using (Pen p = new Pen(Color.Black))
            using (SolidBrush fundo = new SolidBrush(Color.Khaki))
            using (SolidBrush texto = new SolidBrush(Color.Black))
            {
                Rectangle pasta = new Rectangle(offsetx, offsety + altura / 4, 15, altura - altura / 4);
                g.FillRectangle(fundo, pasta);
                g.DrawRectangle(p, pasta);
                g.DrawString(LayerName, f, texto, new PointF(offsetx + 15 + 5, offsety));
            }
            int y = offsety;
            foreach (Layer l in Layers)
            {
                if (l is IVSLayer)
                {
                    y += altura + 5;
                    ((IVSLayer)l).DesenhaLegenda(g, offsetx + 10, y, altura, f);
                }
            }
        }

        #endregion

        #region ITransformableLayer Members

        /// <summary>
        /// The group's transformation goes from the group's system to the map's. Members in
        /// another system get their own transformation to the same map system.
        /// </summary>
        public override ICoordinateTransformation CoordinateTransformation
        {
            get { return base.CoordinateTransformation; }
            set
            {
                base.CoordinateTransformation = value;
                foreach (Layer l in Layers)
                    l.CoordinateTransformation = value == null ? null : TransformacaoMembro(l, value.SourceCS, value.TargetCS, value, true);
            }
        }

        /// <summary>
        /// From the map's system to the group's; members get the inverse matching their own.
        /// </summary>
        public override ICoordinateTransformation CoordinateTransformationInverse
        {
            get { return base.CoordinateTransformationInverse; }
            set
            {
                base.CoordinateTransformationInverse = value;
                foreach (Layer l in Layers)
                    l.CoordinateTransformationInverse = value == null ? null : TransformacaoMembro(l, value.TargetCS, value.SourceCS, value, false);
            }
        }

        /// <summary>
        /// csGrupo is the group's side of the transformation t and csMapa the map's side. A member
        /// without a system, or in the group's, shares t; another gets its own, built between its
        /// system and the map's.
        /// </summary>
        private static ICoordinateTransformation TransformacaoMembro(Layer l, ICoordinateSystem csGrupo, ICoordinateSystem csMapa, ICoordinateTransformation t, bool directa)
        {
            IVSLayer vl = l as IVSLayer;
            ICoordinateSystem csMembro = vl != null ? vl.CoordinateSystem : null;
            if (csMembro == null || csGrupo == null || csMapa == null || UtilsGeo.CoordinateSystemsEqual(csMembro, csGrupo))
                return t;
            CoordinateTransformationFactory fac = new CoordinateTransformationFactory();
            return directa ? fac.CreateFromCoordinateSystems(csMembro, csMapa) : fac.CreateFromCoordinateSystems(csMapa, csMembro);
        }

        #endregion

        /// <summary>
        /// A new group with the same settings and clones of the members.
        /// </summary>
        public override object Clone()
        {
            VSGroupLayer g = new VSGroupLayer(LayerName, _app);
            g.Enabled = Enabled;
            g.MinVisible = MinVisible;
            g.MaxVisible = MaxVisible;
            foreach (Layer l in Layers)
                g.Layers.Add((Layer)l.Clone());
            g.CoordinateTransformation = CoordinateTransformation;
            g.CoordinateTransformationInverse = CoordinateTransformationInverse;
            g._mapa = _mapa;
            return g;
        }
    }
}
