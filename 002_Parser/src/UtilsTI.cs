/*
 * Static helpers that build table definitions from database metadata and parse stored values.
 * criaTabelaInfoGlobal scans the SQL Server catalog once and writes one XML definition per table
 * or view through criaTabelaInfo, in the attribute format ConfigParser reads. ValidaTI brings an
 * existing TabelaInfo into line with the columns its select returns, and GetTabelaInfo builds a
 * read-only definition straight from a data reader. All three map .NET type names the same way:
 * Decimal, Double, Int16, Int32 and Byte become number, DateTime becomes date, and everything else
 * becomes text. The LeNo* helpers return false, 0 or 0.0 instead of throwing.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Collections.Generic;

namespace Parser
{
    public class UtilsTI
    {
        public UtilsTI()
        {
        }

        /// <summary>
        /// Cria os XML de ligação às tabelas da BD
        /// </summary>
        public static void criaTabelaInfoGlobal(string dirXML, CacheTabelaInfo cti)
        {
            // Generation runs only when the directory is missing. If the directory already exists,
            // even empty, nothing is written.
            if (!Directory.Exists(dirXML))
            {
                Directory.CreateDirectory(dirXML);
                // sysobjects rows with xtype 'U' are user tables and rows with 'V' are views. The
                // first column of each row is read as the object name.
                IDataReader dr_sysobjs =
                    getDataReader(cti, "select * from sysobjects where xtype='U' or xtype='V'");
                
                while(dr_sysobjs.Read())
                {
                    string nome_tabela = dr_sysobjs.GetString(0);
                    // The condition 1=0 returns no rows but still yields the full column metadata.
                    string sql = "select * from " + nome_tabela + " where 1=0";
                    IDataReader dr_tabela = getDataReader(cti, sql);
                    
                    // The object name is used both as the file name and as the description.
                    criaTabelaInfo(dirXML, nome_tabela, nome_tabela, dr_tabela);
                    dr_tabela.Close();
                }

                dr_sysobjs.Close();                
            }
        }

        public static void criaTabelaInfo(string dirXML, string nome, string desc, IDataReader dr_tabela)
        {
            DataTable schema = dr_tabela.GetSchemaTable();
            // Files built from a reader are always written as ISO-8859-1.
            criaTabelaInfo(dirXML, nome, desc, "ISO-8859-1", schema);

        }

        public static void criaTabelaInfo(string dirXML, string nome, string desc, string Encoding,
            DataTable schema)
        {
            int indexNome = schema.Columns.IndexOf("ColumnName");
            int indexIsKey = schema.Columns.IndexOf("IsKey");
            int indexTipoDados = schema.Columns.IndexOf("DataType");
            // false means an existing file of the same name is overwritten.
            StreamWriter wr = new StreamWriter(dirXML + "/" + nome + ".xml", false, System.Text.Encoding.GetEncoding(Encoding));
            wr.WriteLine("<?xml version=\"1.0\" encoding=\""+Encoding+"\"?>");

            wr.WriteLine("<tabela\n" +
                "  nome=\"" + nome + "\"\n" +
                " descricao=\"" + desc + "\"\n" +
                "  sql_select=\"select * from " + nome + "\">");

            for (int x = 0; x < schema.Rows.Count; x++)
            {
                int tipoDados = CampoInfo.TIPO_TEXTO;
                string tipo = schema.Rows[x].ItemArray[indexTipoDados].ToString();
                // A type name such as "System.Int32" is cut after the first dot to "Int32". Types
                // not listed, such as Int64 or Single, end up as text.
                tipo = tipo.Substring(tipo.IndexOf('.') + 1);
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

                // IsKey may be DBNull or missing, in which case the conversion throws and the
                // column is written without pk.
                try
                {
                    if (System.Convert.ToBoolean(schema.Rows[x].ItemArray[indexIsKey]))
                    {
                        pk = "1";
                    }
                }
                catch (System.Exception) { }

                string cn = schema.Rows[x].ItemArray[indexNome].ToString();
                // The description replaces underscores with spaces, and tipoShow 1 renders the
                // field as a text input.
                wr.WriteLine("  <campo nome=\"" + cn + "\" descricao=\"" + cn.Replace('_',' ') + "\" tipoShow=\"1\" tipoDados=\""
                    + tipoDados + "\" " +
                    (pk == null ? "" : "pk=\"1\" ") + ">");
                wr.WriteLine("  </campo>");


            }
            wr.WriteLine("</tabela>");
            wr.Close();
        }



        /// <summary>
        /// bool.Parse accepts "True" or "false" in any case, which matches what bool.ToString
        /// writes in GravaProjecto. Anything else, including null, gives false.
        /// </summary>
        public static bool LeNoBoolean(string val)
        {
            try
            {
                return bool.Parse(val);
            }
            catch (Exception) { return false; }

        }

        public static double LeNoDouble(string val)
        {
            try
            {
                return double.Parse(val);
            }
            catch (Exception) { return 0.0; }
        }

        /// <summary>
        /// A null, non-numeric or out-of-range value gives 0.
        /// </summary>
        public static int LeNoInt(string val)
        {
            try
            {
                return int.Parse(val);
            }
            catch (Exception) { return 0; }

        }

        /// <summary>
        /// The connection is opened unconditionally, so getDefaultCon must return a closed one.
        /// With CloseConnection, closing the returned reader also closes the connection, so the
        /// caller must close it.
        /// </summary>
        public static IDataReader getDataReader(CacheTabelaInfo cti, string sql)
        {
            IDbConnection con;
            IDbCommand dbcmd=null;
            con = cti.getDefaultCon();
            dbcmd = con.CreateCommand();
            dbcmd.CommandText = sql;
            con.Open();
            return dbcmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Returns false on any failure, including opening the connection or running sql_select,
        /// and true otherwise. Fields are reconciled only when the column count differs. For
        /// example, with campos a and b and a query returning a, b and c, c is added and nothing is
        /// removed. A rename that keeps the count the same goes undetected.
        /// </summary>
        public static bool ValidaTI(TabelaInfo ti, IDbConnection con)
        {
            IDataReader reader = null;
            try
            {
                IDbCommand command = null;
                if (con.State != ConnectionState.Open)
                    con.Open();

                command = con.CreateCommand();
                command.CommandText = ti.sql_select;
                reader = command.ExecuteReader();
                // verifica se algum campo foi acrescentado
                if (reader.FieldCount != ti.campos.Count)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (ti.getCampo(reader.GetName(i)) == null)
                        {
                            CampoInfo c = new CampoInfo(ti);
                            c.descricao = c.nome = reader.GetName(i);
                            int tipo = CampoInfo.TIPO_TEXTO;
                            string tp = reader.GetFieldType(i).ToString();
                            tp = tp.Substring(tp.IndexOf('.') + 1);
                            if (tp.Equals("Decimal") || tp.Equals("Double") ||
                                tp.Equals("Int16") || tp.Equals("Int32") || tp.Equals("Byte")
                                )
                            {
                                tipo = CampoInfo.TIPO_NUMERO;
                            }
                            if (tp.Equals("DateTime"))
                            {
                                tipo = CampoInfo.TIPO_DATA;
                            }
                            c.tipoDados = tipo;
                            ti.campos.Add(c);
                        }
                    }
                    // The loop walks a copy because removing from ti.campos while enumerating it
                    // would throw.
                    foreach (CampoInfo c in new List<CampoInfo>(ti.campos))
                    {
                        bool existe = false;
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (c.nome == reader.GetName(i))
                            {
                                existe = true;
                            }
                        }
                        if (!existe)
                        {
                            ti.campos.Remove(c);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return true;
         

        }

        /// <summary>
        /// Devolve um TabelaInfo dado o DataReader e o nome da tabela
        /// </summary>
        public static TabelaInfo GetTabelaInfo(CacheTabelaInfo cti, string Nome, IDataReader dr)
        {
            // The definition is read-only (editavel false), assumes SQL Server, and takes its SQL
            // prefixes from the table name.
            TabelaInfo ti = new TabelaInfo(cti.connectionPool);
            ti.nome = Nome;
            ti.descricao = Nome;
            ti.sql_select = "select * from " + Nome;
            ti.editavel = false;
            ti.identificavel = true;
            ti.sql_delete = "delete from "+Nome;
            ti.sql_insert = "insert into "+Nome;
            ti.sql_update = "insert into "+Nome;
            ti.tipo_bd = TabelaInfo.TIPO_SQL_SERVER;

            for (int x = 0; x < dr.FieldCount; x++)
            {
                // Informações sobre o campo
                    CampoInfo ci = new CampoInfo(ti);
                    ci.nome = dr.GetName(x);
                    ci.descricao = ci.nome;
                    ci.isDesc = false;
                    ci.look = 0;
                    int tipo = CampoInfo.TIPO_TEXTO;
                    string tp = dr.GetFieldType(x).ToString();
                    tp = tp.Substring(tp.IndexOf('.') + 1);
                    if (tp.Equals("Decimal") || tp.Equals("Double") || 
                        tp.Equals("Int16") || tp.Equals("Int32") || tp.Equals("Byte")
                        )
                    {
                        tipo = CampoInfo.TIPO_NUMERO;
                    }
                    if (tp.Equals("DateTime"))
                    {
                        tipo = CampoInfo.TIPO_DATA;
                    }
                    ci.tipoDados = tipo;
                    ci.tipoShow = 1;
                    ci.user_visivel = true;
                    ci.visivel = true;
                    ti.campos.Add(ci);

            }
            // The first column is marked as the primary key. A reader with no columns makes this
            // throw ArgumentOutOfRangeException.
            ti.campos[0].isPK = true;
            return ti;
        }


    }
}
