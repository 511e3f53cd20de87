using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Xml;
using SharpMap;
using SharpMap.CoordinateSystems;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Data;
using SharpMap.Geometries;
using SharpMap.Layers;
using SharpMap.Renderer.DefaultImage;
using RenleVan.Base;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Catalog (tile index) layer: a shapefile whose string column Location holds the path of a
    /// tile (raster or shapefile) for each index feature. It draws as a group of the tiles whose
    /// index features meet the view; a relative path is taken from the index file's folder. Tiles
    /// are opened the first time they are seen and kept.
    /// </summary>
    public class VSCatalogLayer : Layer, IVSGroupLayer, IGdiRasterLayer
    {
        public const string ColunaLocalizacao = "Location";

        private VSShapeFileLayerInfo _Info;
        private IVSProvider _Indice;
        private IApplicationUI _app;
        private IFrmMapa _mapa;
        // Mosaicos já abertos, pelo caminho completo; null quando o ficheiro não abriu.
        private Dictionary<string, Layer> _Mosaicos = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);
        private Collection<Layer> _Visiveis = new Collection<Layer>();

        public VSCatalogLayer()
        {
        }

        public VSCatalogLayer(string layerName, VSShapeFileLayerInfo info, IApplicationUI app)
        {
            LayerName = layerName;
            _Info = info;
            _app = app;
        }

        /// <summary>
        /// The index shapefile.
        /// </summary>
        public VSShapeFileLayerInfo LayerInfo
        {
            get { return _Info; }
        }

        /// <summary>
        /// The tiles drawn for the last view.
        /// </summary>
        public Collection<Layer> Layers
        {
            get { return _Visiveis; }
        }

        // The map's render thread and the UI thread both read the index.
        private IVSProvider Indice
        {
            get
            {
                lock (_Mosaicos)
                {
                    if (_Indice == null)
                        _Indice = _Info.CreateDataSource();
                    if (!_Indice.IsOpen)
                        _Indice.Open();
                    return _Indice;
                }
            }
        }

        #region Mosaicos

        /// <summary>
        /// Full path of a Location value: Windows separators are taken as the system's, and a path
        /// that is not rooted is taken from the index file's folder.
        /// </summary>
        private string CaminhoMosaico(string localizacao)
        {
            string caminho = localizacao.Trim();
            if (Path.DirectorySeparatorChar != '\\')
                caminho = caminho.Replace('\\', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(caminho))
                caminho = Path.Combine(Path.GetDirectoryName(_Info.FileName), caminho);
            return caminho;
        }

        /// <summary>
        /// The tile layer for a Location value, opened through LayerFactory on first use; null
        /// when no factory takes the file or it fails to open (not retried).
        /// </summary>
        private Layer GetMosaico(string localizacao)
        {
            string caminho = CaminhoMosaico(localizacao);
            Layer mosaico;
            if (_Mosaicos.TryGetValue(caminho, out mosaico))
                return mosaico;
            try
            {
                IVSLayer vl = File.Exists(caminho) ? LayerFactory.LayerFactory.GetLayerFromFile(caminho, _app) : null;
                if (vl != null)
                {
                    vl.AplicaPropriedades(_app, _mapa);
                    vl.Enabled = true;
                }
                mosaico = vl as Layer;
            }
            catch (Exception)
            {
                mosaico = null;
            }
            _Mosaicos[caminho] = mosaico;
            return mosaico;
        }

        /// <summary>
        /// Tiles of the index features that meet the box (in the index's coordinates), each once,
        /// in index order.
        /// </summary>
        public List<Layer> GetMosaicos(BoundingBox box)
        {
            List<Layer> res = new List<Layer>();
            FeatureDataSet ds = new FeatureDataSet();
            Indice.ExecuteIntersectionQuery(box, ds);
            if (ds.Tables.Count == 0 || !ds.Tables[0].Columns.Contains(ColunaLocalizacao))
                return res;
            FeatureDataTable tabela = ds.Tables[0];
            int col = tabela.Columns.IndexOf(ColunaLocalizacao);
            foreach (FeatureDataRow row in tabela.Rows)
            {
                if (row.IsNull(col))
                    continue;
                string localizacao = row[col].ToString();
                if (localizacao.Trim() == "")
                    continue;
                Layer mosaico = GetMosaico(localizacao);
                if (mosaico != null && !res.Contains(mosaico))
                    res.Add(mosaico);
            }
            return res;
        }

        #endregion

        #region IGdiRasterLayer Members

        /// <summary>
        /// Draws the tiles whose index features meet the view, with the catalog's transformation.
        /// </summary>
        public void DrawToGraphics(Map m, BoundingBox e, Graphics g, EventHandler layerPartialRendered)
        {
            BoundingBox caixa = e;
            if (CoordinateTransformationInverse != null)
                caixa = GeometryTransform.TransformBox(e, CoordinateTransformationInverse.MathTransform) ?? e;
            else if (CoordinateTransformation != null)
                caixa = GeometryTransform.TransformBox(e, CoordinateTransformation.MathTransform.Inverse()) ?? e;

            List<Layer> mosaicos = GetMosaicos(caixa);
            _Visiveis = new Collection<Layer>(mosaicos);
            foreach (Layer mosaico in mosaicos)
            {
                mosaico.CoordinateTransformation = CoordinateTransformation;
                mosaico.CoordinateTransformationInverse = CoordinateTransformationInverse;
                if (mosaico is IGdiRasterLayer)
                    ((IGdiRasterLayer)mosaico).DrawToGraphics(m, e, g, layerPartialRendered);
                else if (mosaico is IVectorLayer)
                    new DefaultVectorRenderer().RenderLayer(mosaico, m, g, null);
            }
        }

        #endregion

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

        public void AplicaPropriedades(IApplicationUI app, IFrmMapa mapa)
        {
            this.app = app;
            _mapa = mapa;
            foreach (Layer mosaico in _Mosaicos.Values)
            {
                if (mosaico is IVSLayer)
                    ((IVSLayer)mosaico).AplicaPropriedades(app, mapa);
            }
        }

        /// <summary>
        /// Element VSCatalogLayer with the layer's settings and the index shapefile's LayerInfo
        /// inside it.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("VSCatalogLayer");
            wr.WriteAttributeString("Nome", LayerName);
            wr.WriteAttributeString("Enabled", "" + Enabled);
            wr.WriteAttributeString("MinVisible", "" + MinVisible);
            wr.WriteAttributeString("MaxVisible", "" + MaxVisible);
            _Info.GravaProjecto(wr, null);
            wr.WriteEndElement();
        }

        /// <summary>
        /// The index is found again through its LayerInfo (which asks for a file that moved); the
        /// load fails when it is missing or cannot be found.
        /// </summary>
        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            bool res = true;
            try
            {
                this.app = app;
                XmlNode linode = null;
                foreach (XmlNode node in childnode.ChildNodes)
                {
                    if (node.Name == "LayerInfo")
                        linode = node;
                }
                if (linode == null)
                    return false;
                VSShapeFileLayerInfo info = new VSShapeFileLayerInfo();
                if (!info.CarregaProjecto(linode, app))
                    return false;
                info.IsCatalogo = true;
                _Info = info;
                _Indice = null;
                _Mosaicos.Clear();
                _Visiveis = new Collection<Layer>();

                LayerName = childnode.Attributes["Nome"] != null ? childnode.Attributes["Nome"].Value : info.LayerName;
                Enabled = childnode.Attributes["Enabled"] != null ? Utils.LeNoBoolean(childnode.Attributes["Enabled"].Value) : false;
                if (childnode.Attributes["MinVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value) > 0)
                    MinVisible = Utils.LeNoDouble(childnode.Attributes["MinVisible"].Value);
                if (childnode.Attributes["MaxVisible"] != null && Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value) > 0)
                    MaxVisible = Utils.LeNoDouble(childnode.Attributes["MaxVisible"].Value);
            }
            catch (Exception exc)
            {
                res = false;
                FrmException.Show("Erro ao carregar VSCatalogLayer", exc);
            }
            return res;
        }

        /// <summary>
        /// The index shapefile's coordinate system (its .prj); the tiles are taken to share it.
        /// </summary>
        public ICoordinateSystem CoordinateSystem
        {
            get { return Indice.CoordinateSystem; }
        }

        public string Caminho
        {
            get { return _Info.FileName; }
        }

        /// <summary>
        /// The name beside a small grid standing for the tiles.
        /// </summary>
        public void DesenhaLegenda(Graphics g, int offsetx, int offsety, int altura, Font f)
        {
            using (Pen p = new Pen(Color.Black))
            using (SolidBrush texto = new SolidBrush(Color.Black))
            {
                g.DrawRectangle(p, offsetx, offsety, 15, altura);
                g.DrawLine(p, offsetx + 7, offsety, offsetx + 7, offsety + altura);
                g.DrawLine(p, offsetx, offsety + altura / 2, offsetx + 15, offsety + altura / 2);
                g.DrawString(LayerName, f, texto, new PointF(offsetx + 15 + 5, offsety));
            }
        }

        #endregion

        /// <summary>
        /// Extent of the index, in map coordinates when a transformation is set.
        /// </summary>
        public override BoundingBox Envelope
        {
            get
            {
                BoundingBox box = Indice.GetExtents();
                if (box != null && CoordinateTransformation != null)
                    box = GeometryTransform.TransformBox(box, CoordinateTransformation.MathTransform) ?? box;
                return box;
            }
        }

        public override object Clone()
        {
            VSCatalogLayer c = new VSCatalogLayer(LayerName, _Info, _app);
            c.Enabled = Enabled;
            c.MinVisible = MinVisible;
            c.MaxVisible = MaxVisible;
            c.CoordinateTransformation = CoordinateTransformation;
            c.CoordinateTransformationInverse = CoordinateTransformationInverse;
            c._mapa = _mapa;
            return c;
        }
    }
}
