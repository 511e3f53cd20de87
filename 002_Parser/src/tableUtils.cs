/*
 * Web helpers. criaGrid fills an ASP.NET DataGrid from a TabelaInfo, and criaTabelaInfoDB records
 * a table and its columns in the "tabela" and "campo" configuration tables of a database, as an
 * alternative to XML files. The grid gets a leading zoom-link column, then one bound column per
 * field that the user's profile can see, and is bound to the first table of the DataSet.
 * criaTabelaInfoDB writes only when the table is not yet registered, and reads column metadata
 * from the data reader it is given.
 */
using System;
using System.Web;
using System.Data;
using System.Web.UI.WebControls;

namespace Parser
{
    public class tableUtils : System.Web.HttpApplication
    {
        public static Random r = new Random();

        /// <summary>
        /// Cria uma DataGrid com base numa TabelaInfo
        /// </summary>
        public static void criaGrid(DataGrid dg, TabelaInfo ti, DataSet ds, string perfil_user, string campo_id)
        {

            // Each row gets an image link whose URL puts the campo_id value into fazZoom({0})
            // without quotes, so the value reaches the script as a literal.
            HyperLinkColumn dgc = new HyperLinkColumn();
            dgc.DataNavigateUrlFormatString = "javascript:fazZoom({0})";
            dgc.Text = "<img src='imagens/ZoomElementos.gif' border='0' alt='Ver no mapa'>";
            dgc.HeaderText = "";
            dgc.DataNavigateUrlField = campo_id;
            dgc.DataTextFormatString = "{0:c}";
            dgc.HeaderStyle.CssClass = "topo";
            dg.Columns.Add(dgc);
            for (int i = 0; i < ti.campos.Count; i++)
            {
                CampoInfo c = ti.campos[i];
                // A column appears only when the profile allows it and the field is marked
                // user_visivel.
                if (c.visivelNoPerfil(perfil_user) && c.user_visivel)
                {
                    BoundColumn dgc2 = new BoundColumn();
                    dgc2.HeaderText = c.descricao;
                    dgc2.DataField = c.nome;
                    dgc2.HeaderStyle.CssClass = "topo";
                    if (c.tipoDados == CampoInfo.TIPO_DATA)
                    {
                        // Date columns use the field's ShortDatePattern, for example
                        // "{0:dd/MM/yyyy}".
                        dgc2.DataFormatString = "{0:" + c.fmt_dt.ShortDatePattern + "}";
                    }
                    dg.Columns.Add(dgc2);
                }
            }
            // The DataSet must hold at least one table, and only its first table is bound.
            dg.DataSource = ds.Tables[0];
            dg.DataBind();
        }



        public static void criaTabelaInfoDB(string nome_tabela, IDataReader dr_tabela, IDbConnection config_con)
        {
            int tipoDados = CampoInfo.TIPO_TEXTO;
            IDataReader dr_config = null;
            try
            {
                dr_tabela.Read();
                DataTable schema = dr_tabela.GetSchemaTable();
                int indexNome = schema.Columns.IndexOf("ColumnName");
                int indexIsKey = schema.Columns.IndexOf("IsKey");
                int indexTipoDados = schema.Columns.IndexOf("DataType");
                // Single quotes in the name are doubled, so the name can sit inside SQL string
                // literals.
                string nome_sql = (nome_tabela ?? "").Replace("'", "''");
                
                IDbCommand createCommand = config_con.CreateCommand();
                createCommand.CommandText =
                    "SELECT * FROM tabela WHERE nome = '" + nome_sql + "'";
                if (config_con.State != ConnectionState.Open)
                    config_con.Open();
                dr_config = createCommand.ExecuteReader();
                // A table that is already registered is left unchanged, and none of its columns
                // are inserted.
                if (!dr_config.Read())
                {
                    dr_config.Close();

                    createCommand.CommandText = "INSERT INTO tabela(nome,descricao,sql_select,sql_update,sql_insert,sql_delete,versao) " +
                        "VALUES('" + nome_sql + "','" + nome_sql + "','select * from " + nome_sql + "'," +
                        "'update " + nome_sql + " set','insert into " + nome_sql + "','delete from " + nome_sql + "',0)";

                    // The connection is closed after each statement and reopened before the next.
                    createCommand.ExecuteReader();
                    config_con.Close();


                    for (int x = 0; x < schema.Rows.Count; x++)
                    {
                        tipoDados = CampoInfo.TIPO_TEXTO;
                        string tipo = schema.Rows[x].ItemArray[indexTipoDados].ToString().Substring(schema.Rows[x].ItemArray[indexTipoDados].ToString().IndexOf('.') + 1);
                        if (tipo.Equals("Decimal") || tipo.Equals("Double") ||
                            tipo.Equals("Int16") || tipo.Equals("Int32") || tipo.Equals("Byte")
                            )
                        {
                            tipoDados = CampoInfo.TIPO_NUMERO;
                        }
                        if (tipo.Equals("DateTime"))
                        {
                            tipoDados = CampoInfo.TIPO_DATA;
                        }

                        string pk = null;
                        // Unlike UtilsTI, a DBNull IsKey is not caught here; the exception reaches
                        // the caller.
                        if (Convert.ToBoolean(schema.Rows[x].ItemArray[indexIsKey]))

                        {
                            pk = "1";
                        }

                        string nome_campo = schema.Rows[x].ItemArray[indexNome].ToString().Replace("'", "''");
                        // When pk is null, the concatenation stores an empty string. ordem numbers
                        // columns from 1 in schema order.
                        createCommand.CommandText = "INSERT INTO campo(tabela,nome,descricao,tipoShow,tipoDados,pk,visivel,ordem) " +
                            "VALUES('" + nome_sql + "','" + nome_campo + "'," +
                            "'" + nome_campo + "',1,'" + tipoDados + "','" + pk + "',1," + (x + 1) + ")";
                        if (config_con.State != ConnectionState.Open)
                            config_con.Open();
                        createCommand.ExecuteReader();
                        config_con.Close();
                        dr_tabela.Read();


                    }

                }
            }
            catch (System.Exception)
            {
                // Errors go back to the caller, and the finally block still closes the
                // configuration reader.
                throw;
            }
            finally
            {
                if (dr_config != null)
                    dr_config.Close();
            }
        }
    }
}
