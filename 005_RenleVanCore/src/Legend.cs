using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml;
using RenleVan.Base;
using RenleVan.Core.Layers;
using SharpMap.Styles;

namespace RenleVan.Core
{
    /// <summary>
    /// Simbologia de uma layer vectorial: cor de fundo (BackColor: preenchimento dos polígonos, cor
    /// das linhas e dos pontos), cor da margem (LineColor), imagem opcional (ImagePath: textura dos
    /// polígonos, símbolo dos pontos), cor da selecção (corSel, com a opacidade no alfa) e, quando
    /// FieldName e Breaks estão preenchidos, uma classe por valor desse campo.
    /// </summary>
    public class Legend
    {
        private IVSVectorLayer _vslyr;
        private string _ImagePath = "";
        private string _FieldName = "";
        private List<LegendBreak> _Breaks = new List<LegendBreak>();

        public Legend(IVSVectorLayer vslyr)
        {
            _vslyr = vslyr;
            BackColor = Color.LightGray;
            LineColor = Color.DimGray;
            corSel = CorSelOmissao;
        }

        /// <summary>
        /// Amarelo a 60% de opacidade.
        /// </summary>
        public static readonly Color CorSelOmissao = Color.FromArgb(153, 255, 255, 0);

        #region Propriedades

        /// <summary>
        /// A layer que esta legenda desenha.
        /// </summary>
        public IVSVectorLayer vslyr
        {
            get { return _vslyr; }
            set { _vslyr = value; }
        }

        public Color BackColor { get; set; }
        public Color LineColor { get; set; }

        /// <summary>
        /// Cor (e opacidade, no alfa) com que as features seleccionadas são desenhadas.
        /// </summary>
        public Color corSel { get; set; }

        /// <summary>
        /// Imagem que substitui o preenchimento liso; vazio para nenhuma.
        /// </summary>
        public string ImagePath
        {
            get { return _ImagePath; }
            set { _ImagePath = value ?? ""; }
        }

        /// <summary>
        /// Campo cujos valores escolhem a classe (Breaks) de cada feature.
        /// </summary>
        public string FieldName
        {
            get { return _FieldName; }
            set { _FieldName = value ?? ""; }
        }

        public List<LegendBreak> Breaks
        {
            get { return _Breaks; }
            set { _Breaks = value ?? new List<LegendBreak>(); }
        }

        /// <summary>
        /// Verdadeiro quando há classes por valor a aplicar.
        /// </summary>
        public bool TemClasses
        {
            get { return !string.IsNullOrEmpty(_FieldName) && _Breaks.Count > 0; }
        }

        #endregion

        #region Estilos

        /// <summary>
        /// Estilo das features que não caem em nenhuma classe (ou de todas, sem classes).
        /// </summary>
        internal VectorStyle CriaEstilo(bool margem)
        {
            VectorStyle st = new VectorStyle();
            Bitmap img = LeImagem(_ImagePath);
            if (img != null)
            {
                st.Fill = new TextureBrush(img, WrapMode.Tile);
                st.Symbol = img;
            }
            else
                st.Fill = new SolidBrush(BackColor);
            st.Outline = new Pen(LineColor, 1);
            st.Line = new Pen(BackColor, 1);
            st.EnableOutline = margem;
            return st;
        }

        /// <summary>
        /// Estilo de uma classe para um valor à fracção t do intervalo da classe.
        /// </summary>
        internal VectorStyle CriaEstilo(LegendBreak br, double t, bool margem)
        {
            VectorStyle st = new VectorStyle();
            Color fundo = LegendBreak.Interpola(br.StartColor, br.EndColor, t);
            Color contorno = LegendBreak.Interpola(br.OutlineStartColor, br.OutlineEndColor, t);
            st.Fill = new SolidBrush(fundo);
            st.Outline = new Pen(contorno, Math.Max(1, br.Width));
            st.Line = new Pen(fundo, Math.Max(1, br.Width));
            st.EnableOutline = margem && br.Width > 0;
            Bitmap img = br.GetImagem() as Bitmap;
            if (img != null)
                st.Symbol = img;
            return st;
        }

        /// <summary>
        /// Estilo das features seleccionadas: fundo corSel, margem e linhas corSel opaco mais
        /// grossos.
        /// </summary>
        internal VectorStyle CriaEstiloSeleccao()
        {
            VectorStyle st = new VectorStyle();
            Color opaca = Color.FromArgb(255, corSel);
            st.Fill = new SolidBrush(corSel);
            st.Outline = new Pen(opaca, 2);
            st.Line = new Pen(opaca, 3);
            st.EnableOutline = true;
            st.SymbolScale = 1.5f;
            return st;
        }

        private static Bitmap LeImagem(string caminho)
        {
            if (string.IsNullOrEmpty(caminho))
                return null;
            try
            {
                if (!File.Exists(caminho))
                    return null;
                // Copia para memória para não deixar o ficheiro bloqueado.
                using (Image img = Image.FromFile(caminho))
                    return new Bitmap(img);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Projecto

        /// <summary>
        /// Escreve &lt;Legend BackColor LineColor CorSel ImagePath FieldName&gt; com um &lt;Break&gt;
        /// por classe.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("Legend");
            wr.WriteAttributeString("BackColor", Utils.ColorToString(BackColor));
            wr.WriteAttributeString("LineColor", Utils.ColorToString(LineColor));
            wr.WriteAttributeString("CorSel", Utils.ColorToString(corSel));
            wr.WriteAttributeString("ImagePath", ImagePath);
            wr.WriteAttributeString("FieldName", FieldName);
            foreach (LegendBreak br in _Breaks)
                br.GravaProjecto(wr);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Lê um elemento Legend; atributos em falta mantêm os valores actuais, e as classes
        /// passam a ser só as do elemento.
        /// </summary>
        public void CarregaProjecto(XmlNode no)
        {
            BackColor = LegendBreak.LeCor(no, "BackColor", BackColor);
            LineColor = LegendBreak.LeCor(no, "LineColor", LineColor);
            corSel = LegendBreak.LeCor(no, "CorSel", corSel);
            ImagePath = LegendBreak.LeTexto(no, "ImagePath", ImagePath);
            FieldName = LegendBreak.LeTexto(no, "FieldName", FieldName);
            _Breaks.Clear();
            foreach (XmlNode filho in no.ChildNodes)
            {
                if (filho.Name != "Break")
                    continue;
                LegendBreak br = new LegendBreak();
                br.CarregaProjecto(filho);
                _Breaks.Add(br);
            }
        }

        #endregion
    }
}
