using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using RenleVan.Base;

namespace RenleVan.Core
{
    /// <summary>
    /// Uma classe da legenda: as features cujo valor do campo da legenda (Legend.FieldName) está
    /// entre ValorInicial e ValorFinal. Sem ValorFinal (ou igual ao inicial) é uma classe de valor
    /// único. Numa classe de intervalo as cores vão em rampa de StartColor a EndColor (fundo) e de
    /// OutlineStartColor a OutlineEndColor (margem) conforme a posição do valor no intervalo.
    /// </summary>
    public class LegendBreak
    {
        private string _Imagem = "";
        private Image _ImagemCarregada = null;
        private string _ImagemCarregadaDe = null;

        public LegendBreak()
        {
            StartColor = Color.LightGray;
            EndColor = Color.LightGray;
            OutlineStartColor = Color.DimGray;
            OutlineEndColor = Color.DimGray;
            Width = 1;
            Rotulo = "";
            ValorInicial = "";
            ValorFinal = "";
        }

        #region Propriedades

        /// <summary>
        /// Texto mostrado na legenda ao lado da amostra da classe.
        /// </summary>
        public string Rotulo { get; set; }

        /// <summary>
        /// Primeiro valor da classe (o StartText do ctlBreakColor).
        /// </summary>
        public string ValorInicial { get; set; }

        /// <summary>
        /// Último valor da classe (o EndText do ctlBreakColor); vazio numa classe de valor único.
        /// </summary>
        public string ValorFinal { get; set; }

        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public Color OutlineStartColor { get; set; }
        public Color OutlineEndColor { get; set; }

        /// <summary>
        /// Espessura da margem em pixels (a espessura da linha nas layers de linhas).
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Caminho de uma imagem que substitui a amostra (e o símbolo dos pontos); vazio para
        /// nenhuma.
        /// </summary>
        public string Imagem
        {
            get { return _Imagem; }
            set { _Imagem = value ?? ""; }
        }

        #endregion

        /// <summary>
        /// A imagem de Imagem, lida do disco uma só vez por caminho; null se não houver ou não se
        /// conseguir ler.
        /// </summary>
        public Image GetImagem()
        {
            if (string.IsNullOrEmpty(_Imagem))
                return null;
            if (_ImagemCarregada == null || _ImagemCarregadaDe != _Imagem)
            {
                _ImagemCarregadaDe = _Imagem;
                _ImagemCarregada = null;
                try
                {
                    if (File.Exists(_Imagem))
                    {
                        // Copia para memória para não deixar o ficheiro bloqueado.
                        using (Image img = Image.FromFile(_Imagem))
                            _ImagemCarregada = new Bitmap(img);
                    }
                }
                catch (Exception)
                {
                    _ImagemCarregada = null;
                }
            }
            return _ImagemCarregada;
        }

        /// <summary>
        /// Verdadeiro quando é uma classe de valor único (sem intervalo).
        /// </summary>
        public bool ValorUnico
        {
            get { return string.IsNullOrEmpty(ValorFinal) || ValorFinal == ValorInicial; }
        }

        /// <summary>
        /// Diz se o valor pertence a esta classe e, se pertence, a posição dele no intervalo (0 no
        /// ValorInicial, 1 no ValorFinal; 0 nas classes de valor único). Números comparam-se como
        /// números (os valores da classe em formato invariante), o resto como texto.
        /// </summary>
        public bool Contem(object valor, out double posicao)
        {
            posicao = 0;
            if (valor == null || valor is DBNull)
                return false;

            double v, a, b;
            bool vNum = LeNumero(valor, out v);
            if (ValorUnico)
            {
                if (vNum && LeNumero(ValorInicial, out a))
                    return v == a;
                return string.Equals(Convert.ToString(valor, CultureInfo.InvariantCulture).Trim(), (ValorInicial ?? "").Trim(), StringComparison.Ordinal);
            }

            if (vNum && LeNumero(ValorInicial, out a) && LeNumero(ValorFinal, out b))
            {
                double min = Math.Min(a, b), max = Math.Max(a, b);
                if (v < min || v > max)
                    return false;
                posicao = (a == b) ? 0 : (v - a) / (b - a);
                return true;
            }

            // Intervalo de texto: ordem ordinal, extremos incluídos.
            string s = Convert.ToString(valor, CultureInfo.InvariantCulture).Trim();
            string i = (ValorInicial ?? "").Trim(), f = (ValorFinal ?? "").Trim();
            if (string.CompareOrdinal(i, f) > 0)
            {
                string t = i; i = f; f = t;
            }
            return string.CompareOrdinal(s, i) >= 0 && string.CompareOrdinal(s, f) <= 0;
        }

