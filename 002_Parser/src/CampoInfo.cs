/*
 * Describes one column of a table definition owned by a TabelaInfo: its name, label, data type
 * code, display mode, number and date formats and an optional lookup list. It turns a value into
 * HTML for a numeric display mode, quotes a value for SQL text, reads a cell from a data reader,
 * DataRow or object array, and saves or loads its settings as a "campo" XML element. The
 * primary-key and description flags are stored on the owning TabelaInfo, not in the field, so
 * setting one on a field changes what the other fields of the same table report. The type code
 * decides how values are quoted and which format is used: number fields use fmt_dec and date
 * fields use fmt_dt.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Globalization;
using System.Web;

namespace Parser
{
    public class CampoInfo
    {

        /// <summary>
        /// Data type codes kept in tipoDados. UtilsTI writes the same codes into generated XML and
        /// stores them on fields it builds.
        /// </summary>
        public static int TIPO_TEXTO=0;
        public static int TIPO_NUMERO=1;
        public static int TIPO_DATA=2;
        public static int TIPO_DECIMAL=3;
	    public static int TIPO_GEOMETRY=9;
        /// <summary>
        /// Display mode that getHTML uses when the caller passes a negative mode: 0 plain text, 1
        /// text input, 2 textarea, 3 one-row select, 4 five-row select, 5 hidden input with a popup
        /// link, 6 hidden input with plain text.
        /// </summary>
        public int tipoShow=0;
        public int tipoDados=0;
        /// <summary>
        /// Owning table. The constructor and the isPK and isDesc properties dereference it, so it
        /// must not be null.
        /// </summary>
        public TabelaInfo ti = null;
        public CampoLookupInfo lookup = null;
  	 	public string nome="";
        public string descricao="";
		public string displaySize="";
		public string classe=null;
		public string perfil=null;		
        public bool visivel=true; 
        public bool editavel=true; 
        public bool validado=false;
        public int look=0; 
        public string formato = null;
   		/// <summary>
   		/// Text placed on both sides of a value by getValorSQL. It is empty by default, so values
   		/// are unquoted until setAspas or CarregaProjecto sets it; ConfigParser gives text fields a
   		/// single quote.
   		/// </summary>
   		private string aspas = "";
   		/// <summary>
   		/// Each field gets its own writable copy of the pt-PT date format, so setDateFormat changes
   		/// only this field.
   		/// </summary>
   		public DateTimeFormatInfo fmt_dt = new CultureInfo("pt-PT",true).DateTimeFormat;
		public bool user_visivel=true; // visível para o utilizador
        public object Tag = null;

        /// <summary>
        /// The constructor replaces these defaults with two decimals, "." as decimal separator and
        /// "," as group separator.
        /// </summary>
        public NumberFormatInfo fmt_dec = new NumberFormatInfo();
        /// <summary>
        /// Construtor da classe
        /// </summary>
        public CampoInfo(TabelaInfo ti)
        {
            // escolher dia, mes, ano
            fmt_dt.DateSeparator = "/";
            fmt_dt.ShortDatePattern = "dd/MM/yyyy";
            fmt_dec.NumberDecimalDigits = 2;
            fmt_dec.NumberDecimalSeparator = ".";
            fmt_dec.NumberGroupSeparator = ",";
            this.ti = ti;
            // Clearing the flag nulls ti.campoPK only when it already refers to this object, so
            // creating a field never removes an existing key of the table.
            isPK = false;
        }

        /// <summary>
        /// Indicar se o campo é a Chave Primária
        /// </summary>
        public bool isPK
        {
            set
            {
                if (value)
                {
                    ti.campoPK = this;
                }
                else
                {
                    if (this == ti.campoPK)
                    {
                        ti.campoPK = null;
                    }
                }
            }
            get
            {
                // The getter compares by name, while isDesc compares by reference. Another
                // CampoInfo with the same nome as the stored key also reports true.
                return ti.campoPK != null && ti.campoPK.nome == nome;
            }
        }

        /// <summary>
        /// Indicar se o campo é o valor a mostrar ao utilizador
        /// </summary>
        public bool isDesc
        {
            set
            {
                if (value)
                {
                    ti.campoDesc = this;
                }
                else
                {
                    if (this == ti.campoDesc)
                    {
                        ti.campoDesc = null;
                    }
                }
            }
            get
            {
                return ti.campoDesc == this;
            }
        }

        /// <summary>
        /// Forma des representar as aspas num SQL
        /// </summary>
        public void setAspas(string a)
        {
            aspas = a;
        }

        /// <summary>
        /// Define o formato dos numeros de acordo com a string
        /// </summary>
        public void setNumberFormat(string fmt)
        {
            // The pattern is read by position: character 1 is the group separator, character 5 the
            // decimal separator, and the count of characters after index 6 is the number of
            // decimals. For example "#,##0.00" gives ",", "." and 2. A pattern shorter than six
            // characters throws ArgumentOutOfRangeException.
            fmt_dec.NumberDecimalDigits = fmt.Substring(6).Length;
            fmt_dec.NumberDecimalSeparator = fmt.Substring(5, 1);
            fmt_dec.NumberGroupSeparator = fmt.Substring(1, 1);
            

        }

        public void setDateFormat(string fmt)
        {
            // Only the pattern comes from the argument; the separator always stays "/".
            fmt_dt.DateSeparator = "/";
            fmt_dt.ShortDatePattern = fmt;
        }

        public void setFormato(string fmt)
        {
            // Null or empty formats are ignored, and so are formats for text, decimal and geometry
            // fields. Because it branches on tipoDados, that field must be set before this is
            // called.
            if ( fmt != null && fmt.Length > 0)
            {
                if (tipoDados == TIPO_NUMERO)
                {
                    setNumberFormat(fmt);
                } else if (tipoDados == TIPO_DATA)
                {
                    setDateFormat(fmt);
                }

            }
        }

        /// <summary>
        /// Indicar se o campo é visivel no perfil
        /// </summary>
        public bool visivelNoPerfil(string perfil_user)
        {
            // Membership is tested with a substring search. A perfil of "admin,gestor" shows the
            // field to the user profile "gestor" and also to any fragment of that text. A null
            // perfil means only visivel counts.
            bool vis=visivel;
            if (perfil != null)
            {
                vis = visivel & (perfil.IndexOf(perfil_user) >= 0);
            }
            return vis;
        }
		
        /// <summary>
        /// Representação do campo com aspas para ser usado num SQL
        /// </summary>
		public string getValorSQL(string val)
		{
            string s = "";
            // An empty number becomes the literal 0 instead of empty quotes. Otherwise single
            // quotes are doubled and the result is wrapped in aspas. For example O'Neil in a text
            // field gives 'O''Neil', and 12 in a number field gives 12. A null val throws.
            if (tipoDados == TIPO_NUMERO && val.Length == 0)
            {
                s = "0";
            }
            else
                s = aspas + val.Replace("'", "''") + aspas;
            return s;
		}
		
		/// <summary>
		/// Representação do campo como HTML na célula corrente do datareader
		/// </summary>
		public string getHTML(IDataReader dr, int tShow)
		{
			string val=null;
			try
			{
				// The column is found by nome. NULL leaves val null, which the string overload
				// turns into "". Dates are built as day/month/year without zero padding and ignore
				// fmt_dt. Any failure, such as a missing column, gives "".
				if (!dr.IsDBNull(dr.GetOrdinal(nome)))
				{
					if (tipoDados == CampoInfo.TIPO_DATA)
                        val = (dr.GetDateTime(dr.GetOrdinal(nome)).Day) + "/" +
                            (dr.GetDateTime(dr.GetOrdinal(nome)).Month) + "/" +
                            (dr.GetDateTime(dr.GetOrdinal(nome)).Year);
                    else
                        val = dr.GetValue(dr.GetOrdinal(nome)).ToString().Trim();

				}
			} catch (Exception) { val = ""; }
			// tShow is passed on unchanged, so a negative value falls back to tipoShow in the
			// string overload.
			return getHTML(val,tShow);
		}

        /// <summary>
        /// identico ao anterior assumindo a representação do campo no tipoShow do campo
        /// </summary>
        public string getHTML(IDataReader dr)
        {
            return getHTML(dr, tipoShow);
        }
		
		/// <summary>
		/// Representação do campo como HTML num qualquer valor
		/// </summary>
		public string getHTML(string val, int tShow)
		{
			string st="";
			if (val==null)
				val = "";
            // mostra is the visible text (the lookup label when a lookup exists), while val stays
            // the raw key used in form values.
            string mostra = val;
            if (temLookup())
            {
                mostra = lookup.Texto(val.Trim());
            }
            string valAttr = HttpUtility.HtmlAttributeEncode(val);
            string mostraHtml = HttpUtility.HtmlEncode(mostra);
            // A negative tShow selects the field's own tipoShow.
            int t = (tShow < 0 ? tipoShow : tShow);
            switch (t)
			{
				case 0:
                    // An empty value becomes a non-breaking space, so the cell still has content.
                    st = (mostra == "" ? "&nbsp;" : mostraHtml);
					break;
				case 1:
					st = "<input "+
						(displaySize == null ? "" : "size=\""+displaySize+"\" ")+ 
						"type=\"text\" name=\""+nome+"\" id=\""+nome+"\" "+ 	
						"value=\""+valAttr+"\">";
					break;
				case 2:
					// The textarea shows the raw value, not the lookup label.
					st = "<textarea name=\""+nome+"\" id=\""+nome+"\" cols=\"40\" rows=\"5\">"+HttpUtility.HtmlEncode(val)+"</textarea>";
					break;				
				case 3:
                    // Without a lookup, geraLista returns an empty string, so nothing is rendered.
                    st = geraLista(val, 1);
					break;
				case 4:
                    st = geraLista(val, 5);
					break;
				case 5:
					// The hidden input carries the raw value for form posting. The link passes the
					// field name and the value to editaPopup; the value is escaped for JavaScript
					// first and then for the attribute.
					st = "<input type=\"hidden\" name=\""+nome+"\" id=\""+nome+"\" value=\""+valAttr+"\">"+
						"<a href=\"javascript:editaPopup('"+nome+"','"+HttpUtility.HtmlAttributeEncode(codificaJs(val))+"')\">"+
                        mostraHtml+"</a>";
					break;
				case 6:
					st = "<input type=\"hidden\" name=\""+nome+"\" id=\""+nome+"\" value=\""+valAttr+"\">"+
                        (mostra == "" ? "&nbsp;" : mostraHtml);
					break;					
			}
			if (st == null || (st.Equals("") && tShow==0))
				st="&nbsp;";
			return st;
		}

		public string getHTML(string val)
		{
			return getHTML(val,tipoShow);
		}

        private static string codificaJs(string s)
        {
            // Besides the escaping done by JavaScriptStringEncode, "%" becomes "%25", because the
            // string ends up inside a javascript: URL and browsers percent-decode those before
            // running them.
            return HttpUtility.JavaScriptStringEncode(s).Replace("%", "%25");
        }

        public bool temLookup()
	    {
		    return lookup != null;
	    }

        /// <summary>
        /// Método que retorna uma lista
        /// </summary>
	    private string geraLista(string val, int size)
	    {
            if (lookup == null)
                return "";
            // size is the number of visible rows chosen by getHTML: 1 gives a dropdown, 5 a list
            // box.
            string s =
            "<select "+(string.IsNullOrEmpty(displaySize) ? "" : "size=\"" + displaySize + "\" ")
            +"name=\"" + nome + "\" id=\"" + nome + "\" size=\"" + size + "\" " +
            (classe == null ? "" : "class=\"" + classe + "\" ")
            +">\n";


		    // Options follow lookup order. An option is marked selected when its key equals val
		    // ignoring case. A null val throws.
		    for (int i=0; i<lookup.items.Count; i++){
                string ch = lookup.Chave(i);
                string tx = lookup.Texto(i);
			    s += "<option value=\"" + HttpUtility.HtmlAttributeEncode(ch)+ "\""+
                    (ch.ToLower().Equals(val.ToLower()) ? " selected " : "") 
				    +">" + 
				    HttpUtility.HtmlEncode(tx) + "</option>\n";
		    }
		
		    s += "</select>\n";
		    return s;
        }

		// retorna o valor do campo numa DataRow
		public string getValor(DataRow row, NumberFormatInfo fmt)
		{
			string vl=null;
			try
			{
                // The column is found by name. A DBNull value gives "" through ToString. Doubles
                // and floats use the fmt passed in, not fmt_dec. A lookup turns the raw value into
                // its label, and any exception gives "".
                object obj = row[nome];
                if (obj == null)
                {
                    vl = "";
                }
                else if (obj is double)
                {
                    vl = ((double)obj).ToString(fmt);
                } else if (obj is float)
                {
                    vl = ((float)obj).ToString(fmt);
                } else
                {
                    vl = obj.ToString();
                }

				if (temLookup())
				{
					vl = lookup.Texto(vl);
				}
			} catch (Exception) {vl="";}

			return vl;
		}

        /// <summary>
        /// retorna o valor do campo dado um array
        /// </summary>
        public string getValor(object[] row, NumberFormatInfo fmt)
        {
            string vl = null;
            try
            {
                // The value is taken from the position this field has in ti.campos, so row must
                // follow the same column order. A field not in the list gives index -1, which
                // throws and yields "".
                object obj =  row[ti.campos.IndexOf(this)];
                if (obj == null)
                {
                    vl = "";
                }
                else if (obj is double)
                {
                    vl = ((double)obj).ToString(fmt);
                }
                else if (obj is float)
                {
                    vl = ((float)obj).ToString(fmt);
                }
                else
                {
                    vl = obj.ToString();
                }

                if (temLookup())
                {
                    vl = lookup.Texto(vl);
                }
            }
            catch (Exception) { vl = ""; }

            return vl;
        }


        /// <summary>
        /// Lists and combo boxes bound to fields show the label.
        /// </summary>
        public override string ToString()
        {
            return descricao;
        }

	    public void GravaProjecto(XmlWriter wr)
        {
            // All attributes are written on every save. The lookup, when present, is nested inside
            // the campo element, which CarregaProjecto detects through its child nodes.
            wr.WriteStartElement("campo");
            wr.WriteAttributeString("aspas", aspas);
            wr.WriteAttributeString("classe", this.classe);
            wr.WriteAttributeString("descricao", this.descricao);
            wr.WriteAttributeString("displaySize", this.displaySize);
            wr.WriteAttributeString("formato", this.formato);
            wr.WriteAttributeString("isDesc", this.isDesc.ToString());
            wr.WriteAttributeString("isPK", this.isPK.ToString());
            wr.WriteAttributeString("look", this.look.ToString());
            wr.WriteAttributeString("nome", this.nome);
            wr.WriteAttributeString("perfil", this.perfil);
            wr.WriteAttributeString("tipoDados", this.tipoDados.ToString());
            wr.WriteAttributeString("tipoShow", this.tipoShow.ToString());
            wr.WriteAttributeString("user_visivel", this.user_visivel.ToString());
            wr.WriteAttributeString("visivel", this.visivel.ToString());

            wr.WriteAttributeString("editavel", this.editavel.ToString());
            if (lookup != null)
                lookup.GravaProjecto(wr);
            wr.WriteEndElement();
        }

        public void CarregaProjecto(XmlNode no)
        {
            // Every attribute except editavel must be present, or reading .Value throws
            // NullReferenceException. The isDesc and isPK setters write into ti, so the field must
            // already belong to its final table.
            aspas = no.Attributes["aspas"].Value;
            classe = no.Attributes["classe"].Value;
            descricao = no.Attributes["descricao"].Value;
            displaySize = no.Attributes["displaySize"].Value;
            formato = no.Attributes["formato"].Value;
            isDesc = UtilsTI.LeNoBoolean(no.Attributes["isDesc"].Value);
            isPK = UtilsTI.LeNoBoolean(no.Attributes["isPK"].Value);
            look = UtilsTI.LeNoInt(no.Attributes["look"].Value);
            nome = no.Attributes["nome"].Value;
            // GravaProjecto writes a null profile as empty
            perfil = no.Attributes["perfil"].Value.Length > 0 ? no.Attributes["perfil"].Value : null;
            tipoDados = UtilsTI.LeNoInt(no.Attributes["tipoDados"].Value);
            // This runs after tipoDados is read because setFormato branches on the type.
            setFormato(formato);
            tipoShow = UtilsTI.LeNoInt(no.Attributes["tipoShow"].Value);
            user_visivel = UtilsTI.LeNoBoolean(no.Attributes["user_visivel"].Value);
            visivel = UtilsTI.LeNoBoolean(no.Attributes["visivel"].Value);
            // editavel is optional; files that lack it load as editable.
            if (no.Attributes["editavel"] != null)
                editavel = UtilsTI.LeNoBoolean(no.Attributes["editavel"].Value);
            else
                editavel = true;

            // Any child node is taken as lookup data and passed to
            // CampoLookupInfo.CarregaProjecto.
            if (no.HasChildNodes)
            {
                lookup = new CampoLookupInfo();
                lookup.CarregaProjecto(no);
            }

            

        }


    }
}
