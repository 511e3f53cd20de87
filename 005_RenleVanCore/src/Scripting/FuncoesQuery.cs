using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace RenleVan.Core.Scripting
{
    /// <summary>
    /// Funções usadas pelos filtros compilados (scripting\scriptquery.txt): leitura de campos e
    /// os operadores SQL traduzidos por Scripting.CriaScriptQuery. Um campo nulo (DBNull) vale
    /// null, e uma comparação com null é falsa. Números em texto comparam-se como números, e o
    /// texto compara-se sem os espaços finais e com distinção de maiúsculas.
    /// </summary>
    public static class FuncoesQuery
    {
        /// <summary>
        /// Valor do campo na linha; DBNull passa a null.
        /// </summary>
        public static object Valor(DataRow linha, string campo)
        {
            object v = linha[campo];
            return v == DBNull.Value ? null : v;
        }

        /// <summary>
        /// Resultado final do filtro: true só para true (ou um número diferente de zero).
        /// </summary>
        public static bool Verdadeiro(object v)
        {
            if (v is bool)
                return (bool)v;
            if (EhNumero(v))
                return Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
            return false;
        }

        public static bool Nulo(object v)
        {
            return v == null || v == DBNull.Value;
        }

        public static bool Igual(object a, object b)
        {
            int? c = Compara(a, b);
            return c.HasValue && c.Value == 0;
        }

        public static bool Diferente(object a, object b)
        {
            int? c = Compara(a, b);
            return c.HasValue && c.Value != 0;
        }

        public static bool Menor(object a, object b)
        {
            int? c = Compara(a, b);
            return c.HasValue && c.Value < 0;
        }

        public static bool MenorIgual(object a, object b)
        {
            int? c = Compara(a, b);
            return c.HasValue && c.Value <= 0;
        }

        public static bool Maior(object a, object b)
        {
            int? c = Compara(a, b);
            return c.HasValue && c.Value > 0;
        }

        public static bool MaiorIgual(object a, object b)
        {
            int? c = Compara(a, b);
            return c.HasValue && c.Value >= 0;
        }

        /// <summary>
        /// LIKE do SQL: % é qualquer sequência e _ um carácter.
        /// </summary>
        public static bool Like(object v, object padrao)
        {
            if (Nulo(v) || Nulo(padrao))
                return false;
            StringBuilder re = new StringBuilder("^");
            foreach (char c in Texto(padrao))
            {
                if (c == '%')
                    re.Append(".*");
                else if (c == '_')
                    re.Append('.');
                else
                    re.Append(Regex.Escape(c.ToString()));
            }
            re.Append('$');
            return Regex.IsMatch(Texto(v), re.ToString(), RegexOptions.Singleline);
        }

        /// <summary>
        /// IN do SQL: igual a algum dos valores da lista.
        /// </summary>
        public static bool Em(object v, params object[] lista)
        {
            foreach (object o in lista)
            {
                if (Igual(v, o))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Soma quando um dos lados é número e o outro também se lê como número; senão junta os
        /// textos.
        /// </summary>
        public static object Soma(object a, object b)
        {
            if (Nulo(a) || Nulo(b))
                return null;
            double x, y;
            if ((EhNumero(a) || EhNumero(b)) && ParaNumero(a, out x) && ParaNumero(b, out y))
                return x + y;
            return Texto(a) + Texto(b);
        }

        public static object Subtrai(object a, object b)
        {
            double x, y;
            if (ParaNumero(a, out x) && ParaNumero(b, out y))
                return x - y;
            return null;
        }

        public static object Multiplica(object a, object b)
        {
            double x, y;
            if (ParaNumero(a, out x) && ParaNumero(b, out y))
                return x * y;
            return null;
        }

        /// <summary>
        /// Divisão por zero dá null.
        /// </summary>
        public static object Divide(object a, object b)
        {
            double x, y;
            if (ParaNumero(a, out x) && ParaNumero(b, out y) && y != 0)
                return x / y;
            return null;
        }

        public static object Simetrico(object a)
        {
            double x;
            if (ParaNumero(a, out x))
                return -x;
            return null;
        }

        /// <summary>
        /// Operador &amp;: junta os textos, com null como texto vazio.
        /// </summary>
        public static object Concatena(object a, object b)
        {
            return (Nulo(a) ? "" : Texto(a)) + (Nulo(b) ? "" : Texto(b));
        }

        /// <summary>
        /// Compara dois valores; null se algum for nulo. Números, datas e booleanos comparam-se
        /// pelo seu valor, convertendo o texto do outro lado; o resto como texto.
        /// </summary>
        public static int? Compara(object a, object b)
        {
            if (Nulo(a) || Nulo(b))
                return null;
            if (EhNumero(a) && EhNumero(b))
            {
                if (a is double || a is float || b is double || b is float)
                    return Math.Sign(Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture)));
                return Math.Sign(Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture)));
            }
            if (a is DateTime || b is DateTime)
            {
                DateTime da, db;
                if (ParaData(a, out da) && ParaData(b, out db))
                    return Math.Sign(da.CompareTo(db));
            }
            if (a is bool || b is bool)
            {
                bool ba, bb;
                if (ParaBool(a, out ba) && ParaBool(b, out bb))
                    return ba.CompareTo(bb);
            }
            if (EhNumero(a) || EhNumero(b))
            {
                double x, y;
                if (ParaNumero(a, out x) && ParaNumero(b, out y))
                    return Math.Sign(x.CompareTo(y));
            }
            return Math.Sign(string.CompareOrdinal(Texto(a), Texto(b)));
        }

        private static bool EhNumero(object v)
        {
            return v is int || v is long || v is double || v is decimal || v is float || v is short
                || v is byte || v is sbyte || v is ushort || v is uint || v is ulong;
        }

        private static string Texto(object v)
        {
            return Convert.ToString(v, CultureInfo.InvariantCulture).TrimEnd();
        }

        private static bool ParaNumero(object v, out double d)
        {
            d = 0;
            if (Nulo(v))
                return false;
            if (EhNumero(v))
            {
                d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                return true;
            }
            if (v is string)
                return double.TryParse(((string)v).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return false;
        }

        private static bool ParaData(object v, out DateTime d)
        {
            d = DateTime.MinValue;
            if (v is DateTime)
            {
                d = (DateTime)v;
                return true;
            }
            string s = v as string;
            if (s == null)
                return false;
            s = s.Trim();
            // Datas do dBase vêm como aaaammdd.
            return DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        private static bool ParaBool(object v, out bool b)
        {
            b = false;
            if (v is bool)
            {
                b = (bool)v;
                return true;
            }
            if (EhNumero(v))
            {
                b = Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
                return true;
            }
            string s = v as string;
            if (s == null)
                return false;
            switch (s.Trim().ToUpperInvariant())
            {
                case "TRUE": case "T": case "S": case "Y": case "1":
                    b = true;
                    return true;
                case "FALSE": case "F": case "N": case "0":
                    b = false;
                    return true;
            }
            return false;
        }
    }
}
