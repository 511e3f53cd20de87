/*
 * Represents one CAD layer as a file path plus a CAD subtype, and lets that pair be written to and
 * read back from an XML project element. CreateDataSource turns the pair into a VSCADProvider.
 * GetExplorerItem uses that provider to fill a list-view row: it opens the provider, reads the
 * extent, geometry type and coordinate system name, and closes it again. Both fields are null or
 * default after the parameterless constructor until CarregaProjecto fills them in.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace RenleVan.Core.Layers.CAD
{
    public class VSCADLayerInfo : IVSLayerInfo, IVSLayerInfoExplorer
    {
        string FileName;
        CADSubType SubType;

        public VSCADLayerInfo()
        {
            
        }

        public VSCADLayerInfo(string FileName, CADSubType SubType)
        {
            this.FileName = FileName;
            this.SubType = SubType;
        }

        #region IVSLayerInfo Members

        public string PathBD
        {
            get { return FileName; }
        }

        public string LayerName
        {
            // The name ends in a "#" and the enum member's name, so "C:\maps\site.dxf" with Line
            // gives "site.dxf#Line".
            get { return System.IO.Path.GetFileName(FileName) + "#" + SubType; }
        }

        #endregion

        #region IVSProject Members

        
       

        public void GravaProjecto(XmlWriter wr, IVSVectorLayer layer)
        {
            wr.WriteStartElement("LayerInfo");
            wr.WriteAttributeString("Tipo", GetType().FullName);
            wr.WriteAttributeString("FileName", FileName);
            wr.WriteAttributeString("SubType", SubType.ToString());
            wr.WriteEndElement();
        }

        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            // Reads the attributes that GravaProjecto writes. A missing attribute makes the
            // indexer return null, and dereferencing it throws. Enum.Parse throws on a SubType
            // name it does not know. When parsing succeeds, the method returns true.
            FileName = childnode.Attributes["FileName"].Value;
            SubType = (CADSubType)Enum.Parse(typeof(CADSubType), childnode.Attributes["SubType"].Value);

            return true;
        }

        #endregion

        #region IVSLayerInfo Members


        public IVSProvider CreateDataSource()
        {
            return new VSCADProvider(FileName, SubType, this);
        }

        #endregion

        #region IVSLayerInfoListView Members

        public ListViewItem GetExplorerItem(IApplicationUI app)
        {
            IVSProvider prov = CreateDataSource();

            // Open is called outside the try, so if it throws, Close is skipped and the exception
            // reaches the caller.
            prov.Open();

            string ext = "";
            string geotype = "";
            string proj = "";
            try
            {
                SharpMap.Geometries.BoundingBox bbox = prov.GetExtents();
              // F prints two decimals in the current culture, so a Left of 10.5 shows as "10.50".
              ext=  string.Format("{0:F}:{1:F} {2:F}:{3:F}", bbox.Left, bbox.Bottom, bbox.Right, bbox.Top);
                geotype = prov.TipoGeometria.ToString();
                // Removes the "wkb" text from the enum name, so a value printed as "wkbPolygon" is
                // shown as "Polygon".
                geotype = geotype.Replace("wkb", "");
                try
                {
                    proj = prov.CoordinateSystem.Name;
                }
                catch (Exception)
                {
                    // A failure while reading the coordinate system only replaces the projection
                    // column with fallback text. The extent and geometry type already read are
                    // kept.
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

            // If the outer catch swallowed an error, any column not yet reached stays an empty
            // string. Tag points back to this layer info so the row can be mapped back to it.
            string[] subitems = new string[] { LayerName, geotype, ext, proj };
            ListViewItem result = new ListViewItem(subitems);
            result.Tag = this;
            return result;
        }

        #endregion
    }
}
