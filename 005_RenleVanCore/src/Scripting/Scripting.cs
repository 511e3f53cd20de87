/*
 * Turns a SQL-like filter such as [AREA] > 10 AND NOME LIKE 'L%' into C# source, compiles it at
 * run time and returns an instance of the IScriptQuery class that the source defines.
 * CriaScriptQuery reads the template, replaces the marker with the output of the recursive-descent
 * translator in Tradutor, and hands the result to CriaObjecto. CriaObjecto compiles through the
 * cached Compila and instantiates the first matching public type. The generated code calls
 * FuncoesQuery methods and reads fields through row(...), so the template must make both
 * reachable. Translation errors arrive as FormatException and compile errors as text lines, and
 * both end up in one message shown by the host.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.CSharp;

namespace RenleVan.Core.Scripting
{
    /// <summary>
    /// Compila filtros escritos como expressões SQL ([AREA] &gt; 10 AND [NOME] = 'Lisboa') em
    /// objectos IScriptQuery. A expressão é traduzida para C#, colocada no modelo
    /// scripting\scriptquery.txt (ao lado deste assembly) no lugar de [%expressao%] e compilada
    /// com o compilador de C#. Cada fonte é compilada uma só vez.
    /// </summary>
    public static class Scripting
    {
        /// <summary>
        /// String.Replace substitutes the translation at every occurrence of the marker. A template
        /// without the marker compiles the same code for any expression.
        /// </summary>
        private const string Marcador = "[%expressao%]";

        // Assemblies já compilados, pela fonte.
        private static Dictionary<string, CompilerResults> compilados = new Dictionary<string, CompilerResults>();

        /// <summary>
        /// Cria o filtro da expressão e inicializa-o com o host. Se a expressão não for válida
        /// mostra os erros pelo host e devolve null.
        /// </summary>
        public static IScriptQuery CriaScriptQuery(IVSHost host, string expressao)
        {
            List<string> erros = new List<string>();
            IScriptQuery q = null;
            try
            {
                // The template is read from disk on every call. Only compilation is cached, and
                // the cache key is the full source after substitution.
                string fonte = LeModelo().Replace(Marcador, TraduzExpressao(expressao));
                q = CriaObjecto(fonte, typeof(IScriptQuery), erros) as IScriptQuery;
            }
            catch (FormatException ex)
            {
                // Only translation errors are caught here. A missing template file or another
                // exception propagates to the caller.
                erros.Add(ex.Message);
            }
            // q is null after a FormatException and also when CriaObjecto fails, in which case
            // CriaObjecto has filled erros. Without a host, the caller gets only null.
            if (q == null)
            {
                if (host != null)
                    host.ShowMessage("Expressão Inválida:\n" + string.Join("\n", erros.ToArray()));
                return null;
            }
            // Initialize runs on every returned instance, because CriaObjecto creates a new object
            // even when the assembly comes from the cache.
            q.Initialize(host);
            return q;
        }

        /// <summary>
        /// Texto do modelo de filtro scripting\scriptquery.txt da pasta deste assembly.
        /// </summary>
        internal static string LeModelo()
        {
            // Assembly.Location is the path of the loaded file, so the template is found beside
            // this assembly regardless of the working directory.
            string dir = Path.GetDirectoryName(typeof(Scripting).Assembly.Location);
            return File.ReadAllText(Path.Combine(Path.Combine(dir, "scripting"), "scriptquery.txt"));
        }

        /// <summary>
        /// Compila a fonte e devolve uma instância da primeira classe pública que implementa o
        /// tipo pedido, ou null com a lista de erros preenchida.
        /// </summary>
        internal static object CriaObjecto(string fonte, Type tipo, List<string> erros)
        {
            CompilerResults r = Compila(fonte);
            bool comErros = false;
            // Warnings are skipped, and only real errors mark failure. Their line and column refer
            // to the generated source, not to the user's expression.
            foreach (CompilerError e in r.Errors)
            {
                if (e.IsWarning)
                    continue;
                comErros = true;
                erros.Add(string.Format("Linha {0}, coluna {1}: {2} ({3})", e.Line, e.Column, e.ErrorText, e.ErrorNumber));
            }
            if (comErros)
                return null;
            // The first public, non-abstract type that can be assigned to tipo wins, in the order
            // GetTypes returns types. Activator.CreateInstance needs a public parameterless
            // constructor and throws instead of adding to erros when there is none.
            foreach (Type t in r.CompiledAssembly.GetTypes())
            {
                if (t.IsPublic && !t.IsAbstract && tipo.IsAssignableFrom(t))
                    return Activator.CreateInstance(t);
            }
            erros.Add("O script não tem nenhuma classe pública que implemente " + tipo.Name);
            return null;
        }

        private static CompilerResults Compila(string fonte)
        {
            // The lock covers both lookup and compilation, so concurrent requests for the same
            // source compile it once while other sources wait. Entries are never removed, failed
            // results included, so a bad source returns its stored errors without being
            // recompiled.
            lock (compilados)
            {
                CompilerResults r;
                if (compilados.TryGetValue(fonte, out r))
                    return r;
                using (CSharpCodeProvider cp = new CSharpCodeProvider())
                {
                    CompilerParameters p = new CompilerParameters();
                    p.GenerateExecutable = false;
                    p.GenerateInMemory = true;
                    // Generated code can use only these framework assemblies, this assembly and
                    // the SharpMap assembly that holds FeatureDataRow. The last two are referenced
                    // by their file paths.
                    p.ReferencedAssemblies.Add("System.dll");
                    p.ReferencedAssemblies.Add("System.Core.dll");
                    p.ReferencedAssemblies.Add("System.Data.dll");
                    p.ReferencedAssemblies.Add("System.Xml.dll");
                    p.ReferencedAssemblies.Add("System.Drawing.dll");
                    p.ReferencedAssemblies.Add("Microsoft.CSharp.dll");
                    p.ReferencedAssemblies.Add(typeof(Scripting).Assembly.Location);
                    p.ReferencedAssemblies.Add(typeof(SharpMap.Data.FeatureDataRow).Assembly.Location);
                    r = cp.CompileAssemblyFromSource(p, fonte);
                }
                compilados[fonte] = r;
                return r;
            }
        }

        #region Tradução da expressão

        /// <summary>
        /// Traduz uma expressão SQL para C#: campos [NOME] (ou NOME sem parênteses rectos) passam
        /// a row("NOME"); textos entre '' ou "" passam a textos C#; AND, OR, NOT, =, &lt;&gt;,
        /// &lt;, &lt;=, &gt;, &gt;=, LIKE, IS [NOT] NULL, IN (...), BETWEEN x AND y, + - * / e &amp;
        /// passam a chamadas de FuncoesQuery. Lança FormatException se a expressão não for válida.
        /// </summary>
        internal static string TraduzExpressao(string expressao)
        {
            Tradutor t = new Tradutor(expressao);
            return t.Traduz();
        }

        /// <summary>
        /// Palavra covers keywords and unbracketed field names alike, while Campo is only the
        /// bracketed form. Fim always ends the list, so Actual never reads past it while parsing
        /// stops at Fim.
        /// </summary>
        private enum TipoToken
        {
            Numero,
            Texto,
            Campo,
            Palavra,
            Operador,
            Fim
        }

        /// <summary>
        /// Posicao is the zero-based start index in the expression, and error messages add 1 to it.
        /// </summary>
        private class Token
        {
            public TipoToken Tipo;
            public string Valor;
            public int Posicao;

            public Token(TipoToken tipo, string valor, int posicao)
            {
                Tipo = tipo;
                Valor = valor;
                Posicao = posicao;
            }
        }

        /// <summary>
        /// Um pedaço de código traduzido; Logico diz se já é um bool.
        /// </summary>
        private class Nodo
        {
            public string Codigo;
            /// <summary>
            /// True for comparisons, logical operators, TRUE and FALSE. Literals, fields, NULL and
            /// arithmetic are values, and Logico wraps them in FuncoesQuery.Verdadeiro before they
            /// are combined.
            /// </summary>
            public bool Logico;

            public Nodo(string codigo, bool logico)
            {
                Codigo = codigo;
                Logico = logico;
            }
        }

        /// <summary>
        /// Recursive descent with one method per precedence level, from loosest to tightest: Ou, E,
        /// Nao, Comparacao, Soma, Produto, Unario and Primario. pos indexes tokens and only moves
        /// forward, except for Numero's step back to report an error.
        /// </summary>
        private class Tradutor
        {
            private const string F = "FuncoesQuery.";
            private List<Token> tokens;
            private int pos = 0;

            public Tradutor(string expressao)
            {
                tokens = Separa(expressao ?? "");
            }

            public string Traduz()
            {
                // An empty or blank expression yields only Fim. It gets its own message instead of
                // the end-of-expression error from Primario.
                if (Actual.Tipo == TipoToken.Fim)
                    throw new FormatException("Expressão vazia");
                Nodo n = Ou();
                // Leftover tokens are rejected, not ignored: [A] = 1 2 stops at 2 with "Não
                // esperava '2'".
                if (Actual.Tipo != TipoToken.Fim)
                    Erro("Não esperava '" + Actual.Valor + "'");
                return n.Codigo;
            }

            private Token Actual
            {
                get { return tokens[pos]; }
            }

            private void Erro(string msg)
            {
                // Always throws, reporting the current token's position counted from 1. A caller
                // that has already moved past the faulty token steps back first, as Numero does.
                throw new FormatException(msg + " (posição " + (Actual.Posicao + 1) + ")");
            }

            private bool EhPalavra(string palavra)
            {
                // Keywords match ignoring case, so and, And and AND are the same word. Operators
                // must match exactly.
                return Actual.Tipo == TipoToken.Palavra && string.Equals(Actual.Valor, palavra, StringComparison.OrdinalIgnoreCase);
            }

            private bool EhOperador(string op)
            {
                return Actual.Tipo == TipoToken.Operador && Actual.Valor == op;
            }

            private void Espera(string op)
            {
                if (!EhOperador(op))
                    Erro("Falta '" + op + "'");
                pos++;
            }

            /// <summary>
            /// Boolean code is only parenthesised, and value code is converted. For [A] OR [B] each
            /// side becomes FuncoesQuery.Verdadeiro(((object)row("A"))) and likewise for B, joined
            /// by ||.
            /// </summary>
            private static string Logico(Nodo n)
            {
                if (n.Logico)
                    return "(" + n.Codigo + ")";
                return F + "Verdadeiro(" + n.Codigo + ")";
            }

            private Nodo Ou()
            {
                Nodo a = E();
                // This level is left-associative: A OR B OR C builds (A || B) || C by rewrapping
                // a.
                while (EhPalavra("OR") || EhOperador("||"))
                {
                    pos++;
                    Nodo b = E();
                    a = new Nodo(Logico(a) + " || " + Logico(b), true);
                }
                return a;
            }

            private Nodo E()
            {
                Nodo a = Nao();
                // Each operand comes from Nao, so AND binds tighter than OR: A OR B AND C becomes
                // A || (B && C).
                while (EhPalavra("AND") || EhOperador("&&"))
                {
                    pos++;
                    Nodo b = Nao();
                    a = new Nodo(Logico(a) + " && " + Logico(b), true);
                }
                return a;
            }

            private Nodo Nao()
            {
                // NOT recurses so that NOT NOT x works. It covers a whole comparison, so NOT [A] =
                // 1 negates the FuncoesQuery.Igual call, not [A].
                if (EhPalavra("NOT") || EhOperador("!"))
                {
                    pos++;
                    Nodo a = Nao();
                    return new Nodo("!" + Logico(a), true);
                }
                return Comparacao();
            }

            private Nodo Comparacao()
            {
                Nodo a = Soma();
                // At most one comparison is parsed per operand. [A] = 1 = 2 stops after the first
                // comparison, and Traduz rejects the second =.
                if (Actual.Tipo == TipoToken.Operador)
                {
                    string funcao = null;
                    switch (Actual.Valor)
                    {
                        case "=": case "==": funcao = "Igual"; break;
                        case "<>": case "!=": funcao = "Diferente"; break;
                        case "<": funcao = "Menor"; break;
                        case "<=": funcao = "MenorIgual"; break;
                        case ">": funcao = "Maior"; break;
                        case ">=": funcao = "MaiorIgual"; break;
                    }
                    if (funcao != null)
                    {
                        pos++;
                        Nodo b = Soma();
                        return new Nodo(F + funcao + "(" + a.Codigo + ", " + b.Codigo + ")", true);
                    }
                    // Any other operator, such as ')' or ',', ends the operand and is left for the
                    // caller.
                    return a;
                }
                // IS NULL becomes FuncoesQuery.Nulo, and IS NOT NULL adds a leading !.
                if (EhPalavra("IS"))
                {
                    pos++;
                    bool nao = false;
                    if (EhPalavra("NOT"))
                    {
                        nao = true;
                        pos++;
                    }
                    if (!EhPalavra("NULL"))
                        Erro("Falta NULL depois de IS");
                    pos++;
                    return new Nodo((nao ? "!" : "") + F + "Nulo(" + a.Codigo + ")", true);
                }
                // NOT is accepted here only as the infix form of NOT LIKE, NOT IN and NOT BETWEEN.
                // It is reached only when no comparison operator followed the operand.
                bool negado = false;
                if (EhPalavra("NOT"))
                {
                    negado = true;
                    pos++;
                }
                string prefixo = negado ? "!" : "";
                if (EhPalavra("LIKE"))
                {
                    pos++;
                    Nodo b = Soma();
                    return new Nodo(prefixo + F + "Like(" + a.Codigo + ", " + b.Codigo + ")", true);
                }
                if (EhPalavra("IN"))
                {
                    pos++;
                    // IN needs parentheses and at least one item. Items are parsed as Soma, so (1
                    // = 2) fails with "Falta ')'" at the =.
                    Espera("(");
                    List<string> lista = new List<string>();
                    lista.Add(Soma().Codigo);
                    while (EhOperador(","))
                    {
                        pos++;
                        lista.Add(Soma().Codigo);
                    }
                    Espera(")");
                    // For example, [A] NOT IN (1, 2) becomes !FuncoesQuery.Em(((object)row("A")),
                    // new object[] { 1, 2 }).
                    return new Nodo(prefixo + F + "Em(" + a.Codigo + ", new object[] { " + string.Join(", ", lista.ToArray()) + " })", true);
                }
                // BETWEEN consumes its own AND. [A] BETWEEN 1 AND 5 AND [B] = 2 pairs 1 with 5 and
                // joins [B] = 2 through E with an outer &&. The operand's code is emitted twice,
                // so it is evaluated twice.
                if (EhPalavra("BETWEEN"))
                {
                    pos++;
                    Nodo de = Soma();
                    if (!EhPalavra("AND"))
                        Erro("Falta AND em BETWEEN");
                    pos++;
                    Nodo ate = Soma();
                    return new Nodo(prefixo + "(" + F + "MaiorIgual(" + a.Codigo + ", " + de.Codigo + ") && "
                        + F + "MenorIgual(" + a.Codigo + ", " + ate.Codigo + "))", true);
                }
                // A NOT not followed by LIKE, IN or BETWEEN, as in [A] NOT 5, is an error.
                if (negado)
                    Erro("Falta LIKE, IN ou BETWEEN depois de NOT");
                return a;
            }

            private Nodo Soma()
            {
                Nodo a = Produto();
                // +, - and & share one left-associative level, looser than * and /. 1 + 2 * 3
                // gives FuncoesQuery.Soma(1, FuncoesQuery.Multiplica(2, 3)), and & maps to
                // Concatena.
                while (EhOperador("+") || EhOperador("-") || EhOperador("&"))
                {
                    string op = Actual.Valor;
                    pos++;
                    Nodo b = Produto();
                    string funcao = op == "+" ? "Soma" : (op == "-" ? "Subtrai" : "Concatena");
                    a = new Nodo(F + funcao + "(" + a.Codigo + ", " + b.Codigo + ")", false);
                }
                return a;
            }

            private Nodo Produto()
            {
                Nodo a = Unario();
                while (EhOperador("*") || EhOperador("/"))
                {
                    string funcao = Actual.Valor == "*" ? "Multiplica" : "Divide";
                    pos++;
                    Nodo b = Unario();
                    a = new Nodo(F + funcao + "(" + a.Codigo + ", " + b.Codigo + ")", false);
                }
                return a;
            }

            private Nodo Unario()
            {
                // The tokenizer never gives numbers a sign, so -5 always arrives here. --5 becomes
                // nested Simetrico calls, and a unary + is simply dropped.
                if (EhOperador("-"))
                {
                    pos++;
                    return new Nodo(F + "Simetrico(" + Unario().Codigo + ")", false);
                }
                if (EhOperador("+"))
                {
                    pos++;
                    return Unario();
                }
                return Primario();
            }

            private Nodo Primario()
            {
                Token t = Actual;
                switch (t.Tipo)
                {
                    case TipoToken.Numero:
                        pos++;
                        return new Nodo(Numero(t), false);
                    case TipoToken.Texto:
                        pos++;
                        return new Nodo(TextoCSharp(t.Valor), false);
                    case TipoToken.Campo:
                        pos++;
                        return Campo(t.Valor);
                    case TipoToken.Palavra:
                        // TRUE and FALSE become logical nodes, while NULL becomes a plain value.
                        switch (t.Valor.ToUpperInvariant())
                        {
                            case "TRUE":
                                pos++;
                                return new Nodo("true", true);
                            case "FALSE":
                                pos++;
                                return new Nodo("false", true);
                            case "NULL":
                                pos++;
                                return new Nodo("null", false);
                            case "AND": case "OR": case "NOT": case "LIKE": case "IS": case "IN": case "BETWEEN":
                                Erro("Não esperava " + t.Valor);
                                break;
                        }
                        // Any other word is consumed as a field name. A following '(' would be a
                        // function call, which the translator does not support.
                        pos++;
                        if (EhOperador("("))
                            Erro("Função desconhecida: " + t.Valor);
                        // Um nome solto é um campo, como no SQL.
                        return Campo(t.Valor);
                    case TipoToken.Operador:
                        if (t.Valor == "(")
                        {
                            pos++;
                            // Parentheses restart at the lowest precedence. The node keeps its
                            // Logico flag, so a parenthesised comparison is not wrapped in
                            // Verdadeiro later.
                            Nodo n = Ou();
                            Espera(")");
                            return new Nodo("(" + n.Codigo + ")", n.Logico);
                        }
                        break;
                }
                // Reached for Fim and for any operator other than '('. Both cases throw through
                // Erro.
                if (t.Tipo == TipoToken.Fim)
                    Erro("A expressão acaba antes do tempo");
                Erro("Não esperava '" + t.Valor + "'");
                return null;
            }

            /// <summary>
            /// The name goes through TextoCSharp, so quotes or backslashes in a bracketed name stay
            /// inside the generated string literal.
            /// </summary>
            private static Nodo Campo(string nome)
            {
                // Cast para object: as funções recebem object e não há avaliação dinâmica.
                return new Nodo("((object)row(" + TextoCSharp(nome) + "))", false);
            }

            /// <summary>
            /// A digits-only value up to int.MaxValue becomes an int literal, and a larger one that
            /// fits in long gets an L suffix (3000000000 gives 3000000000L). A value with a point
            /// or exponent, or one too large for long, becomes a round-trip double with a D suffix,
            /// so 1.5e3 gives 1500D.
            /// </summary>
            private string Numero(Token t)
            {
                long l;
                if (long.TryParse(t.Valor, NumberStyles.None, CultureInfo.InvariantCulture, out l))
                    return l <= int.MaxValue ? l.ToString(CultureInfo.InvariantCulture) : l.ToString(CultureInfo.InvariantCulture) + "L";
                double d;
                if (!double.TryParse(t.Valor, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                    || double.IsInfinity(d) || double.IsNaN(d))
                {
                    // Primario has already consumed the number, so pos steps back for Erro to
                    // report the number's own position. This rejects scanner output such as 1.2.3.
                    pos--;
                    Erro("Número inválido: " + t.Valor);
                }
                return d.ToString("R", CultureInfo.InvariantCulture) + "D";
            }

            private static string TextoCSharp(string s)
            {
                // Escapes only backslash, double quote, CR, LF, tab and NUL. Every other character
                // is copied into the literal unchanged.
                StringBuilder sb = new StringBuilder("\"");
                foreach (char c in s)
                {
                    switch (c)
                    {
                        case '\\': sb.Append("\\\\"); break;
                        case '"': sb.Append("\\\""); break;
                        case '\r': sb.Append("\\r"); break;
                        case '\n': sb.Append("\\n"); break;
                        case '\t': sb.Append("\\t"); break;
                        case '\0': sb.Append("\\0"); break;
                        default: sb.Append(c); break;
                    }
                }
                sb.Append('"');
                return sb.ToString();
            }

            /// <summary>
            /// Separa a expressão em tokens.
            /// </summary>
            private static List<Token> Separa(string s)
            {
                List<Token> lst = new List<Token>();
                int i = 0;
                while (i < s.Length)
                {
                    char c = s[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                        continue;
                    }
                    int inicio = i;
                    // A bracketed name runs to the first ']' with no escape, so it cannot contain
                    // ']'. The name is trimmed, so [ AREA ] is AREA.
                    if (c == '[')
                    {
                        int fim = s.IndexOf(']', i + 1);
                        if (fim < 0)
                            throw new FormatException("Falta ']' (posição " + (i + 1) + ")");
                        lst.Add(new Token(TipoToken.Campo, s.Substring(i + 1, fim - i - 1).Trim(), inicio));
                        i = fim + 1;
                    }
                    else if (c == '\'' || c == '"')
                    {
                        // Aspas dentro do texto escrevem-se duplicadas: 'D''Ouro'.
                        StringBuilder sb = new StringBuilder();
                        // Only the quote that opened the text closes it, so 'a"b' holds a double
                        // quote without doubling it.
                        i++;
                        bool fechado = false;
                        while (i < s.Length)
                        {
                            if (s[i] == c)
                            {
                                if (i + 1 < s.Length && s[i + 1] == c)
                                {
                                    sb.Append(c);
                                    i += 2;
                                    continue;
                                }
                                fechado = true;
                                i++;
                                break;
                            }
                            sb.Append(s[i]);
                            i++;
                        }
                        if (!fechado)
                            throw new FormatException("Texto sem aspas de fecho (posição " + (inicio + 1) + ")");
                        lst.Add(new Token(TipoToken.Texto, sb.ToString(), inicio));
                    }
                    else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                    {
                        // Digits and points are taken greedily without validation, so 1.2.3 forms
                        // one token that Numero rejects later.
                        while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                            i++;
                        // An exponent is taken only if a digit follows e, E, e+ or e-. Otherwise,
                        // as in 2e, the number ends at 2 and the e starts the next token.
                        if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                        {
                            int j = i + 1;
                            if (j < s.Length && (s[j] == '+' || s[j] == '-'))
                                j++;
                            if (j < s.Length && char.IsDigit(s[j]))
                            {
                                i = j;
                                while (i < s.Length && char.IsDigit(s[i]))
                                    i++;
                            }
                        }
                        lst.Add(new Token(TipoToken.Numero, s.Substring(inicio, i - inicio), inicio));
                    }
                    else if (char.IsLetter(c) || c == '_')
                    {
                        // A word starts with a letter or underscore and continues with letters,
                        // digits or underscores.
                        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                            i++;
                        lst.Add(new Token(TipoToken.Palavra, s.Substring(inicio, i - inicio), inicio));
                    }
                    else
                    {
                        // Two-character operators are tried first, so <= is not split into < and
                        // =.
                        string dois = i + 1 < s.Length ? s.Substring(i, 2) : "";
                        if (dois == "<>" || dois == "<=" || dois == ">=" || dois == "!=" || dois == "=="
                            || dois == "&&" || dois == "||")
                        {
                            lst.Add(new Token(TipoToken.Operador, dois, inicio));
                            i += 2;
                        }
                        else if ("=<>()+-*/&!,".IndexOf(c) >= 0)
                        {
                            lst.Add(new Token(TipoToken.Operador, c.ToString(), inicio));
                            i++;
                        }
                        else
                            throw new FormatException("Carácter inesperado '" + c + "' (posição " + (i + 1) + ")");
                    }
                }
                // The final Fim token sits at the end of the text, so an error there reports the
                // length plus 1.
                lst.Add(new Token(TipoToken.Fim, "", s.Length));
                return lst;
            }
        }

        #endregion
    }
}
