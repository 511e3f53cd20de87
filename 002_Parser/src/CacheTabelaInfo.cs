/*
 * Loads table definitions (TabelaInfo) and keeps them in a cache keyed by a cleaned table name.
 * Without config_con, each definition is parsed from dirBase + name + ".xml" and rebuilt when the
 * file's write time changes. With config_con set, it is read from the tabela and campo tables of
 * that database and rebuilt when the row's versao changes, with lookup lists filled from v_looksql
 * and v_lookitem. Every TabelaInfo created here shares connectionPool and takes its connection
 * settings from this object, so those fields must be set before getTabelaInfo is called.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;

namespace Parser
{
	public class CacheTabelaInfo
	{
		/// <summary>
		/// Default for tipo_bd; BaseConnectionPool.getCon sends 0 to its SqlConnection branch.
		/// </summary>
		public static int TIPO_SQL_SERVER = 0;
		
		public string dirBase;
		public bool enableDebug = true;

		private ArrayList ti = new ArrayList();
		/// <summary>
		/// Maps a cleaned table name (from limpaNome) to its TabelaInfo. An entry is added only
		/// when the definition has at least one field.
		/// </summary>
		private Hashtable cache = new Hashtable();

		public string path_bd;
		public string bd;
		public string driver;

		public BaseConnectionPool connectionPool;
		/*
		* Config de conneccao a base de dados
		*/
		public string dbc_user = "";
		public string dbc_pass = "";
		public int tipo_bd = TIPO_SQL_SERVER;
		/// <summary>
		/// When non-null, getTabelaInfo reads definitions from this database instead of from XML
		/// files.
		/// </summary>
		public IDbConnection config_con;

		public NumberFormatInfo nf_sql;

		/**
		* Guarda os aliases das tabelas
		*/
		public NameValueCollection tab_alias = new NameValueCollection();

		public CacheTabelaInfo() {
			// Changing a clone leaves the current culture's own settings untouched. Numbers
			// formatted with nf_sql then use '.' for decimals and ',' for groups, whatever the
			// current culture is.
			nf_sql = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
			nf_sql.NumberDecimalSeparator = ".";
			nf_sql.NumberGroupSeparator = ",";
		}

		/**
		* Caso exista uma conexao de base tipo SQLSERVER
		*/
		public void setConfigCon(IDbConnection con) {
			config_con = con;
		}

		// tira os acentos e coloca em minusculas
		public string limpaNome(string nome) {
			// Example: "Ação Clientes" becomes "acao clientes" after lowering and the accent
			// table, then "acao_clientes" once spaces are replaced, unless tab_alias maps "acao
			// clientes" to another name.
			string s = nome.ToLower();
			s = s.Replace('ã','a');
			s = s.Replace('á','a');
			s = s.Replace('à','a');
			s = s.Replace('é','e');
			s = s.Replace('è','e');
			s = s.Replace('í','i');
			s = s.Replace('ó','o');
			s = s.Replace('õ','o');
			s = s.Replace('ú','u');
			s = s.Replace('ù','u');
			s = s.Replace('ç','c');

			// Any character left above 'z', or a '?', becomes '_'. Replace changes every copy of
			// that character at once and keeps the string's length, so the index stays valid.
			for (int i=0; i < s.Length; i++) {
				if (Convert.ToChar(s.Substring(i, 1)) > 'z' | (Convert.ToChar(s.Substring(i,1))=='?')) {
					s = s.Replace(Convert.ToChar(s.Substring(i, 1)), '_');
				}
			}
			// Aliases are looked up after accent cleaning but before spaces turn into '_', so
			// tab_alias keys must use spaces. The alias value still gets its spaces replaced.
			s = tab_alias.Get(s) !=null ? tab_alias.Get(s) : s;
			s = s.Replace(' ', '_');

			return s;
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
		/// becomes O''Neil; null is passed through.
		/// </summary>
		private static string escapaSql(string valor) {
			return valor == null ? valor : valor.Replace("'", "''");
		}

		/// <summary>
		/// Returns the cached, refreshed or newly loaded definition for a table name, in any case
		/// or accent form. Any exception is swallowed, and the method returns ti_aux as it stood at
		/// that point: the old cached entry, a new one not yet cached, or null.
		/// </summary>
		public TabelaInfo getTabelaInfo(string tabela) {
			TabelaInfo ti_aux = null;
			try {
				string n = limpaNome(tabela);
				ti_aux = (TabelaInfo)cache[n];

				if (config_con == null) {
					// The file name is the cleaned name, so "Ação" reads dirBase + "acao.xml";
					// dirBase must already end with a path separator.
					string path = dirBase + n + ".xml";

					FileInfo f = new FileInfo(path);
					if (f.Exists){
						if (ti_aux != null) {
							// The file's write time, as a file time, serves as the cache version.
							// When it matches, the cached object is reused and only the pool
							// connection is released.
							if (f.LastWriteTime.ToFileTime() == ti_aux.lastModified) {
								// somente fecha a conexao
								ti_aux.releaseCon();
								return ti_aux;
							}
						}

						f.OpenRead().Close(); // forca a excepcao de acesso negado caso estiver a ser utilizado pelo processo

						// The stale entry is removed first, since Hashtable.Add throws on an
						// existing key.
						if (ti_aux != null){
							cache.Remove(n);
						}
						// cria a nova tabela info
						ti_aux = new TabelaInfo(connectionPool);
						ti_aux.lastModified = f.LastWriteTime.ToFileTime();
						ti_aux.enableDebug = this.enableDebug;
						ConfigParser.parse(path, ti_aux, this);

						// These are set after parsing, so they take this cache's values.
						ti_aux.dirBase = dirBase;
						ti_aux.tipo_bd = this.tipo_bd;
						ti_aux.driver = driver;

						// A definition with no fields is returned but not cached, so the file is
						// parsed again on the next call.
						if (ti_aux.campos.Count > 0) {
							cache.Add(n, ti_aux);
						}
					}else{
						ti_aux.releaseCon();
					}

				} else {
					// The cleaned name n is the cache key, but the raw tabela is what is searched
					// for in the tabela table.
					ti_aux = getTabelaBD(n, tabela, ti_aux);
				}
			} catch (Exception) {
				// nada faz.. ignora erros
			}
			return ti_aux;
		}

		/// <summary>
		/// Reads the tabela row for the name; if there is none, ti comes back unchanged. The
		/// definition is rebuilt only when there is no cached one or versao differs from its
		/// lastModified; otherwise the cached object is returned as is. config_con is opened if
		/// needed and always closed in finally, even when it was open on entry.
		/// </summary>
		public TabelaInfo getTabelaBD(string n, string tabela, TabelaInfo ti) {
			IDbCommand comm = config_con.CreateCommand();
			IDataReader dr = null;
			try {
				comm.CommandText = "select * from tabela where nome = '" + escapaSql(tabela) + "'";
				if (config_con.State != ConnectionState.Open) {
					config_con.Open();
				}
				dr = comm.ExecuteReader();
				if (dr.Read()) {
					int versao = dr.GetInt32(dr.GetOrdinal("versao"));
					if ((ti == null) || (versao != ti.lastModified)) {
						if (ti != null) {
							cache.Remove(n);
						}
						// cria a nova tabela info
						ti = new TabelaInfo(connectionPool);
						ti.lastModified = versao;
						ti.enableDebug = this.enableDebug;
						ti.dbc_user = dbc_user;
						ti.dbc_pass = dbc_pass;
						ti.dirBase = dirBase;
						ti.tipo_bd = tipo_bd;
						ti.driver = driver;
						ti.path_bd = path_bd;
						ti.bd = bd;
						// le as informacoes da tabela

						ti.nome = dr.GetString(dr.GetOrdinal("nome"));
						if (!dr.IsDBNull(dr.GetOrdinal("descricao"))) ti.descricao = dr.GetString(dr.GetOrdinal("descricao"));
						// An empty or null description falls back to the table name.
						if ((ti.descricao == null) || (ti.descricao.Length == 0)) ti.descricao = ti.nome;
						if (!dr.IsDBNull(dr.GetOrdinal("sql_select"))) ti.sql_select = dr.GetString(dr.GetOrdinal("sql_select"));
						if (!dr.IsDBNull(dr.GetOrdinal("sql_update"))) ti.sql_update = dr.GetString(dr.GetOrdinal("sql_update"));
						if (!dr.IsDBNull(dr.GetOrdinal("sql_insert"))) ti.sql_insert = dr.GetString(dr.GetOrdinal("sql_insert"));
						if (!dr.IsDBNull(dr.GetOrdinal("sql_delete"))) ti.sql_delete = dr.GetString(dr.GetOrdinal("sql_delete"));
						if (!dr.IsDBNull(dr.GetOrdinal("sql_after_edit"))) ti.sql_after_edit = dr.GetString(dr.GetOrdinal("sql_after_edit"));
						// page_rows is stored as text, e.g. 20 becomes "20".
						if (!dr.IsDBNull(dr.GetOrdinal("page_rows"))) ti.page_rows = Convert.ToString(dr.GetInt32(dr.GetOrdinal("page_rows")));
						if (!dr.IsDBNull(dr.GetOrdinal("html_extra_table"))) ti.html_extra_table = dr.GetString(dr.GetOrdinal("html_extra_table"));
						if (!dr.IsDBNull(dr.GetOrdinal("html_extra_th"))) ti.html_extra_th = dr.GetString(dr.GetOrdinal("html_extra_th"));
						if (!dr.IsDBNull(dr.GetOrdinal("html_extra_tr"))) ti.html_extra_tr = dr.GetString(dr.GetOrdinal("html_extra_tr"));
						if (!dr.IsDBNull(dr.GetOrdinal("html_extra_td"))) ti.html_extra_td = dr.GetString(dr.GetOrdinal("html_extra_td"));
						if (ti.sql_delete == null) ti.sql_delete = "delete from " + ti.nome;
						dr.Close();
						// fim da tabela informacoes

						comm.CommandText = "select * from campo where tabela = '" + escapaSql(tabela) + "' order by ordem";
						dr = comm.ExecuteReader();
						while (dr.Read()) {
							CampoInfo ci = new CampoInfo(ti);
							ci.nome = dr.GetString(dr.GetOrdinal("nome"));
							if (!dr.IsDBNull(dr.GetOrdinal("descricao"))) ci.descricao = dr.GetString(dr.GetOrdinal("descricao"));
							if (!dr.IsDBNull(dr.GetOrdinal("tipoShow"))) ci.tipoShow = dr.GetInt32(dr.GetOrdinal("tipoShow"));
							if (!dr.IsDBNull(dr.GetOrdinal("tipoDados"))) ci.tipoDados = dr.GetInt32(dr.GetOrdinal("tipoDados"));
							// Only a pk value of exactly 1 marks a primary key; null or any other
							// value leaves isPK unchanged.
							if ((!dr.IsDBNull(dr.GetOrdinal("pk"))) && (dr.GetInt32(dr.GetOrdinal("pk"))==1)) ci.isPK = true;
							if (!dr.IsDBNull(dr.GetOrdinal("formato"))) ci.setFormato(dr.GetString(dr.GetOrdinal("formato")));
							if (!dr.IsDBNull(dr.GetOrdinal("visivel"))) ci.visivel = dr.GetInt32(dr.GetOrdinal("visivel")).ToString().Equals("1");
							// Text fields get single quotes for their values in SQL.
							if (ci.tipoDados == CampoInfo.TIPO_TEXTO)
							{
								ci.setAspas("'");
							}
							// campoDesc starts as the first field read and is replaced by each
							// field with cp_desc = 1, so the last flagged field wins. For fields A
							// (0), B (1), C (1) it ends as C.
							if ((!dr.IsDBNull(dr.GetOrdinal("cp_desc"))) && (dr.GetInt32(dr.GetOrdinal("cp_desc"))==1)) {
								ci.isDesc = true;
								ti.campoDesc = ci;
							}
							if (!dr.IsDBNull(dr.GetOrdinal("displaySize"))) ci.displaySize = dr.GetString(dr.GetOrdinal("displaySize"));
							if (!dr.IsDBNull(dr.GetOrdinal("classe"))) ci.classe = dr.GetString(dr.GetOrdinal("classe"));
							if (ti.campoDesc == null) {
								ti.campoDesc = ci;
							}

							if (!dr.IsDBNull(dr.GetOrdinal("perfil"))) ci.perfil = dr.GetString(dr.GetOrdinal("perfil"));
							// look is read as Int16. A failed read, for instance because the
							// column holds another type, leaves look as CampoInfo set it.
							try {
								if (!dr.IsDBNull(dr.GetOrdinal("look"))) ci.look = dr.GetInt16(dr.GetOrdinal("look"));
							} catch (Exception) { }

							ti.campos.Add(ci);
						}

						// Second pass over the fields for lookups: look 1 loads from v_looksql, 2
						// from v_lookitem, 3 from both, and any other value loads nothing.
						int fields = 0;
						while (fields < ti.campos.Count) {
							// The campo reader must be closed before comm runs another query. The
							// lookup methods receive dr by value and reassign only their own copy,
							// so this line keeps closing the campo reader while they close their
							// own readers.
							dr.Close();
							switch (ti.getCampo(fields).look) {
								case 1: // SQL
									looksql(dr, comm, ti, fields);
									fields++;
									break;
								case 2: // Tabela
									lookitem(dr, comm, ti, fields);
									fields++;
									break;
								case 3: // SQL e Tabela
									looksql(dr, comm, ti, fields);
									lookitem(dr, comm, ti, fields);
									fields++;
									break;
								default:
									fields++;
									break;
							}
						}

						if (ti.campos.Count > 0) {
							cache.Add(n, ti);
						}
					}
				}
			} finally {
				if (dr != null) {
					dr.Close();
				}
				config_con.Close();
			}
			return ti;
		}

		/// <summary>
		/// For each v_looksql row of this field, runs its sql_txt on the table's own data
		/// connection, which ti.getCon supplies and this method opens. It adds one SQL-sourced
		/// lookup item per result row, with column 0 as the key and column 1 as the trimmed text. A
		/// failing query is printed and the next row is tried.
		/// </summary>
		public void looksql(IDataReader dr, IDbCommand comm, TabelaInfo ti, int i) {
			IDbCommand isqlcom = config_con.CreateCommand();
			IDataReader isqldr = null;
			comm.CommandText = "select * from v_looksql where tabela_nome = '" + escapaSql(ti.nome) + "' and campo_nome = '" + escapaSql(ti.getCampo(i).nome) + "'";
			dr = comm.ExecuteReader();
			while (dr.Read()) {
				if (ti.getCampo(i).lookup == null) {
					ti.getCampo(i).lookup = new CampoLookupInfo();
				}
				isqlcom = ti.getCon().CreateCommand();
				isqlcom.Connection.Open();
				isqlcom.CommandText = dr.GetString(dr.GetOrdinal("sql_txt"));
				try {
					isqldr = isqlcom.ExecuteReader();
					while (isqldr.Read()) {
						// The key column's .NET type name after its first '.' picks the reader
						// call. For example, System.Int32 gives "Int32" and GetInt32(0); rows
						// whose key has any type not listed here are skipped.
						switch (isqldr.GetFieldType(0).ToString().Substring(isqldr.GetFieldType(0).ToString().IndexOf('.')+1)) {
							case "Byte":
								ti.getCampo(i).lookup.addItem(isqldr.GetByte(0).ToString(), isqldr.GetString(1).Trim(),true);
								break;
							case "Decimal":
								ti.getCampo(i).lookup.addItem(isqldr.GetDecimal(0).ToString(), isqldr.GetString(1).Trim(), true);
								break;
							case "Int16":
								ti.getCampo(i).lookup.addItem(isqldr.GetInt16(0).ToString(), isqldr.GetString(1).Trim(), true);
								break;
							case "Int32":
								ti.getCampo(i).lookup.addItem(isqldr.GetInt32(0).ToString(), isqldr.GetString(1).Trim(), true);
								break;
							case "Int64":
								ti.getCampo(i).lookup.addItem(isqldr.GetInt64(0).ToString(), isqldr.GetString(1).Trim(), true);
								break;
							case "String":
								ti.getCampo(i).lookup.addItem(isqldr.GetString(0).ToString(), isqldr.GetString(1).Trim(), true);
								break;
						}
					}
				} catch (Exception er) {
					Console.WriteLine("Ocorreu o seguinte erro de looksql: " + er.Message);
				}
			}
			if (dr != null) {
				dr.Close();
			}
			if (isqldr != null) {
				isqldr.Close();
			}
		}

		/// <summary>
		/// Adds the fixed entries from v_lookitem, with nome as key and valor as text, flagged as
		/// not from SQL. A repeated nome makes addItem throw, which ends the whole load in
		/// getTabelaBD.
		/// </summary>
		public void lookitem(IDataReader dr, IDbCommand comm, TabelaInfo ti, int i) {
			comm.CommandText = "select * from v_lookitem where tabela_nome = '" + escapaSql(ti.nome) + "' and campo_nome = '" + escapaSql(ti.getCampo(i).nome) + "'";
			dr = comm.ExecuteReader();
			while (dr.Read()) {
				if (ti.getCampo(i).lookup == null) {
					ti.getCampo(i).lookup = new CampoLookupInfo();
				}
				ti.getCampo(i).lookup.addItem(dr.GetString(dr.GetOrdinal("nome")), dr.GetString(dr.GetOrdinal("valor")), false);
			}
			dr.Close();
		}

		public void clearCache() {
			cache.Clear();
		}

		/// <summary>
		/// Releases the pool's connection and drops the pool, so TabelaInfo objects created
		/// afterwards get a null pool and build their own in getCon. Passing null is accepted
		/// because releaseCon works only on its own connection.
		/// </summary>
		public void valueUnbound() {
			if(connectionPool != null)
				connectionPool.releaseCon(null);
			connectionPool = null;
		}

		/// <summary>
		/// Builds a throwaway TabelaInfo carrying this cache's connection settings just to ask the
		/// pool for a connection. If the pool already holds an open connection, that one is
		/// returned instead.
		/// </summary>
		public IDbConnection getDefaultCon() {
			TabelaInfo ti = new TabelaInfo(this.connectionPool);
				ti.dirBase = dirBase;
				ti.tipo_bd = tipo_bd;
				ti.dbc_user = dbc_user;
				ti.dbc_pass = dbc_pass;
				ti.driver = driver;
				ti.path_bd = path_bd;
				ti.bd = bd;
			return ti.getCon();
		}

	}

}
