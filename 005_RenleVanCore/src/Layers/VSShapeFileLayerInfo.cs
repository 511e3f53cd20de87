/*
 * Describes a layer stored in a shapefile, identified only by its file path and a catalogue flag.
 * It builds a provider to read the file and derives the layer name and folder from the path. It
 * builds an explorer row by briefly opening that provider to read columns, extents, geometry type
 * and projection. It saves itself as a LayerInfo XML element and restores from one, asking the
 * user for a new path when the saved file no longer exists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using SharpMap.CoordinateSystems;
using System.IO;
using RenleVan.Base;

namespace RenleVan.Core.Layers
{
    public class VSShapeFileLayerInfo : IVSLayerInfo2, IVSLayerInfoExplorer
    {
        public String FileName;
        public bool IsCatalogo;
        
        public static bool UtilizaV2 = true;

        public void Init(String schema, String layerName, String pkColumnName, String geometryColumnName, int SRID) {}

        public VSShapeFileLayerInfo() { }

        public VSShapeFileLayerInfo(String FileName) : this(FileName, false) {  }

        public VSShapeFileLayerInfo(String FileName, bool IsCatalogo) {
            this.FileName = FileName;
            this.IsCatalogo = IsCatalogo;
        }

        #region IVSLayerInfo Members

        /// <summary>
        /// A new provider is built on every call. The caller must open and close it, as
        /// GetExplorerItem does.
        /// </summary>
        public IVSProvider CreateDataSource() {
            /* Crio um provider a partir do nome do ficheiro */
            if (VSShapeFileLayerInfo.UtilizaV2)
            {
                return new VSShapeFileProvider3(FileName, this);
            }
            else
            {
                return new VSShapeFileProvider3(FileName, this);
            }
        }

        public VSCatalogLayer GetCatalogLayer(IApplicationUI app) {
            return new VSCatalogLayer(LayerName, this, app);
        }

        /// <summary>
        /// For FileName "dados/rios.shp" this gives "dados", and LayerName gives "rios".
        /// </summary>
        public String PathBD {
            get {
                return Path.GetDirectoryName(FileName);
            }
        }

        public String LayerName {
            get {
                return Path.GetFileNameWithoutExtension(FileName);
            }
        }

        /// <summary>
        /// Opens a provider and returns a list row that carries this instance in Tag. It may also
        /// switch IsCatalogo on, but never off.
        /// </summary>
        public ListViewItem GetExplorerItem(IApplicationUI app) {

            IVSProvider prov = this.CreateDataSource();
            prov.Open();

            DataTable tableInicial = prov.GetNewTable();

            // A string column whose name matches the catalogue location column, ignoring case,
            // marks this layer as a catalogue.
            foreach (DataColumn dc in tableInicial.Columns) {
                if (dc.DataType == typeof(String) && dc.ColumnName.Equals(VSCatalogLayer.ColunaLocalizacao, StringComparison.CurrentCultureIgnoreCase)) {
                    this.IsCatalogo = true;
                    break;
                }
            }

            String ext = "";
            String geotype = "";
            String proj = "";

            // If reading the extents or the geometry type fails, the rest of the row stays blank.
            // The provider is still closed in finally.
            try {
                SharpMap.Geometries.BoundingBox bbox = prov.GetExtents();
                // Shows left:bottom right:top with two decimals in the current culture, e.g.
                // "10.50:3.00 20.00:8.25".
                ext = String.Format("{0:F}:{1:F} {2:F}:{3:F}", bbox.Left, bbox.Bottom, bbox.Right, bbox.Top);
                geotype = prov.TipoGeometria.ToString();
                // Strips the enum prefix, so wkbPolygon is shown as Polygon.
                geotype = geotype.Replace("wkb", "");
                try {
                    proj = prov.CoordinateSystem.Name;
                }
                catch (Exception) {
                    // A missing coordinate system only replaces the projection text; the extents
                    // and geometry type already read are kept.
                    proj = "Não definido";
                }

            }
            catch (Exception) { }
            finally {
                prov.Close();
            }

            // Column order is name, geometry type, extent, projection.
            String[] items = new String[] { LayerName, geotype, ext, proj };
            ListViewItem item = new ListViewItem(items);
            item.Tag = this;

            return item;
        }

        /// <summary>
        /// Writes the attributes that CarregaProjecto reads back: the type name, the catalogue flag
        /// and the path.
        /// </summary>
        public void GravaProjecto(XmlWriter wr, IVSVectorLayer layer) {
            wr.WriteStartElement("LayerInfo"); // Começo do Layer
            wr.WriteAttributeString("Tipo", this.GetType().FullName);
            wr.WriteAttributeString("IsCatalogo", this.IsCatalogo.ToString());
            wr.WriteAttributeString("Filename", FileName);
            wr.WriteEndElement(); // Fim do Layer
        }

        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app) {
            // A missing IsCatalogo attribute means false. Filename has no such default, so its
            // absence makes the next line throw.
            IsCatalogo = (childnode.Attributes["IsCatalogo"] != null) ? RenleVan.Base.Utils.LeNoBoolean(childnode.Attributes["IsCatalogo"].Value) : false;
            FileName = childnode.Attributes["Filename"].Value;
            bool ok = true;

            // In web mode no dialog is shown, so ok stays true and the missing path is kept.
            if (!File.Exists(FileName)) {
                app.MostraMensagem("O ficheiro:" + FileName + " definido no projecto não foi encontrado.\n" +
                          "Introduza a localização actual do ficheiro.");
                if (!RenleVan.Base.VSUtils.ModoWEB)
                {
                    OpenFileDialog openFileDialog1 = new OpenFileDialog();
                    openFileDialog1.AddExtension = true;
                    openFileDialog1.DefaultExt = "shp";
                    openFileDialog1.FileName = Path.GetFileName(FileName);
                    openFileDialog1.Filter = "Ficheiros Shape (*.shp) | *.shp";


                    // Cancelling the dialog returns false and leaves the old path in FileName.
                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        FileName = openFileDialog1.FileName;
                        ok = true;
                    }
                    else
                    {
                        ok = false;
                    }
                }
            }

            return ok;
        }

        #endregion

        #region IVSLayerInfo2 Members

        public List<IVSLayerInfo2> Listar() {
            throw new NotImplementedException();
        }

        public String TableSchema {
            get { return "";}
        }

        public String TableName {
            get { return this.LayerName; }
        }

        public String PkColumnName {
            get { return ""; }
        }

        public String GeometryColumnName {
            get { return ""; }
        }

        /// <summary>
        /// -1 is returned because the SRID is not taken from the file.
        /// </summary>
        public int SRID {
            get { return -1; }
        }

        #endregion

        #region IVSLayerInfo2 Members

        public string Caminho
        {
            get { return FileName; }
        }

        /// <summary>
        /// The setter discards its value, so this always mirrors FileName.
        /// </summary>
        public string ConnectionString
        {
            get { return FileName; }
            set {  }
        }

        #endregion
    }
}
