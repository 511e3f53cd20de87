/*
 * Hands out one database connection per pool object, built from a TabelaInfo's provider code and
 * credentials, and closes it again on request. getCon keeps the connection in con and returns that
 * same object while it is open, so every TabelaInfo sharing a pool shares the connection. Once
 * releaseCon has closed it, the next getCon builds a fresh one from the settings of the TabelaInfo
 * passed in. getCon never opens the connection; callers open it themselves.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Web;

namespace Parser
{
    public class BaseConnectionPool
    {

        /// <summary>
        /// The single connection this pool hands out; it is null until the first getCon.
        /// </summary>
        protected IDbConnection con;

        public BaseConnectionPool() { }

        /// <summary>
        /// While con is open it is returned as is and ti is not consulted, so a connection built
        /// from one table's settings is also given to other tables using this pool. Any failure,
        /// such as a connection string the provider rejects, is printed and rethrown as a plain
        /// Exception whose message names ti.xmlFile.
        /// </summary>
        public virtual IDbConnection getCon(TabelaInfo ti)
        {
            string msg;
            try {
                if (con == null) {
                    // The connection type is picked from tipo_bd whenever the connection is created:
                    // on first use and each time it is found closed.
                    switch (ti.tipo_bd) {
                        case 1: // Oracle
                            con = new OracleConnection("Data Source=" + ti.bd + "; User ID=" + ti.dbc_user + "; Password=" + ti.dbc_pass + ";");
                            break;
                        case 2: // OLE DB
                            con = new OleDbConnection("Provider=" + ti.driver + "; Data Source=Server; User ID=" + ti.dbc_user + "; Password=" + ti.dbc_pass + "; Initial Catalog=" + ti.bd + ";");
                            break;
                        case 3: // Oracle OLE DB
                            con = new OleDbConnection("Provider=" + ti.driver + "; Data Source= " + ti.bd + "; User ID=" + ti.dbc_user + "; Password=" + ti.dbc_pass + ";");
                            break;
                        case 4: // Access OLE DB
                            con = new OleDbConnection("Provider=" + ti.driver + "; Data Source=" + ti.path_bd + "; User ID=" + ti.dbc_user + "; Password=" + ti.dbc_pass + ";");
                            break;
                        case 5: // SQL Server ODBC
                            con = new OdbcConnection("Driver=" + ti.driver + "; Server=Server; Database=" + ti.bd + "; Uid=" + ti.dbc_user + "; Pwd=" + ti.dbc_pass + ";");
                            break;
                        case 6: // MySQL ODBC
                            con = new OdbcConnection("Driver=" + ti.driver + "; Server=Server; Uid=" + ti.dbc_user + "; Pwd=" + ti.dbc_pass + ";");
                            break;
                        case 7: // Access ODBC
                            con = new OdbcConnection("Driver=" + ti.driver + "; Dbq=" + ti.path_bd + "; Uid=" + ti.dbc_user + "; Pwd=" + ti.dbc_pass + ";");
                            break;
                        // Codes outside 1 to 7 build a SqlConnection with path_bd as the server.
                        // This includes 0, which is TIPO_SQL_SERVER and the default tipo_bd.
                        default:
                            con = new SqlConnection("Data Source = " + ti.path_bd + "; User ID =" + ti.dbc_user + "; Password =" + ti.dbc_pass + ";Initial Catalog =" + ti.bd + ";");
                            break;
                    }
                } else if (con.State.ToString().CompareTo("Closed") == 0) {
                    // A closed connection (releaseCon disposes it) is made again from the current
                    // settings, with its provider's connection string.
                    con = null;
                    return getCon(ti);
                }

                return con;
            } catch (Exception e) {
                msg = "Erro ao obter a ligacao de base de dados para a tabela " + ti.xmlFile + "\n" + e.Message;
                Console.WriteLine(msg);
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Closes and disposes con but keeps the reference, so the next getCon finds it closed and
        /// rebuilds it. Errors are only written to standard error and are never thrown.
        /// </summary>
        public void releaseCon(TabelaInfo ti) {
            try {
                if (con != null) {
                    con.Close();
                    con.Dispose();
                }

            }catch (Exception e) {
                Console.Error.WriteLine("Erro ao fechar a sessao : " + e.Message);
            }
        }

        /// <summary>
        /// Edit permission comes from the flag on the given TabelaInfo, not from the connection.
        /// </summary>
        public bool podeEditar(TabelaInfo ti){
            return ti.podeEdit;
        }
    }
}
