/*
 * Renders database tables as HTML and runs insert, update and delete statements built from posted
 * form values, writing all output straight to an HttpResponse. Every method takes a TabelaInfo
 * that supplies the connection through getCon/releaseCon, base SQL fragments (sql_select,
 * sql_update, sql_insert, sql_delete, sql_after_edit) and the ordered CampoInfo list in campos.
 * Each field's getHTML output goes into table cells, and its getValorSQL output is concatenated
 * into SQL text. The usual flow is: build the statement from request.Params, open the connection,
 * execute, report the outcome, then re-read the affected row by key to show what was stored. Each
 * method releases its resources itself in a finally block, closing the reader before handing the
 * connection back.
 */
using System;

using System.Data;
using System.Web;
namespace Parser
{
    /// <summary>
    /// Holds only static methods; all state arrives per call through TabelaInfo, HttpRequest and
    /// HttpResponse, so an instance carries nothing.
    /// </summary>
    public class TabelaHTML
    {
        public TabelaHTML()
        {
        }

        /// <summary>
        /// Passes a null WHERE clause, so every row the base select returns is listed.
        /// </summary>
        public static void geraHTMLTable(HttpResponse rsp, TabelaInfo ti)
        {
            geraHTMLTable(rsp, ti, null);
        }
        /// <summary>
        /// Writes a header row of field descriptions, then one row per record, with cells in the
        /// order of ti.campos. When whereClause is not null it is appended after " where ", so it
        /// must be a bare condition without the keyword.
        /// </summary>
        public static void geraHTMLTable(HttpResponse rsp, TabelaInfo ti, String whereClause)
        {
            rsp.Write("<table " + ti.html_extra_table + ">");
            rsp.Write("<thead><tr " + ti.html_extra_tr + " >");

            for (int i = 0; i < ti.campos.Count; i++)
            {
                CampoInfo c = ti.campos[i];
                rsp.Write("<th " + ti.html_extra_th + ">" + c.descricao + "</th>");
            }
            rsp.Write("</tr></thead>");

            // Declared outside the try so the finally can close the reader and release the
            // connection even when opening or executing fails.
            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;

            try
            {

                con = ti.getCon();
                cmd = con.CreateCommand();
                // For example, sql_select "select a,b from t" with whereClause "a>5" gives "select
                // a,b from t where a>5".
                cmd.CommandText = ti.sql_select + (whereClause == null ? "" : " where " + whereClause);
                con.Open();
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    rsp.Write("<tbody><tr " + ti.html_extra_tr + " >");
                    for (int i = 0; i < ti.campos.Count; i++)
                    {
                        CampoInfo c = ti.campos[i];
                        // Columns are found by the field's nome rather than by position, so the
                        // select list may order them differently from campos, but every field must
                        // be in it or GetOrdinal throws. A database NULL becomes an empty string
                        // through DBNull's ToString.
                        String val = c.getHTML(reader.GetValue(reader.GetOrdinal(c.nome)).ToString(), 0);

                        rsp.Write("<td " + ti.html_extra_td);
                        // Key cells get a click handler that passes the rendered value to the
                        // page's trOnClick function. This is how a row is picked from the list.
                        if (c.isPK)
                        {
                            rsp.Write(" onclick=\"trOnClick('" + val + "')\" ");
                        }
                        rsp.Write(" >" + val + "</td>");

                    }
                    rsp.Write("</tbody></tr>");
                }

                rsp.Write("</table>");
            }
            finally
            {

                // The reader is closed before the connection is returned. releaseCon is called
                // only if getCon produced a connection.
                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();
            }

        }

