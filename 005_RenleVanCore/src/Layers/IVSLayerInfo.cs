/*
 * Layer source description, saved to and read from project XML, that builds its IVSProvider
 * through CreateDataSource.
 */
using System.Xml;

namespace RenleVan.Core.Layers
{
    public interface IVSLayerInfo
    {
        string PathBD { get; }      // Para DataBases
        string LayerName { get; }   // Para DataBases
        void GravaProjecto(XmlWriter wr, IVSVectorLayer layer);
        bool CarregaProjecto(XmlNode childnode, IApplicationUI app);
        IVSProvider CreateDataSource();
    }
}
