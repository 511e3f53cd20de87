/*
 * Program layer on top of SharpMap's ILayer: bound to an application and map through
 * AplicaPropriedades, written to and read from project XML, and able to draw its own legend at a
 * given offset and height.
 */
using SharpMap.Layers;
using System.Xml;
using System.Drawing;
using SharpMap.CoordinateSystems;

namespace RenleVan.Core.Layers
{
    public interface IVSLayer : ILayer, ITransformableLayer
    {
        IApplicationUI app{ get; }
        IFrmMapa Mapa { get; }
        
        void AplicaPropriedades(IApplicationUI app, IFrmMapa mapa);
        void GravaProjecto(System.Xml.XmlWriter wr);
        bool CarregaProjecto(System.Xml.XmlNode childnode, IApplicationUI app);
        ICoordinateSystem CoordinateSystem { get; }
        string Caminho { get;}
        void DesenhaLegenda(Graphics g, int offsetx, int offsety, int altura,Font f);
    }
}