        /// <summary>
        /// Builds a two-column field/value table for one record. In insert mode the values come
        /// from request.Params; otherwise they come from the row whose key equals valPK. alteraPK
        /// decides whether the key field uses the same rendering path as the other fields or is
        /// fixed to mode 0.
        /// </summary>
        public static void geraFormEdit(HttpResponse response, TabelaInfo ti, String valPK, bool inserir, HttpRequest request, bool alteraPK)
        {
            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;
            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String sql = "";
                if (inserir)
                {
                    // "where 1=0" matches no row, but the query still runs against the table. The
                    // form is then filled from request parameters instead of a row.
                    sql = ti.sql_select + " where 1=0";
                }
                else
                {
                    // The key is passed through campoPK.getValorSQL before being spliced in. With
                    // nome "id" this gives "... where id=" followed by that result.
                    sql = ti.sql_select + " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                }
                cmd.CommandText = sql;
                // Open is called only when the connection is not already open, so a connection
                // that getCon returns already opened is used as is.
                if (con.State != System.Data.ConnectionState.Open)
                    con.Open();

                reader = cmd.ExecuteReader();
                response.Write("<table width='100%'>\n");
                response.Write("<tr class='lista-cab'><td width='50%'>Campo</td><td width='50%'>Valor</td></tr>\n");
                // When editing and no row matches valPK, Read returns false and only the header
                // row is written. In insert mode the loop runs with no current row, which is why
                // every read goes through request.Params in that case.
                if (reader.Read() || inserir)
                {
                    for (int i = 0; i < ti.campos.Count; i++)
                    {
                        CampoInfo c = ti.getCampo(i);
                        // Hidden fields and TIPO_GEOMETRY fields are left out of this form.
                        if (c.visivel && c.tipoDados != CampoInfo.TIPO_GEOMETRY)
                        {

                            String valor = null;
                            try
                            {
                                // A key that may not change is always rendered in mode 0, the mode
                                // this class also uses to show stored values after a write. Other
                                // fields use their own tipoShow from the request, or the
                                // one-argument getHTML on the reader.
                                if (c.isPK && !alteraPK)
                                {
                                    valor = (inserir ? c.getHTML(request.Params[c.nome], 0) : c.getHTML(reader, 0));
                                }
                                else
                                {
                                    valor = (inserir ? c.getHTML(request.Params[c.nome], c.tipoShow) : c.getHTML(reader));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // Any exception from getHTML is swallowed above and leaves valor null.
                            // It then becomes an empty cell, so one failing field does not stop
                            // the rest of the form.
                            if (valor == null) valor = "";
                            // The row class alternates between lista-linha0 and lista-linha1 by
                            // field index i, not by rows written. Skipped fields can therefore
                            // leave two neighbouring rows with the same class.
                            response.Write("<tr class='lista-linha" + (i % 2) + "'><td>" + c.descricao + "</td><td>" + valor + "</td></tr>\n");
                        }
                    }
                }
                response.Write("</table>\n");

            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }

        }
        /// <summary>
        /// Follows the same flow as the previous overload, with three differences. Every changeable
        /// field is shown in the caller's tipoShow mode instead of its own. Geometry fields are not
        /// excluded. Every row uses lista-linha1.
        /// </summary>
        public static void geraFormEdit(HttpResponse response, TabelaInfo ti, String valPK, bool inserir, HttpRequest request, bool alteraPK, int tipoShow)
        {
            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;
            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String sql = "";
                if (inserir)
                {
                    sql = ti.sql_select + " where 1=0";
                }
                else
                {
                    sql = ti.sql_select + " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                }
                cmd.CommandText = sql;
                // Unlike the previous overload, Open is called unconditionally, so this relies on
                // getCon handing back a closed connection.
                con.Open();
                reader = cmd.ExecuteReader();
                response.Write("<table width='100%'>\n");
                response.Write("<tr class='lista-cab'><td>Campo</td><td>Valor</td></tr>\n");
                if (reader.Read() || inserir)
                {
                    for (int i = 0; i < ti.campos.Count; i++)
                    {
                        CampoInfo c = ti.getCampo(i);
                        if (c.visivel)
                        {

                            String valor = null;
                            try
                            {
                                if (c.isPK && !alteraPK)
                                {
                                    valor = (inserir ? c.getHTML(request.Params[c.nome], 0) : c.getHTML(reader, 0));
                                }
                                else
                                {
                                    // In edit mode the reader is rendered with the caller's mode
                                    // here, while the first overload uses the one-argument getHTML
                                    // for the same case.
                                    valor = (inserir ? c.getHTML(request.Params[c.nome], tipoShow) : c.getHTML(reader, tipoShow));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            if (valor == null) valor = "";
                            response.Write("<tr class='lista-linha1'><td>" + c.descricao + "</td><td>" + valor + "</td></tr>\n");
                        }
                    }
                }
                response.Write("</table>\n");

            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }

        }

        /// <summary>
        /// Applies no key handling: every visible field, the key included, goes through the
        /// one-argument getHTML. The table takes its attributes from html_extra_table/tr/th/td
        /// instead of fixed CSS classes.
        /// </summary>
        public static void geraFormEdit(HttpResponse response, TabelaInfo ti, String valPK, bool inserir, HttpRequest request)
        {
            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;
            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String sql = "";
                if (inserir)
                {
                    sql = ti.sql_select + " where 1=0";
                }
                else
                {
                    sql = ti.sql_select + " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                }
                cmd.CommandText = sql;
                con.Open();
                reader = cmd.ExecuteReader();
                response.Write("<table " + ti.html_extra_table + ">");
                if (reader.Read() || inserir)
                {
                    for (int i = 0; i < ti.campos.Count; i++)
                    {
                        CampoInfo c = ti.getCampo(i);
                        if (c.visivel)
                        {

                            String valor = null;
                            try
                            {
                                // Both branches call getHTML without a mode. The insert branch
                                // passes the posted string; the edit branch passes the positioned
                                // reader.
                                valor = (inserir ? c.getHTML(request.Params[c.nome]) : c.getHTML(reader));
                            }
                            catch (Exception)
                            {
                            }
                            if (valor == null) valor = "";
                            response.Write("<tr " + ti.html_extra_tr + " ><td " + ti.html_extra_th + " >" + c.descricao + "</td><td " + ti.html_extra_td + " >"); response.Write(valor + "</td></tr>");
                        }
                    }
                }
                response.Write("</table>");
            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }

        }

        /// <summary>
        /// Splits a slash-separated value into its first, second and last parts. For "aa/bb/cccc",
        /// the first slash is at 2, so res[0]="aa". The text after it is "bb/cccc", whose slash is
        /// at 2, so res[1]=Substring(3,2)="bb". res[2] is everything after the last slash, "cccc".
        /// </summary>
        private static String[] getDateTime(String val)
        {
            String[] res = new String[3];
            res[0] = val.Substring(0, val.IndexOf('/'));
            // With only one slash, as in "aa/bb", the inner IndexOf returns -1 and Substring
            // throws ArgumentOutOfRangeException. With no slash, the line above already throws.
            res[1] = val.Substring(val.IndexOf('/') + 1, val.Substring(val.IndexOf('/') + 1).IndexOf('/'));
            // With more than two slashes, the middle parts after the second are dropped:
            // "aa/bb/cc/dd" yields "aa","bb","dd".
            res[2] = val.Substring(val.LastIndexOf('/') + 1);
            return res;
        }
        /// <summary>
        /// Updates the record keyed by valPK from posted values, shows a status line, then re-reads
        /// and lists the record with a back button. The key column is written only when alteraPK is
        /// true.
        /// </summary>
        public static void doUpdate(HttpRequest req, HttpResponse response, TabelaInfo ti, String valPK, String urlVoltar, bool alteraPK)
        {

            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;

            int cnt = 0;

            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String sql = "";
                // Builds the SET list from visible fields whose tipoShow is non-zero. Each pair is
                // written as nome=value followed by a comma, and the trailing comma is cut off
                // after the loop.
                for (int i = 0; i < ti.campos.Count; i++)
                {
                    CampoInfo c = ti.campos[i];

                    if (c.visivel)
                    {
                        if (!c.isPK || alteraPK)
                        {
                            if (c.tipoShow != 0)
                            {
                                String val = c.getValorSQL(req.Params[c.nome]);
                                if (c.tipoDados == CampoInfo.TIPO_DATA)
                                {
                                    if (val.Length > 0)
                                    {
                                        // A non-empty date is wrapped in convert(datetime,...,105)
                                        // so the database parses the text with that style. Single
                                        // quotes are doubled so the value stays inside the string
                                        // literal; an empty value becomes SQL null.
                                        val = "convert(datetime,'" + val.Replace("'", "''") + "',105)";
                                    }
                                    else
                                    {
                                        val = "null";
                                    }
                                }

                                sql += c.nome + "=" + val + ",";
                            }
                        }
                    }
                }
                // If no field qualified, sql is empty and Substring(0,-1) throws
                // ArgumentOutOfRangeException before any output is written. The finally still
                // releases the connection.
                sql = sql.Substring(0, sql.Length - 1);
                // The key condition is kept in its own variable so sql_after_edit below can reuse
                // exactly the same WHERE.
                String where = " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                // For example, sql_update "update t set" gives "update t set a=...,b=... where
                // id=...".
                sql = ti.sql_update + " " + sql + where;
                response.Write("<table width='50%'>\n");

                try
                {
                    cmd.CommandText = sql;
                    con.Open();
                    cmd.ExecuteNonQuery();

                    response.Write("<tr class='lista-cab'><td colspan='2'>Registo actualizado</td></tr>\n");

                    // Runs only after the main update succeeded, on the same open connection. If
                    // it fails, the catch shows this statement's text, because sql was reassigned.
                    if (ti.sql_after_edit != null && ti.sql_after_edit.Length > 0)
                    {
                        sql = ti.sql_after_edit + where;
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        response.Write("<br><b>Ediçoes posteriores executadas</b>");
                    }
                }
                catch (Exception e)
                {
                    // On failure the statement text and exception message are HTML-encoded and
                    // shown. Execution then carries on to the read-back.
                    response.Write("<b>Erro ao actualizar</b>");
                    response.Write("<br>" + HttpUtility.HtmlEncode(sql));
                    response.Write("<br>" + HttpUtility.HtmlEncode(e.Message));
                }
                cmd = con.CreateCommand();
                // The read-back uses valPK, the key the row had before the update. If alteraPK
                // changed the key, nothing matches, and only the header and the back button
                // appear.
                cmd.CommandText = ti.sql_select + " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                reader = cmd.ExecuteReader();
                response.Write("<tr class='lista-cab'><td>Campo</td><td>Valor</td></tr>\n");
                if (reader.Read())
                {
                    for (int i = 0; i < ti.campos.Count; i++)
                    {
                        CampoInfo c = ti.campos[i];
                        String val = reader.GetValue(reader.GetOrdinal(c.nome)).ToString();

                        // Every field is listed here, hidden ones included, in mode 0. cnt counts
                        // rows actually written, so the stripes alternate evenly.
                        response.Write("<tr class='lista-linha" + (cnt % 2) + "'><td>" + c.descricao + "</td><td>" + c.getHTML(val, 0) + "</td></tr>\n");
                        cnt++;
                    }
                }
                response.Write("<tr class='lista-linha1'><td colspan='2'>&nbsp;</td></tr>\n");
                // The back button sends the browser to urlVoltar.
                response.Write("<tr class='lista-linha1'><td colspan='2'><input class=\"botao\" name=\"\" type=\"button\" onClick=\"window.location='" + urlVoltar + "';\" value=\"Voltar\">\n");
                response.Write("</table>\n");
            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }

        }
        /// <summary>
        /// Works like the previous doUpdate but has no alteraPK switch: a visible key field with
        /// non-zero tipoShow is written like any other column. The output is a standalone page
        /// fragment with its own stylesheet link.
        /// </summary>
        public static void doUpdate(HttpRequest req, HttpResponse rsp, TabelaInfo ti, String valPK, String urlVoltar)
        {

            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;
            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String sql = "";
                for (int i = 0; i < ti.campos.Count; i++)
                {

                    CampoInfo c = ti.campos[i];
                    if (c.visivel && c.tipoShow != 0)
                    {
                        String val = c.getValorSQL(req.Params[c.nome]);
                        if (c.tipoDados == CampoInfo.TIPO_DATA)
                        {
                            // getDateTime is called three times and the parts are joined again
                            // with "/". A value in "aa/bb/cccc" form comes out unchanged, while
                            // extra segments are dropped. A value with fewer than two slashes
                            // throws here.
                            val = val.Length == 0 ? "null" : "convert(datetime,'" + (getDateTime(val)[0] + "/" +
                                  getDateTime(val)[1] + "/" +
                                  getDateTime(val)[2]).Replace("'", "''") +
                                  "',105)";
                        }

                        sql += c.nome + "=" + val + ",";
                    }
                }
                sql = sql.Substring(0, sql.Length - 1);
                String where = " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                sql = ti.sql_update + " " + sql + where;
                // The stylesheet link and body tag are written before the outcome, so they appear
                // whether the update succeeds or not.
                rsp.Write("<link href=estilos.css rel=stylesheet type=text/css>\n");
                rsp.Write("<body>\n");
                try
                {
                    cmd.CommandText = sql;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    rsp.Write("<br><b>Registo actualizado</b><br><br>");

                    if (ti.sql_after_edit != null && ti.sql_after_edit.Length > 0)
                    {
                        sql = ti.sql_after_edit + where;
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        rsp.Write("<br><b>Ediçoes posteriores executadas</b>");
                    }


                }
                catch (Exception e)
                {
                    rsp.Write("<b>Erro ao actualizar</b>");
                    rsp.Write("<br>" + HttpUtility.HtmlEncode(sql));
                    rsp.Write("<br>" + HttpUtility.HtmlEncode(e.Message));
                }
                cmd = con.CreateCommand();
                // The record is re-read by valPK after the update, whatever its outcome, and
                // listed with html_extra_tr/td attributes.
                cmd.CommandText = ti.sql_select + " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                reader = cmd.ExecuteReader();

                rsp.Write("<table width=\"100%\" border=\"0\" cellpadding=\"0\" cellspacing=\"0 class=\"fundo\"" + ti.html_extra_table + ">");
                if (reader.Read())
                {
                    for (int i = 0; i < ti.campos.Count; i++)
                    {

                        CampoInfo c = ti.campos[i];
                        String val = reader.GetValue(reader.GetOrdinal(c.nome)).ToString();
                        rsp.Write("<tr " + ti.html_extra_tr + " ><td align=\"right\"" + ti.html_extra_td + " >" +
                                                                   c.descricao + "</td>\n");
                        rsp.Write("<td align=\"left\"" + ti.html_extra_td + " >");
                        rsp.Write("&nbsp;&nbsp;&nbsp;" + c.getHTML(val, 0) + "</td></tr>\n");

                    }
                }
                rsp.Write("</table><br><br>\n");
                rsp.Write("<input class=\"botao\" name=\"\" type=\"button\" onClick=\"window.location='" + urlVoltar + "';\" value=\"Voltar\"><br><br><br>\n");
            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }

        }
        /// <summary>
        /// Performs the update without writing HTML and returns "OK" or an error message. Callers
        /// test that string instead of reading page output.
        /// </summary>
        public static String doUpdate(HttpRequest req, TabelaInfo ti, String valPK)
        {

            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;

            String result = "OK";

            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();

                String sql = "";
                for (int i = 0; i < ti.campos.Count; i++)
                {
                    CampoInfo c = ti.campos[i];
                    // Only non-key fields with non-zero tipoShow that were actually posted are
                    // set. Columns with no request parameter keep their stored value. There is no
                    // visibility check, no date conversion and no sql_after_edit step.
                    if (!c.isPK && c.tipoShow != 0)
                    {
                        String val = req.Params[c.nome];
                        if (val != null)
                        {
                            val = c.getValorSQL(val);
                            sql += c.nome + "=" + val + ",";
                        }
                    }
                }
                // If no field was posted, this Substring throws outside the inner try. The
                // exception then reaches the caller instead of becoming a result string.
                sql = sql.Substring(0, sql.Length - 1);
                String where = " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                sql = ti.sql_update + " " + sql + where;
                try
                {
                    cmd.CommandText = sql;
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // Only failures of Open or of the update itself are turned into the returned
                    // message.
                    result = "Erro ao actualizar:" + e.Message;
                }
            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }
            return result;

        }
        /// <summary>
        /// Inserts a row from the posted values of visible fields with non-zero tipoShow. It then
        /// shows the new row, looked up by the key value that was inserted.
        /// </summary>
        public static void doInsert(HttpRequest req, HttpResponse rsp, TabelaInfo ti, String urlVoltar)
        {

            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;
            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String sql = "";
                String values = "";
                String idInserido = null;
                for (int i = 0; i < ti.campos.Count; i++)
                {
                    CampoInfo c = ti.campos[i];
                    if (c.visivel && c.tipoShow != 0)
                    {
                        String val = c.getValorSQL(req.Params[c.nome]);
                        sql += c.nome + ",";
                        values += val + ",";
                        if (c.isPK)
                        {
                            // Keeps the key's SQL literal so the inserted row can be re-read. If
                            // the key is not among the inserted columns, idInserido stays null.
                            idInserido = val;
                        }
                    }
                }
                sql = sql.Substring(0, sql.Length - 1);
                values = values.Substring(0, values.Length - 1);

                sql = ti.sql_insert + "(" + sql + ") values(" + values + ")";


                rsp.Write("<link href=estilos.css rel=stylesheet type=text/css>");
                rsp.Write("<body>");
                rsp.Write("<table width=\"900\" border=\"0\" align=\"left\" cellpadding=\"0\" cellspacing=\"0\">");
                rsp.Write("<tr><td width=\"84\">&nbsp;</td><td width=\"816\" class=\"fundo\">&nbsp;</td></tr>");
                rsp.Write("<tr> <td>&nbsp;</td><td class=\"fundo\" align=\"center\"><br><br>");
                try
                {
                    cmd.CommandText = sql;
                    con.Open();
                    cmd.ExecuteNonQuery();
                    rsp.Write("<b>Registo inserido</b><br><br>");
                }
                catch (Exception e)
                {
                    rsp.Write("<b>Erro ao inserir</b>");
                    rsp.Write("<br>" + HttpUtility.HtmlEncode(sql));
                    rsp.Write("<br>" + HttpUtility.HtmlEncode(e.Message));
                }
                // Without a key value, nothing after the opening markup is written: no row
                // listing, no back button and no closing tags.
                if (idInserido != null)
                {
                    cmd = con.CreateCommand();
                    // idInserido is already in the form getValorSQL produced, so it goes into the
                    // WHERE directly. The query runs even when the insert failed, and then shows
                    // any existing row with that key.
                    cmd.CommandText = ti.sql_select + " where " + ti.campoPK.nome + "=" + idInserido;
                    reader = cmd.ExecuteReader();

                    rsp.Write("<table width=\"100%\" border=\"0\" cellpadding=\"0\" cellspacing=\"0 class=\"fundo\"" + ti.html_extra_table + ">");
                    if (reader.Read())
                    {
                        for (int i = 0; i < ti.campos.Count; i++)
                        {

                            CampoInfo c = ti.campos[i];
                            String val = reader.GetValue(reader.GetOrdinal(c.nome)).ToString();
                            rsp.Write("<tr " + ti.html_extra_tr + " ><td align=\"center\"" + ti.html_extra_td + " >" + c.descricao + "</td>");
                            rsp.Write("<td align=\"center\"" + ti.html_extra_td + " >");
                            rsp.Write(c.getHTML(val, 0) + "</td></tr>");
                        }
                    }
                    rsp.Write("</table><br><br>");
                    rsp.Write("<input class=\"botao\" name=\"\" type=\"button\" onClick=\"window.location='" + urlVoltar + "';\" value=\"Voltar\"><br><br><br>");
                    rsp.Write("</td></tr></table>");
                    rsp.Write("</body>");
                }
            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }

        }
        /// <summary>
        /// Behaves like the previous doInsert, except that the key column is written only when
        /// alteraPK is true. The output uses the lista-* striped table style.
        /// </summary>
        public static void doInsert(HttpRequest req, HttpResponse response, TabelaInfo ti, String urlVoltar, bool alteraPK)
        {

            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;

            int cnt = 0;

            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String sql = "";
                String values = "";
                String idInserido = null;
                for (int i = 0; i < ti.campos.Count; i++)
                {
                    CampoInfo c = ti.campos[i];
                    if (c.visivel)
                    {
                        if (!c.isPK || alteraPK)
                        {
                            if (c.tipoShow != 0)
                            {
                                String val = c.getValorSQL(req.Params[c.nome]);
                                sql += c.nome + ",";
                                values += val + ",";
                                if (c.isPK)
                                {
                                    idInserido = val;
                                }
                            }
                        }
                    }
                }
                sql = sql.Substring(0, sql.Length - 1);
                values = values.Substring(0, values.Length - 1);

                sql = ti.sql_insert + "(" + sql + ") values(" + values + ")";

                // The table opened here is closed only inside the idInserido branch below. When
                // the key was not inserted, it is left open.
                response.Write("<table width='50%'>\n");
                try
                {
                    cmd.CommandText = sql;
                    con.Open();
                    cmd.ExecuteNonQuery();

                    response.Write("<tr class='lista-cab'><td colspan='2'>Registo inserido</td></tr>\n");

                }
                catch (Exception e)
                {
                    response.Write("<tr class='lista-cab'><td colspan='2'><b>Erro ao inserir</b></td></tr>\n");
                    response.Write("<tr class='lista-cab'><td colspan='2'>" + HttpUtility.HtmlEncode(sql) + "</td></tr>\n");
                    response.Write("<tr class='lista-cab'><td colspan='2'>" + HttpUtility.HtmlEncode(e.Message) + "</td></tr>\n");
                }
                if (idInserido != null)
                {
                    cmd = con.CreateCommand();
                    cmd.CommandText = ti.sql_select + " where " + ti.campoPK.nome + "=" + idInserido;
                    reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        for (int i = 0; i < ti.campos.Count; i++)
                        {

                            CampoInfo c = ti.campos[i];
                            String val = reader.GetValue(reader.GetOrdinal(c.nome)).ToString();
                            // cnt counts written rows so the stripes alternate, and every field is
                            // listed in mode 0.
                            response.Write("<tr class='lista-linha" + (cnt % 2) + "'><td>" + c.descricao + "</td><td>" + c.getHTML(val, 0) + "</td></tr>\n");
                            cnt++;
                        }
                    }
                    response.Write("<tr class='lista-linha1'><td colspan='2'>&nbsp;</td></tr>\n");
                    response.Write("<tr class='lista-linha1'><td colspan='2'><input class=\"botao\" name=\"\" type=\"button\" onClick=\"window.location='" + urlVoltar + "';\" value=\"Voltar\">\n");
                    response.Write("</table>\n");
                }
            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }

        }

        /// <summary>
        /// Inserts the posted values and returns the new record's key, or -1 when none is found. It
        /// does not catch exceptions, so database errors reach the caller after the connection is
        /// released.
        /// </summary>
        public static int doInsert(HttpRequest req, TabelaInfo ti, String colNameRet)
        {


            IDbConnection con = null;
            IDbCommand cmd = null;

            int result = -1;

            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();

                String sql = "";
                String values = "";
                String where = "";


                for (int i = 0; i < ti.campos.Count; i++)
                {
                    CampoInfo c = ti.campos[i];
                    // Only tipoShow and the presence of a posted value decide which fields are
                    // inserted, with no visibility or key check. A posted key is therefore
                    // inserted too.
                    if (c.tipoShow != 0)
                    {
                        String val = req.Params[c.nome];
                        if (val != null)
                        {
                            val = c.getValorSQL(val);
                            sql += c.nome + ",";
                            values += val + ",";

                            where += (where.Length > 0 ? " and " : "") + c.nome + "=" + val;
                        }
                    }
                }
                // If nothing was posted, sql is empty and Substring(0,-1) throws
                // ArgumentOutOfRangeException before any statement runs.
                sql = sql.Substring(0, sql.Length - 1);
                values = values.Substring(0, values.Length - 1);

                sql = ti.sql_insert + "(" + sql + ") values(" + values + ")";

                cmd.CommandText = sql;
                con.Open();
                cmd.ExecuteNonQuery();

                // With posted a and b this becomes "select max(id) from t where a=va and b=vb",
                // with the key's nome and the table's nome. If identical rows already exist, the
                // highest key among them is returned.
                sql = "select max(" + ti.campoPK.nome + ") from " + ti.nome + " where " + where;

                cmd.CommandText = sql;
                IDataReader reader = cmd.ExecuteReader();

                if (reader.Read())
                {
                    // GetInt32 expects the key column to hold an int. result stays -1 when Read
                    // returns no row.
                    result = reader.GetInt32(0);
                }
                reader.Close();
            }
            finally
            {

                if (con != null) ti.releaseCon();

            }

            return result;
        }

        /// <summary>
        /// Deletes the record keyed by valPK, then runs sql_after_edit with the same WHERE. It
        /// always writes a status page with a back button.
        /// </summary>
        public static void doDelete(HttpRequest req, HttpResponse rsp, TabelaInfo ti, String valPK, String urlVoltar)
        {

            IDbConnection con = null;
            IDbCommand cmd = null;
            IDataReader reader = null;
            try
            {
                con = ti.getCon();
                cmd = con.CreateCommand();
                String where = " where " + ti.campoPK.nome + "=" + ti.campoPK.getValorSQL(valPK);
                // For example, sql_delete "delete from t" gives "delete from t  where id=...",
                // where the doubled space comes from where's own leading blank.
                String sql = ti.sql_delete + " " + where;

                rsp.Write("<link href=estilos.css rel=stylesheet type=text/css>");
                rsp.Write("<body>");
                rsp.Write("<table width=\"900\" border=\"0\" align=\"left\" cellpadding=\"0\" cellspacing=\"0\">");
                rsp.Write("<tr><td width=\"84\">&nbsp;</td><td width=\"816\" class=\"fundo\">&nbsp;</td></tr>");
                rsp.Write("<tr> <td>&nbsp;</td><td class=\"fundo\" align=\"center\"><br><br><br>");
                try
                {
                    cmd.CommandText = sql;
                    // Open is skipped when getCon already returned an open connection.
                    if (con.State != System.Data.ConnectionState.Open)
                        con.Open();

                    cmd.ExecuteNonQuery();
                    rsp.Write("<b>Registo apagado</b><br><br><br>");
                    // Runs only after the delete succeeded, with the same key condition. A failure
                    // here is reported by the catch together with this statement's text.
                    if (ti.sql_after_edit != null && ti.sql_after_edit.Length > 0)
                    {
                        sql = ti.sql_after_edit + where;
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                        rsp.Write("<br><b>Ediçoes posteriores executadas</b>");
                    }
                }
                catch (Exception e)
                {
                    rsp.Write("<b>Erro ao apagar</b>");
                    rsp.Write("<br>" + HttpUtility.HtmlEncode(sql));
                    rsp.Write("<br>" + HttpUtility.HtmlEncode(e.Message));
                }

                // The back button is written whether or not the delete succeeded, after the
                // success or error lines above.
                rsp.Write("<input class=\"botao\" name=\"\" type=\"button\" onClick=\"window.location='" + urlVoltar + "';\" value=\"Voltar\"><br><br><br>");
                rsp.Write("</td></tr></table></body>");
            }
            finally
            {

                if (reader != null) reader.Close();
                if (con != null) ti.releaseCon();

            }
        }

    }
}
