using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Describes one named layer of an OGR data source (a feature class of a file geodatabase,
    /// for instance); the provider it creates reads that layer through OGR.
    /// </summary>
    public class VSOgrLayerInfo : IVSLayerInfo, IVSLayerInfoExplorer
    {
        string FileName;
        string CaminhoBD;
        string OgrLayerName;

        public VSOgrLayerInfo()
        {

        }

        /// <summary>
        /// FileName is what OGR opens; PathBD is the database path reported for the layer (the
        /// geodatabase factory passes the same path for both); ogrLayerName names the layer.
        /// </summary>
        public VSOgrLayerInfo(string FileName, string PathBD, string ogrLayerName)
        {
            this.FileName = FileName;
            this.CaminhoBD = PathBD;
            this.OgrLayerName = ogrLayerName;
        }

        #region IVSLayerInfo Members

        public string PathBD
        {
            get { return string.IsNullOrEmpty(CaminhoBD) ? FileName : CaminhoBD; }
        }

        public string LayerName
        {
            get { return OgrLayerName; }
        }

        public void GravaProjecto(XmlWriter wr, IVSVectorLayer layer)
        {
            wr.WriteStartElement("LayerInfo");
            // The type name lets project loading create this class again.
            wr.WriteAttributeString("Tipo", GetType().FullName);
            wr.WriteAttributeString("FileName", FileName);
            wr.WriteAttributeString("PathBD", PathBD);
            wr.WriteAttributeString("OgrLayerName", OgrLayerName);
            wr.WriteEndElement();
        }

        /// <summary>
        /// FileName and OgrLayerName are required. A data source that is no longer there makes
        /// the load fail, with a message to the user.
        /// </summary>
        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            FileName = childnode.Attributes["FileName"].Value;
            OgrLayerName = childnode.Attributes["OgrLayerName"].Value;
            CaminhoBD = childnode.Attributes["PathBD"] != null ? childnode.Attributes["PathBD"].Value : FileName;

            // Uma geodatabase é uma pasta; os outros formatos são ficheiros.
            if (!File.Exists(FileName) && !Directory.Exists(FileName))
            {
                if (app != null)
                    app.MostraMensagem("O ficheiro:" + FileName + " definido no projecto não foi encontrado.");
                return false;
            }
            return true;
        }

        public IVSProvider CreateDataSource()
        {
            return new VSOgrProvider(FileName, OgrLayerName, this);
        }

        #endregion

        #region IVSLayerInfoExplorer Members

        public ListViewItem GetExplorerItem(IApplicationUI app)
        {
            IVSProvider prov = CreateDataSource();
            prov.Open();

            string ext = "";
            string geotype = "";
            string proj = "";
            try
            {
                SharpMap.Geometries.BoundingBox bbox = prov.GetExtents();
                ext = string.Format("{0:F}:{1:F} {2:F}:{3:F}", bbox.Left, bbox.Bottom, bbox.Right, bbox.Top);
                // "wkbPolygon" shows as "Polygon".
                geotype = prov.TipoGeometria.ToString().Replace("wkb", "");
                try
                {
                    proj = prov.CoordinateSystem.Name;
                }
                catch (Exception)
                {
                    proj = "Não definido";
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                prov.Close();
            }

            // Same columns as the other explorer rows: name, geometry, extent, projection.
            ListViewItem result = new ListViewItem(new string[] { LayerName, geotype, ext, proj });
            result.Tag = this;
            return result;
        }

        #endregion
    }
}
