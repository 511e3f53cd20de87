/*
 * Holds the entries of one field's lookup list. items keeps them in insertion order for index
 * access, and valores maps each key to its text for lookup by key. Each entry carries an origin
 * flag. Entries from a lookup query can be dropped with ApagaItensSQL and are left out of the XML
 * that GravaProjecto writes. Fixed entries are saved as lookitem elements and read back by
 * CarregaProjecto, together with LookSQL.
 */
using System;
using System.Data.Odbc;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Web;
using System.Xml;

namespace Parser
{
    public class CampoLookupInfo
    {
        public List<CampoLookupData> items = new List<CampoLookupData>();
        public string LookSQL = "";
        private Dictionary<string, string> valores = new Dictionary<string, string>();

        public CampoLookupInfo() { }

        /// <summary>
        /// items gets the entry before valores.Add, which throws ArgumentException on a repeated
        /// key. On a duplicate, items therefore holds both entries while valores keeps the first
        /// text.
        /// </summary>
        public void addItem(string Chave, string Texto, bool OrigemSQL)
        {
            items.Add(new CampoLookupData(Chave, Texto, OrigemSQL));
            valores.Add(Chave, Texto);
        }
        /// <summary>
        /// Collects the SQL entries first and removes them afterwards, because removing from items
        /// while a foreach walks it would throw InvalidOperationException.
        /// </summary>
        public void ApagaItensSQL()
        {
            List<CampoLookupData> Ocorrencias = new List<CampoLookupData>();
            foreach (CampoLookupData Item in items)
            {
                if (Item.OrigemSQL) Ocorrencias.Add(Item);
            }
            foreach (CampoLookupData Item in Ocorrencias)
            {
                valores.Remove(Item.Chave);
                items.Remove(Item);
            }
        }

        [Obsolete("Utilizar Chave(i)")]
        public string getNome(int i)
        {
            return items[i].Chave;
        }
        /// <summary>
        /// The index follows insertion order; an out-of-range index throws.
        /// </summary>
        public string Chave(int i)
        {
            return items[i].Chave;
        }
        [Obsolete("Utilizar Texto(i)")]
        public string getValor(int i)
        {
            return items[i].Texto;
        }
        public string Texto(int i)
        {
            return items[i].Texto;
        }

        [Obsolete("Utilizar Texto(chave)")]
        public string getValor(string nome)
        {
            try
            {
                return valores[nome];
            }
            catch (Exception)
            {
                return nome;
            }
        }
        /// <summary>
        /// Unknown keys come back unchanged: with {"1": "Sim"}, Texto("1") is "Sim" and Texto("9")
        /// is "9". A null key also lands in the catch and returns null.
        /// </summary>
        public string Texto(string Chave)
        {
            try
            {
                return valores[Chave];
            }
            catch (Exception)
            {
                return Chave;
            }
        }

        /// <summary>
        /// WriteFullEndElement gives each lookitem an explicit closing tag. The looksql element is
        /// written only when LookSQL is not empty.
        /// </summary>
        public void GravaProjecto(XmlWriter wr)
        {
            wr.WriteStartElement("lookup");
            foreach (CampoLookupData Item in items)
            {
                if (Item.OrigemSQL == false)
                {
                    wr.WriteStartElement("lookitem");
                    wr.WriteAttributeString("Chave", Item.Chave);
                    wr.WriteAttributeString("Texto", Item.Texto);
                    wr.WriteFullEndElement();
                }
            }
            if (LookSQL != "")
            {
                wr.WriteStartElement("looksql");
                wr.WriteAttributeString("sql", LookSQL);
                wr.WriteEndElement();
            }
            wr.WriteEndElement();
        }

        /// <summary>
        /// Accepts only a campo node and reads its lookup children. Entries with a nome attribute
        /// use nome/valor, others use Chave/Texto, and missing values become "". All are added as
        /// fixed entries alongside any already present. The last looksql element sets LookSQL.
        /// </summary>
        internal void CarregaProjecto(XmlNode childnode)
        {
            if (childnode.Name != "campo") return;

            foreach (XmlNode LookupNode in childnode)
            {
                if (LookupNode.Name == "lookup")
                {
                    foreach (XmlNode instance in LookupNode.ChildNodes)
                    {
                        if (instance.Name == "lookitem")
                        {
                            string Chave="", Texto="";
                            if (instance.Attributes["nome"] != null)
                            { 
                                //ler versão anterior
                                Chave = (instance.Attributes["nome"] != null ? instance.Attributes["nome"].Value : "");
                                Texto = (instance.Attributes["valor"] != null ? instance.Attributes["valor"].Value : "");
                            }
                            else
                            {
                                //ler v2
                                Chave = (instance.Attributes["Chave"] != null ? instance.Attributes["Chave"].Value : "");
                                Texto = (instance.Attributes["Texto"] != null ? instance.Attributes["Texto"].Value : "");
                            }
                            addItem(Chave, Texto,false);
                        }
                        else if (instance.Name == "looksql")
                        {
                            LookSQL = (instance.Attributes["sql"] != null ? instance.Attributes["sql"].Value : "");
                        } 
                    }
                }
            }
        }
    }
}