        /// <summary>
        /// Lê um número de um valor da tabela ou de um texto (formato invariante, e depois o da
        /// máquina).
        /// </summary>
        internal static bool LeNumero(object valor, out double v)
        {
            v = 0;
            if (valor == null || valor is DBNull || valor is bool)
                return false;
            string s = valor as string;
            if (s == null)
            {
                if (valor is IConvertible && !(valor is DateTime) && !(valor is char))
                {
                    try
                    {
                        v = Convert.ToDouble(valor, CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                return false;
            }
            s = s.Trim();
            if (s.Length == 0)
                return false;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v);
        }

        /// <summary>
        /// Cor a fracção t (0..1) do caminho entre c1 e c2, alfa incluído.
        /// </summary>
        internal static Color Interpola(Color c1, Color c2, double t)
        {
            if (t <= 0)
                return c1;
            if (t >= 1)
                return c2;
            return Color.FromArgb(
                (int)Math.Round(c1.A + (c2.A - c1.A) * t),
                (int)Math.Round(c1.R + (c2.R - c1.R) * t),
                (int)Math.Round(c1.G + (c2.G - c1.G) * t),
                (int)Math.Round(c1.B + (c2.B - c1.B) * t));
        }

        /// <summary>
        /// Escreve &lt;Break .../&gt; com as cores em Utils.ColorToString.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("Break");
            wr.WriteAttributeString("Rotulo", Rotulo ?? "");
            wr.WriteAttributeString("ValorInicial", ValorInicial ?? "");
            wr.WriteAttributeString("ValorFinal", ValorFinal ?? "");
            wr.WriteAttributeString("StartColor", Utils.ColorToString(StartColor));
            wr.WriteAttributeString("EndColor", Utils.ColorToString(EndColor));
            wr.WriteAttributeString("OutlineStartColor", Utils.ColorToString(OutlineStartColor));
            wr.WriteAttributeString("OutlineEndColor", Utils.ColorToString(OutlineEndColor));
            wr.WriteAttributeString("Width", Width.ToString(CultureInfo.InvariantCulture));
            wr.WriteAttributeString("Imagem", Imagem);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Lê um elemento Break; atributos em falta mantêm os valores por omissão.
        /// </summary>
        public void CarregaProjecto(XmlNode no)
        {
            Rotulo = LeTexto(no, "Rotulo", Rotulo);
            ValorInicial = LeTexto(no, "ValorInicial", ValorInicial);
            ValorFinal = LeTexto(no, "ValorFinal", ValorFinal);
            StartColor = LeCor(no, "StartColor", StartColor);
            EndColor = LeCor(no, "EndColor", EndColor);
            OutlineStartColor = LeCor(no, "OutlineStartColor", OutlineStartColor);
            OutlineEndColor = LeCor(no, "OutlineEndColor", OutlineEndColor);
            int w;
            if (no.Attributes["Width"] != null && int.TryParse(no.Attributes["Width"].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out w))
                Width = w;
            Imagem = LeTexto(no, "Imagem", Imagem);
        }

        internal static string LeTexto(XmlNode no, string atributo, string omissao)
        {
            return no.Attributes[atributo] != null ? no.Attributes[atributo].Value : omissao;
        }

        internal static Color LeCor(XmlNode no, string atributo, Color omissao)
        {
            return no.Attributes[atributo] != null ? Utils.StringToColor(no.Attributes[atributo].Value) : omissao;
        }
    }
}
