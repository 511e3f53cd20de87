/*
 * Builds a TabelaInfo from a table-definition XML file. It streams the file with XmlTextReader and
 * sends each element and end tag to startElement and endElement, in the SAX style. A "tabela"
 * element fills the table settings and default SQL statements. Each "campo" element creates a
 * CampoInfo, appends it to ti.campos and makes it the current field. "lookup", "lookitem" and
 * "looksql" elements then attach a lookup list to that current field; "looksql" runs a query over
 * the table's connection. This depends on document order, so lookup elements must come inside
 * their campo. Errors while handling an element are swallowed, while errors opening or reading the
 * file propagate to the caller.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections.Generic;

namespace Parser
{
	public class ConfigParser
	{
		/// <summary>
		/// ti is the table being filled, cp is the field open between a campo start tag and its end
		/// tag, and cti supplies the connection settings.
		/// </summary>
		private TabelaInfo ti=null;
		private CampoInfo cp=null;
		private CacheTabelaInfo cti;
		
		/// <summary>
		/// Constructor da classe
		/// </summary>
		public ConfigParser(TabelaInfo ati, CacheTabelaInfo cti)
		{
			ti = ati;
			// ti.clear() runs before any element is read, so each parse starts from a cleared
			// TabelaInfo.
			ti.clear();
            this.cti = cti;
		}

        /// <summary>
        /// parse dum ficheiro e inicialização dos dados de uma tabelaInfo
        /// </summary>
		public static void parse(string uri, TabelaInfo ati, CacheTabelaInfo cti)
        {
            try
            {
                // The source path is recorded on the table before reading starts.
                ati.xmlFile = uri;
                Console.Out.WriteLine(uri);
                XmlTextReader reader =
                    new XmlTextReader(uri);
                // Without a resolver the reader does not fetch external DTDs or entities that the
                // file refers to.
                reader.XmlResolver = null;
                try
                {
                    ConfigParser parser = new ConfigParser(ati, cti);
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Document:
                                {
                                    parser.startDocument(ati);
                                    break;
                                }
                            case XmlNodeType.Element:
                                {
                                    string uri2 = reader.NamespaceURI;
                                    string name = reader.Name;
                                    // Attributes are copied into a dictionary, so the handlers do
                                    // not depend on reader position. Well-formed XML cannot repeat
                                    // an attribute name, so Add does not throw.
                                    Dictionary<string, string> attr = new Dictionary<string, string>();
                                    if (reader.HasAttributes)
                                    {
                                        for (int i = 0; i < reader.AttributeCount; i++)
                                        {
                                            reader.MoveToAttribute(i);
                                            attr.Add(reader.Name, reader.Value);
                                        }
                                    }
                                    // The qualified name is passed as both localName and qName.
                                    parser.startElement(uri2, name, name, attr, ati);
                                    break;
                                }
                            case XmlNodeType.EndElement:
                                {
                                    parser.endElement(reader.NamespaceURI, reader.Name, reader.Name);
                                    break;
                                }
                            case XmlNodeType.EndEntity:
                                {
                                    break;
                                }
                            case XmlNodeType.XmlDeclaration:
                                {
                                    break;
                                }
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
            catch (Exception) { throw; }
        }

        public void endDocument()
        {
        }


        public void endElement(string uri, string localName, string qName)
        {
            try
            {
                if (qName.Equals("campo"))
                {
                    // Clearing cp means a lookup element outside a campo hits a null field. The
                    // resulting exception is swallowed by startElement.
                    cp = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void startDocument(TabelaInfo ati)
        {
            try
            {
                if (ti.enableDebug)
                    Console.WriteLine("startDocument");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public string GetAtributo(Dictionary<string, string> attributes, 
            string key)
        {
            try
            {
                string val = "";
                // A missing attribute returns null rather than "", so callers can tell an absent
                // attribute from an empty one.
                if (!attributes.TryGetValue(key, out val))
                {
                    return null;
                }
                else
                {
                    return val;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void startElement(string uri, string localName, string qName,
            Dictionary<string,string> attributes, TabelaInfo ati)
        {
            try
            {
                if (ti.enableDebug)
                    Console.WriteLine("startElement uri:" + uri + " localName:" + localName + " qName:" + qName);
                if (qName.Equals("tabela"))
                {
                    // identificavel is true unless the attribute is exactly "0", so a missing
                    // attribute gives true. editavel is true only for "1".
                    ti.identificavel = GetAtributo(attributes,"identificavel") != "0";
                    ti.editavel = GetAtributo(attributes,"editavel") == "1";
                    ti.nome = GetAtributo(attributes,"nome");
                    ti.descricao = GetAtributo(attributes,"descricao");
                    // An empty or missing description falls back to the table name.
                    if (ti.descricao == null || ti.descricao.Length == 0)
                        ti.descricao = ti.nome;
                    // Credentials and database location come from the shared cache, not from the
                    // file.
                    ti.dbc_user = cti.dbc_user;
                    ti.dbc_pass = cti.dbc_pass;
                    ti.path_bd = cti.path_bd;
					ti.bd = cti.bd;
                    ti.sql_select = GetAtributo(attributes,"sql_select");
                    ti.sql_update = GetAtributo(attributes,"sql_update");
                    ti.sql_insert = GetAtributo(attributes,"sql_insert");
                    ti.sql_after_edit = GetAtributo(attributes,"sql_after_edit");
                    ti.sql_delete = GetAtributo(attributes,"sql_delete");
                    ti.page_rows=GetAtributo(attributes,"page_rows");
                    ti.html_extra_table = GetAtributo(attributes,"html_extra_table");
                    ti.html_extra_th = GetAtributo(attributes,"html_extra_th");
                    ti.html_extra_tr = GetAtributo(attributes,"html_extra_tr");
                    ti.html_extra_td = GetAtributo(attributes,"html_extra_td");

                    // Missing statements get default prefixes. The update prefix ends with "set "
                    // so that column assignments can be appended.
                    if (ti.sql_delete == null)
                    {
                        ti.sql_delete = "delete from "+ti.nome;
                    }
                    if (ti.sql_update == null)
                    {
                        ti.sql_update = "update "+ti.nome+" set ";
                    }
                    if (ti.sql_insert == null)
                    {
                        ti.sql_insert = "insert into "+ti.nome;
                    }
                }
                else if (qName.Equals("campo"))
                {
                    // Convert.ToInt32(null) returns 0, so a missing tipoShow means plain text. A
                    // non-numeric value throws, and the rest of this element is skipped without an
                    // error.
                    cp = new CampoInfo(ti);
                    cp.nome = GetAtributo(attributes,"nome");
                    cp.descricao = GetAtributo(attributes,"descricao");
                    cp.tipoShow = Convert.ToInt32(GetAtributo(attributes,"tipoShow"));
                    if (GetAtributo(attributes,"tipoDados") != null)
                    {
                        cp.tipoDados = Convert.ToInt32(GetAtributo(attributes,"tipoDados"));
                    }
                    // The format is applied after tipoDados because setFormato branches on the
                    // type.
                    if (GetAtributo(attributes,"formato") != null)
                        cp.setFormato(GetAtributo(attributes,"formato"));
                    if (GetAtributo(attributes,"visivel") != null)
                    {
                        cp.visivel = GetAtributo(attributes,"visivel").Equals("1");
                    }


                    // Only text fields get single-quote aspas; numbers and dates stay unquoted in
                    // generated SQL.
                    if (cp.tipoDados == CampoInfo.TIPO_TEXTO)
                        cp.setAspas("'");
                    if (GetAtributo(attributes,"pk") != null && "1".Equals(GetAtributo(attributes,"pk")))
                    {
                        cp.isPK = true;
                    }
                        if (GetAtributo(attributes,"desc") != null && "1".Equals(GetAtributo(attributes,"desc")))
                    {
                        cp.isDesc = true;
                    }
                    // opcional
                    if (GetAtributo(attributes, "displaySize") != null)
                    {
                        cp.displaySize = GetAtributo(attributes, "displaySize");
                    }

                    if (GetAtributo(attributes,"classe") != null)
                    {
                        cp.classe = GetAtributo(attributes,"classe");
                    }
                    // fica esse campo como desc por defeito
                    if (ti.campoDesc == null)
                    {
                        // Each parse starts with no description field, so the first campo becomes
                        // it by default. A later field with desc="1" replaces it.
                        ti.campoDesc = cp;
                    }
                    ti.campos.Add(cp);
                }
                // acede aos itens do "combo box" a partir de valores fixos
                else if (qName.Equals("lookup"))
                {
                    // A new lookup replaces any lookup the current field already had.
                    cp.lookup = new CampoLookupInfo();
                }
                // um item do "combobox" a partir de valores fixo
                else if (qName.Equals("lookitem"))
                {
                    // Fixed items are added in document order. cp.lookup must already exist from a
                    // preceding lookup element.
                    cp.lookup.addItem(
                        GetAtributo(attributes,"nome"),
                        GetAtributo(attributes,"valor"), false);
                }
                // um item do "combobox" a partir duma SQL
                else if (qName.Equals("looksql"))
                {
                    IDbConnection con = null;
                    IDbCommand command = null;
                    IDataReader reader = null;
                    try
                    {
                        // The query comes from the sql attribute. Column 0 becomes the key and
                        // column 1 the label, both trimmed. If the query fails, the lookup keeps
                        // whatever items were read before the failure. The connection is handed
                        // back with ti.releaseCon instead of being closed here.
                        con = ti.getCon();
                        command = con.CreateCommand();
                        command.CommandText = GetAtributo(attributes,"sql");
                        if (con.State != ConnectionState.Open)
                            con.Open();

                        reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            cp.lookup.addItem(
                                reader.GetValue(0).ToString().Trim(),
                                reader.GetString(1).Trim(), true);
                        }

                    }
                    catch (System.Exception) { }
                    finally
                    {
                        if (reader != null)
                            reader.Close();
                        if (con!=null)
                            ti.releaseCon();
                    }

                }
            }
            catch (Exception)
            {
            }
        }




	}
}
