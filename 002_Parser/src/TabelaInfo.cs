/*
 * Describes one table: its connection settings, the SQL texts and HTML extras used around it, and
 * its ordered list of CampoInfo fields. Connections come from and return to a BaseConnectionPool,
 * which is created on demand when none was given. Fields can be found by index, name or
 * description, and ValidaTabelaInfo checks the list against a database schema. The whole
 * definition can be written to and read back from a TabelaInfo XML element.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Parser
{
	public class TabelaInfo
	{

		/// <summary>
		/// Shown in the error message that BaseConnectionPool.getCon throws.
		/// </summary>
		public string xmlFile = "";

		public static int TIPO_SQL_SERVER = 0;

		public string dirBase;
		public bool enableDebug = true;

		public string path_bd;
		public string bd;
		public string driver;
		/// <summary>
		/// Set by ValidaTabelaInfo; it is true only when the schema and the field list match both
		/// ways.
		/// </summary>
		public bool validado = false;
		/// <summary>
		/// Version of the source: the XML file's write time as a file time, or the versao column
		/// when loaded from the database. CacheTabelaInfo compares it to decide whether to reload.
		/// </summary>
		public long lastModified = 0;
		public bool editavel = false;

		public string dbc_user = "";
		public string dbc_pass = "";
		/*
		* As SQLs existentes no XML
		*/
		public string sql_select = "";
		public string sql_update = "";
		public string sql_insert = "";
		public string sql_after_edit = "";
		public string sql_delete = "";
		public string page_rows = "";

		public string html_extra_table ="";
		public string html_extra_th = "";
		public string html_extra_tr = "";
		public string html_extra_td = "";

		public string nome = "";
		public string descricao = "";
		/// <summary>
		/// Ordered fields; a field's position is the index used by getCampo(int) and getHTMLCampo.
		/// </summary>
		public List<CampoInfo> campos = new List<CampoInfo>();
		/// <summary>
		/// A separate field list searched by getCampoUser; CarregaProjecto also removes replaced
		/// fields from it.
		/// </summary>
		public ArrayList camposUser = new ArrayList();
		public string permissao = "";
		public CampoInfo campoPK;
		public CampoInfo campoDesc;
		public int tipo_bd = TIPO_SQL_SERVER;
		public BaseConnectionPool connectionPool;
		public bool identificavel = true;
		public bool podeEdit = false;

		/*
		* Gerar uma conexao de base de dados a ser usada pela classe
		*/
		protected IDbConnection con;

		public TabelaInfo(BaseConnectionPool connectionPool) {
			this.connectionPool = connectionPool;
		}

		public void clear() {
			campos.Clear();
		}

		/// <summary>
		/// Creates a default pool when none exists, then keeps the pool's result in con and returns
		/// it as given, possibly still closed.
		/// </summary>
		public IDbConnection getCon() {
			if (connectionPool == null) {
				connectionPool = new BaseConnectionPool();
			}
			return con = connectionPool.getCon(this);
		}

		/// <summary>
		/// Does nothing without a pool and never creates one.
		/// </summary>
		public void releaseCon() {
			if (connectionPool != null) {
				connectionPool.releaseCon(this);
			}
		}

		public CampoInfo getCampoUser(int idx) {
			return (CampoInfo)camposUser[idx];
		}

        public int NumCamposVisiveis
        {
            get
            {
                int NumCampos = 0;
                foreach (CampoInfo campo in campos)
                {
                    if (campo.visivel) NumCampos++;
                }

                return NumCampos;
            } 
        }

		/// <summary>
		/// Matches names case-insensitively through ToLower and returns the first match, or null.
		/// </summary>
		public CampoInfo getCampoUser(string nome){
			CampoInfo ci = null;
			CampoInfo atual;
			for (int i=0; i < camposUser.Count; i++) {
				atual = (CampoInfo)camposUser[i];
				if (atual.nome.ToLower()==nome.ToLower()) {
					ci = atual;
					break;
				}
			}
			return ci;
		}

		public CampoInfo getCampo(int idx){
			return campos[idx];
		}

		/// <summary>
		/// Returns the first field whose name matches ignoring case, or null; e.g. "ID" finds a
		/// field named "id".
		/// </summary>
		public CampoInfo getCampo(string nome){
			CampoInfo ci = null;
			CampoInfo atual;
			for (int i=0; i < campos.Count; i++) {
				atual = campos[i];
				if (String.Compare(nome,atual.nome,true) == 0) {
					ci = atual;
					break;
				}
			}
			return ci;
		}


		/// <summary>
		/// Same search as getCampo(string), but on descricao.
		/// </summary>
		public CampoInfo getCampoByDesc(string desc){
			CampoInfo ci = null;
			CampoInfo atual;
			for (int i=0; i < campos.Count; i++) {
				atual = campos[i];
				if (String.Compare(desc,atual.descricao,true) == 0) {
					ci = atual;
					break;
				}
			}
			return ci;
		}


		/// <summary>
		/// Needs connectionPool set, either by the constructor or by an earlier getCon. The answer
		/// is this object's podeEdit.
		/// </summary>
		public bool podeEditar() {
			return connectionPool.podeEditar(this);
		}

		/// <summary>
		/// campo must name an existing field, since getCampo returns null otherwise and the call
		/// throws.
		/// </summary>
		public string getHTMLCampo(IDataReader dr, string campo, int tShow) {
			return getCampo(campo).getHTML(dr, tShow);
		}

		public string getHTMLCampo(IDataReader dr, string campo) {
			return getCampo(campo).getHTML(dr);
		}
		public string getHTMLCampo(IDataReader dr, int idxCampo) {
			return getCampo(idxCampo).getHTML(dr);
		}

		public string getHTMLCampo(IDataReader dr, int idxCampo, int tShow) {
			return getCampo(idxCampo).getHTML(dr, tShow);
		}

		/// <summary>
		/// Cross-checks schema columns against the fields and returns one "\n"-prefixed line per
		/// mismatch, or "" when all match. Example: columns {id, nome} against fields {id, data}
		/// reports "nome" as missing from the XML and "data" as missing from the table, and sets
		/// validado to false.
		/// </summary>
		public string ValidaTabelaInfo(DataTable schema) {
			string colName;
			CampoInfo ci;
			string msg = "";	//indica todos os campos com problemas

			// schema must have a ColumnName column, as the table returned by a data reader's
			// GetSchemaTable does.
			int clmnName = schema.Columns.IndexOf("ColumnName");
			int clmnType = schema.Columns.IndexOf("DataType");

			// All flags are reset first so leftovers from an earlier validation cannot mark a
			// field as found.
			validado = true;
			foreach (CampoInfo campo in campos) {
				campo.validado = false;
			}
			foreach (DataRow row in schema.Rows) {
				colName = row.ItemArray[clmnName].ToString();
				ci = getCampo(colName);
				if (ci == null) {
					msg += "\nCampo da tabela " + colName + " não existe no XML";
					validado = false;
				} else {
					ci.validado = true;
				}
			}
			foreach (CampoInfo campo in campos) {
				if (campo.validado == false) {
					msg += "\nCampo do XML " + campo.nome + " não existe na tabela";
					validado = false;
				}
			}
			return msg;
		}

        /// <summary>
        /// Writes a TabelaInfo element with every setting as an attribute: campoDesc and campoPK by
        /// field name or "" when unset, and booleans as True or False. Then each field writes one
        /// child through CampoInfo.GravaProjecto.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("TabelaInfo");
            wr.WriteAttributeString("bd",bd);
            wr.WriteAttributeString("campoDesc",campoDesc!=null ? campoDesc.nome : "");
            wr.WriteAttributeString("campoPK",campoPK!=null ? campoPK.nome : "");
            wr.WriteAttributeString("dbc_pass",dbc_pass);
            wr.WriteAttributeString("dbc_user",dbc_user);
            wr.WriteAttributeString("descricao",descricao);
            wr.WriteAttributeString("driver",driver);
            wr.WriteAttributeString("editavel",editavel.ToString());
            wr.WriteAttributeString("html_extra_table",html_extra_table);
            wr.WriteAttributeString("html_extra_td", html_extra_td);
            wr.WriteAttributeString("html_extra_th", html_extra_th);
            wr.WriteAttributeString("html_extra_tr", html_extra_tr);
            wr.WriteAttributeString("identificavel", identificavel.ToString());
            wr.WriteAttributeString("nome",nome);
            wr.WriteAttributeString("page_rows",page_rows);
            wr.WriteAttributeString("path_bd", path_bd);
            wr.WriteAttributeString("sql_after_edit",sql_after_edit);
            wr.WriteAttributeString("sql_delete",sql_delete);
            wr.WriteAttributeString("sql_insert",sql_insert);
            wr.WriteAttributeString("sql_select",sql_select);
            wr.WriteAttributeString("sql_update",sql_update);
            wr.WriteAttributeString("tipo_bd", tipo_bd.ToString());

            foreach (CampoInfo campo in campos)
            {
                campo.GravaProjecto(wr);
            }

            wr.WriteEndElement();
        }

        public void CarregaProjecto(XmlNode no)
        {
            CarregaProjecto(no, null);
        }

        /// <summary>
        /// Every attribute that GravaProjecto writes must be present; a missing one makes
        /// Attributes[...] null and the read throws.
        /// </summary>
        public void CarregaProjecto(XmlNode no, List<string> CamposValidos)
        {
            if (no == null) return;
            bd = no.Attributes["bd"].Value;
            // campoDesc and campoPK are touched only when already set, and then the existing
            // CampoInfo is renamed rather than another field chosen.
            if (campoDesc != null)
            {
                campoDesc.nome = no.Attributes["campoDesc"].Value;
            }
            if (campoPK != null)
            {
                campoPK.nome = no.Attributes["campoPK"].Value;
            }
            dbc_pass = no.Attributes["dbc_pass"].Value;
            dbc_user = no.Attributes["dbc_user"].Value;
            descricao = no.Attributes["descricao"].Value;
            driver = no.Attributes["driver"].Value;
            editavel = UtilsTI.LeNoBoolean(no.Attributes["editavel"].Value);
            html_extra_table = no.Attributes["html_extra_table"].Value;
            html_extra_td = no.Attributes["html_extra_td"].Value;
            html_extra_th = no.Attributes["html_extra_th"].Value;
            html_extra_tr = no.Attributes["html_extra_tr"].Value;
            identificavel = UtilsTI.LeNoBoolean(no.Attributes["identificavel"].Value);
            nome = no.Attributes["nome"].Value;
            page_rows = no.Attributes["page_rows"].Value;
            path_bd = no.Attributes["path_bd"].Value;
            sql_after_edit = no.Attributes["sql_after_edit"].Value;
            sql_delete = no.Attributes["sql_delete"].Value;
            sql_insert = no.Attributes["sql_insert"].Value;
            sql_select = no.Attributes["sql_select"].Value;
            sql_update = no.Attributes["sql_update"].Value;
            tipo_bd = UtilsTI.LeNoInt(no.Attributes["tipo_bd"].Value);
            //Campos
            foreach (XmlNode node in no)
            {
                if (node.Name == "campo")
                {
                    CampoInfo campo = new CampoInfo(this);
                    campo.CarregaProjecto(node);
                    // With a list, only fields whose names are in it are loaded (List.Contains is
                    // case-sensitive). A loaded field replaces any existing one of the same name,
                    // matched ignoring case, which is removed from both lists. The new field goes
                    // to the end of campos, so replaced fields change position.
                    if (CamposValidos == null || CamposValidos.Contains(campo.nome))
                    {
                        CampoInfo cmp = getCampo(campo.nome);
                        if (cmp != null)
                        {
                            campos.Remove(cmp);
                            camposUser.Remove(cmp);
                        }
                        campos.Add(campo);
                    }
                }
            }
        }
	}
}
