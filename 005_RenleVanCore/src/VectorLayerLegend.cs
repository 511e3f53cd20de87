using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using OSGeo.OGR;
using RenleVan.Core.Layers;
using SharpMap.Layers;

namespace RenleVan.Core
{
    /// <summary>
    /// Simbologia de uma layer vectorial: a lista de legendas (Legends; a primeira é a que se
    /// desenha no TOC e se aplica ao mapa). Iniciar cria a legenda por omissão conforme o tipo de
    /// geometria, AplicaPropriedades passa-a para os estilos da layer, e o projecto guarda-a no
    /// elemento VectorLayerLegend.
    /// </summary>
    public class VectorLayerLegend
    {
        private enum TipoSimbolo
        {
            Poligono,
            Linha,
            Ponto
        }

        /// <summary>
        /// Fundos dos polígonos, tons claros; cada layer nova leva a cor seguinte.
        /// </summary>
        private static readonly Color[] CoresPoligono = new Color[]
        {
            Color.FromArgb(190, 210, 255), Color.FromArgb(255, 230, 170), Color.FromArgb(200, 235, 190),
            Color.FromArgb(240, 200, 220), Color.FromArgb(220, 210, 240), Color.FromArgb(255, 210, 180),
            Color.FromArgb(200, 235, 235), Color.FromArgb(235, 235, 200)
        };

        /// <summary>
        /// Cores das linhas e dos pontos, tons vivos.
        /// </summary>
        private static readonly Color[] CoresLinha = new Color[]
        {
            Color.FromArgb(31, 119, 180), Color.FromArgb(214, 39, 40), Color.FromArgb(44, 160, 44),
            Color.FromArgb(148, 103, 189), Color.FromArgb(255, 127, 14), Color.FromArgb(140, 86, 75),
            Color.FromArgb(227, 119, 194), Color.FromArgb(23, 190, 207)
        };

        private static int proximaCor = 0;

        private List<Legend> _Legends = new List<Legend>();
        private IVSVectorLayer _lyr = null;

        public VectorLayerLegend()
        {
        }

        public List<Legend> Legends
        {
            get { return _Legends; }
        }

        /// <summary>
        /// Liga a legenda à layer. Se ainda não há legenda, cria a de omissão para o tipo de
        /// geometria da layer (a simbologia existente é mantida quando a layer é reiniciada), e
        /// aplica-a aos estilos da layer.
        /// </summary>
        public void Iniciar(IVSVectorLayer lyr)
        {
            _lyr = lyr;
            if (_Legends.Count == 0)
                _Legends.Add(CriaLegendaOmissao(lyr));
            foreach (Legend leg in _Legends)
                leg.vslyr = lyr;
            AplicaPropriedades(lyr);
        }

        /// <summary>
        /// Passa a primeira legenda para a layer: o Style (fundo, margem, linha, símbolo dos
        /// pontos) e um tema que dá a cada feature o estilo da sua classe e às seleccionadas o da
        /// selecção.
        /// </summary>
        public void AplicaPropriedades(IVSVectorLayer lyr)
        {
            if (lyr == null)
                lyr = _lyr;
            else
                _lyr = lyr;
            VectorLayer vl = lyr as VectorLayer;
            if (vl == null)
                return;
            if (_Legends.Count == 0)
                _Legends.Add(CriaLegendaOmissao(lyr));

            Legend leg = _Legends[0];
            leg.vslyr = lyr;
            // As linhas não levam contorno: o contorno seria desenhado por baixo delas.
            LegendTheme tema = new LegendTheme(lyr, leg, Tipo(lyr) != TipoSimbolo.Linha);
            vl.Style = tema.EstiloBase;
            vl.Theme = tema;
        }

        /// <summary>
        /// Escreve &lt;VectorLayerLegend&gt; com um &lt;Legend&gt; por legenda.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("VectorLayerLegend");
            foreach (Legend leg in _Legends)
                leg.GravaProjecto(wr);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Lê o elemento VectorLayerLegend. Sem elemento (ou sem Legend dentro) fica a legenda
        /// actual. A aplicação à layer fica para o AplicaPropriedades seguinte.
        /// </summary>
        public void CarregaProjecto(XmlNode no)
        {
            if (no == null)
                return;
            List<XmlNode> nos = new List<XmlNode>();
            foreach (XmlNode filho in no.ChildNodes)
            {
                if (filho.Name == "Legend")
                    nos.Add(filho);
            }
            if (nos.Count == 0)
                return;

            for (int i = 0; i < nos.Count; i++)
            {
                // As legendas que já existem são reaproveitadas, ficando com as cores por omissão
                // onde o projecto não diz nada.
                if (i >= _Legends.Count)
                    _Legends.Add(new Legend(_lyr));
                _Legends[i].CarregaProjecto(nos[i]);
            }
            if (_Legends.Count > nos.Count)
                _Legends.RemoveRange(nos.Count, _Legends.Count - nos.Count);
        }

        private static TipoSimbolo Tipo(IVSVectorLayer lyr)
        {
            wkbGeometryType tipo = wkbGeometryType.wkbUnknown;
            try
            {
                if (lyr != null && lyr.DataSourceVS != null)
                    tipo = lyr.DataSourceVS.TipoGeometria;
            }
            catch (Exception)
            {
                // Um provider que não sabe o tipo é tratado como polígonos, como na legenda do TOC.
            }
            switch (tipo)
            {
                case wkbGeometryType.wkbLineString:
                case wkbGeometryType.wkbLineString25D:
                case wkbGeometryType.wkbMultiLineString:
                case wkbGeometryType.wkbMultiLineString25D:
                    return TipoSimbolo.Linha;
                case wkbGeometryType.wkbPoint:
                case wkbGeometryType.wkbPoint25D:
                case wkbGeometryType.wkbMultiPoint:
                case wkbGeometryType.wkbMultiPoint25D:
                    return TipoSimbolo.Ponto;
                default:
                    return TipoSimbolo.Poligono;
            }
        }

        /// <summary>
        /// Polígonos: fundo claro com margem do mesmo tom escurecido. Linhas: cor viva (BackColor)
        /// com moldura cinzenta na legenda. Pontos: cor viva com margem preta.
        /// </summary>
        private static Legend CriaLegendaOmissao(IVSVectorLayer lyr)
        {
            Legend leg = new Legend(lyr);
            int i = proximaCor++ % CoresPoligono.Length;
            switch (Tipo(lyr))
            {
                case TipoSimbolo.Linha:
                    leg.BackColor = CoresLinha[i];
                    leg.LineColor = Color.DimGray;
                    break;
                case TipoSimbolo.Ponto:
                    leg.BackColor = CoresLinha[i];
                    leg.LineColor = Color.Black;
                    break;
                default:
                    Color c = CoresPoligono[i];
                    leg.BackColor = c;
                    leg.LineColor = Color.FromArgb(c.R / 2, c.G / 2, c.B / 2);
                    break;
            }
            return leg;
        }
    }
}
