using System;
using System.Globalization;
using System.Xml;
using SharpMap.Geometries;

namespace RenleVan.Core
{
    /// <summary>
    /// Marcador de um mapa: um nome, o centro da vista e o zoom (largura da vista em unidades do
    /// mapa). Gravado no projecto como elemento BookMark dentro do FrmMapa.
    /// </summary>
    public class Bookmark
    {
        public Point ponto;
        public double zoom;
        public string nome = "";

        public Bookmark()
        {
            ponto = new Point();
        }

        public Bookmark(Point pt, string nome, double zoom)
        {
            this.ponto = pt;
            this.nome = nome;
            this.zoom = zoom;
        }

        /// <summary>
        /// O nome, que é o que as listas mostram.
        /// </summary>
        public override string ToString()
        {
            return nome;
        }

        /// <summary>
        /// Escreve &lt;BookMark Nome X Y Zoom/&gt; com os números em formato invariante.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("BookMark");
            wr.WriteAttributeString("Nome", nome);
            wr.WriteAttributeString("X", ponto.X.ToString("R", CultureInfo.InvariantCulture));
            wr.WriteAttributeString("Y", ponto.Y.ToString("R", CultureInfo.InvariantCulture));
            wr.WriteAttributeString("Zoom", zoom.ToString("R", CultureInfo.InvariantCulture));
            wr.WriteEndElement();
        }

        /// <summary>
        /// Lê um elemento BookMark; atributos em falta ficam com nome vazio e zero.
        /// </summary>
        public void CarregaProjecto(XmlNode no)
        {
            nome = no.Attributes["Nome"] != null ? no.Attributes["Nome"].Value : "";
            ponto = new Point(LeNumero(no, "X"), LeNumero(no, "Y"));
            zoom = LeNumero(no, "Zoom");
        }

        private static double LeNumero(XmlNode no, string atributo)
        {
            double v;
            if (no.Attributes[atributo] != null
                && double.TryParse(no.Attributes[atributo].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return v;
            return 0;
        }
    }
}
