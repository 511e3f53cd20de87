/*
 * Holds a named SQL text and saves or restores it as a Query element with sql and nome attributes
 * inside a project XML file. ToString returns the name, so lists display it.
 */
using System;
using System.Xml;
using RenleVan.Base;

namespace RenleVan.Core
{
    public class Query
    {
        /// <summary>
        /// nome starts empty, while sql stays null until it is set.
        /// </summary>
        public string sql, nome = "";

        public Query() { }

        public Query(string nome, string value)
        {
            this.nome = nome;
            this.sql  = value;
        }

        public override string ToString()
        {
            return nome;
        }

        public void GravaProjecto(XmlWriter wr)
        {
            try
            {
                wr.WriteStartElement("Query");
                    wr.WriteAttributeString("sql",sql);
                    wr.WriteAttributeString("nome",nome);
                wr.WriteEndElement();
            }
            catch (Exception ex) 
            {
                FrmException.Show("Erro ao gravar Query",ex);
            }
        }

        public void CarregaProjecto(XmlNode childnode)
        {
            try
            {
                // Nodes with any other name are ignored, and the fields keep their values.
                if (childnode.Name == "Query")
                {
                    // A missing attribute makes .Value throw, which leads to the error dialog; sql
                    // may already be updated by then.
                    sql = childnode.Attributes["sql"].Value;
                    nome = childnode.Attributes["nome"].Value;
                }
            }
            catch(Exception ex) 
            {
                FrmException.Show("Erro ao carregar Query",ex);
            }
        }

    }
}
