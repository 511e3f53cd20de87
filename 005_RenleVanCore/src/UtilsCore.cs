/*
 * Turns a vector source's field list into a table description, either as an XML file on disk
 * (criaTabelaInfo) or as an in-memory TabelaInfo built from an OGR feature definition or a
 * shapefile's dBase columns (the two GetTabelaInfo overloads). All three walk the fields in order,
 * make names unique by appending "1" and map each source type to a CampoInfo data-type constant,
 * defaulting to text; the in-memory builders then flag the first field as primary key.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

using RenleVan.Base;
using Parser;

using OGR = OSGeo.OGR;

namespace RenleVan.Core
{
	/**
	 * Classe com metodos utilitarios.
	 * 
	 */ 
	public class UtilsCore
	{
       


        //metodo para criar uma tabela info a partir de um ficheiro vector. depois tem de ser editado (descricao de tabela e campos)
        public static void criaTabelaInfo(string dirXML, string nome, string desc, string Encoding, OGR.FeatureDefn def)
        {
            // Any failure, including creating or writing the file, is shown through FrmException
            // and swallowed, so the caller gets no result or exception.
            try
            {
                // The file is named after the table inside dirXML, e.g. dirXML "C:/x" and nome
                // "ruas" give "C:/x/ruas.xml"; an existing file is overwritten.
                StreamWriter w = new System.IO.StreamWriter(dirXML + "/" + nome + ".xml");

                w.WriteLine("<?xml version=\"1.0\" encoding=\"" + Encoding + "\"?>");
                // The select query takes every column from a table with the same name as the file.
                w.WriteLine("<tabela\n  nome=\"" + nome + "\"\n descricao=\"" + desc + "\"\n  sql_select=\"select * from " + nome + "\">");


                List<string> nomesCampos = new List<string>();
                for (int i = 0; i < def.GetFieldCount(); i++)
                {
                    int tipoDados = CampoInfo.TIPO_TEXTO;
                    OGR.FieldType tipo = def.GetFieldDefn(i).GetFieldType();
                    // Underscores become spaces before the uniqueness check, so "COD_RUA" and "COD
                    // RUA" both map to "COD RUA" and the second is written as "COD RUA1"; a
                    // further clash keeps appending, giving "COD RUA11".
                    string fieldName = def.GetFieldDefn(i).GetName().Replace('_', ' ');
                    while (nomesCampos.Contains(fieldName))
                        fieldName += "1";
                    nomesCampos.Add(fieldName);
                    // Types not matched below, such as OFTInteger64, keep the TIPO_TEXTO default;
                    // list variants map like their scalar types.
                    switch (tipo)
                    {
                        case OGR.FieldType.OFTInteger:
                        case OGR.FieldType.OFTIntegerList:
                             tipoDados = CampoInfo.TIPO_NUMERO;
                            break;
                        case OGR.FieldType.OFTReal:
                        case OGR.FieldType.OFTRealList:
                              tipoDados = CampoInfo.TIPO_DECIMAL;
                            break;
                        case OGR.FieldType.OFTString:
                        case OGR.FieldType.OFTStringList:
                        case OGR.FieldType.OFTWideString:
                        case OGR.FieldType.OFTWideStringList:              
                              tipoDados = CampoInfo.TIPO_TEXTO;
                            break;
                        case OGR.FieldType.OFTDate:
                        case OGR.FieldType.OFTDateTime:
                        case OGR.FieldType.OFTTime:
                        case OGR.FieldType.OFTBinary:
                               tipoDados = CampoInfo.TIPO_DATA;
                            break;
                        

                    }
                    w.WriteLine("  <campo nome=\""+ fieldName+"\" descricao=\""+ fieldName+ "\" tipoShow=\"1\" tipoDados=\"" + tipoDados + "\" >");
                    w.WriteLine("  </campo>");


                }                
                w.WriteLine("</tabela>");
                w.Close();
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }

        static internal TabelaInfo GetTabelaInfo(CacheTabelaInfo cti, string Nome, OSGeo.OGR.FeatureDefn def)
        {
            // The connection pool comes from the cache, and each SQL string is only a statement
            // prefix followed by the table name, with no column list or condition.
            TabelaInfo ti = new TabelaInfo(cti.connectionPool);
            ti.nome = Nome;
            ti.descricao = Nome;
            ti.sql_select = "select * from " + Nome;
            ti.editavel = false;
            ti.identificavel = true;
            ti.sql_delete = "delete from " + Nome;
            ti.sql_insert = "insert into " + Nome;
            ti.sql_update = "insert into " + Nome;
            ti.tipo_bd = 0;
            // At least one field is needed: after the loop campos[0] is flagged as primary key,
            // and that index fails when the definition has no fields.
            for (int i = 0; i < def.GetFieldCount(); i++)
            {
                CampoInfo ci = new CampoInfo(ti);
                OSGeo.OGR.FieldDefn fieldDefn = def.GetFieldDefn(i);
                ci.nome = fieldDefn.GetName();

                // Names keep their underscores here; uniqueness is checked against the fields
                // already added to ti, so two "AREA" columns yield "AREA" and "AREA1".
                while (ti.getCampo(ci.nome) != null)
                    ci.nome += "1";

                ci.descricao = ci.nome;
                ci.isDesc = false;
                ci.look = 0;

                int tipoDados = CampoInfo.TIPO_TEXTO;
                // The field's OGR type, read as the OGR provider types its columns: integers and
                // reals are numbers, dates are dates and every other type is text.
                OGR.FieldType dataType = fieldDefn.GetFieldType();
                // Reals are classed as TIPO_NUMERO here, not TIPO_DECIMAL.
                if (    dataType == OGR.FieldType.OFTInteger
                        || dataType == OGR.FieldType.OFTInteger64
                        || dataType == OGR.FieldType.OFTReal)
                    tipoDados = CampoInfo.TIPO_NUMERO;
                if (dataType == OGR.FieldType.OFTDate || dataType == OGR.FieldType.OFTDateTime)
                    tipoDados = CampoInfo.TIPO_DATA;
                ci.tipoDados = tipoDados;
                ci.tipoShow = 1;
                ci.user_visivel = true;
                ci.visivel = true;
                ti.campos.Add(ci);
            }
            //criar a primary key
            ti.campos[0].isPK = true;
            return ti;
        }
        static internal TabelaInfo GetTabelaInfo(CacheTabelaInfo cti, string Nome, Layers.VSShapeFileProvider3 shp)
        {
            TabelaInfo ti = new TabelaInfo(cti.connectionPool);
            ti.nome = Nome;
            ti.descricao = Nome;
            ti.sql_select = "select * from " + Nome;
            ti.editavel = false;
            ti.identificavel = true;
            ti.sql_delete = "delete from " + Nome;
            ti.sql_insert = "insert into " + Nome;
            ti.sql_update = "insert into " + Nome;
            ti.tipo_bd = 0;
            // Column metadata comes from the shapefile's dBase reader, which is opened first.
            SharpMap.Data.Providers.DbaseReader dr = shp.dbaseFileOld;
            dr.Open();
            for (int i = 0; i < dr.DbaseColumns.Length; i++)
            {
                CampoInfo ci = new CampoInfo(ti);
                SharpMap.Data.Providers.DbaseReader.DbaseField dbf = dr.DbaseColumns[i];
                ci.nome = dbf.ColumnName;

                while (ti.getCampo(ci.nome) != null)
                    ci.nome += "1";

                ci.descricao = ci.nome;
                ci.isDesc = false;
                ci.look = 0;

                int tipoDados = CampoInfo.TIPO_TEXTO;
                // DataType is a .NET type whose name includes its namespace; cutting after the
                // first dot leaves the class name, e.g. "System.Int32" becomes "Int32".
                string dataType = dbf.DataType.ToString(); //String; double; int
                // colocar so o nome da classe
                dataType = dataType.Substring(dataType.IndexOf('.') + 1);
                // Only these five type names count as numbers, so Int64 or Single columns stay
                // text.
                if (    dataType.Equals("Decimal")
                        || dataType.Equals("Double")
                        || dataType.Equals("Int16")
                        || dataType.Equals("Int32")
                        || dataType.Equals("Byte"))
                    tipoDados = CampoInfo.TIPO_NUMERO;
                if (dataType.Equals("DateTime"))
                    tipoDados = CampoInfo.TIPO_DATA;
                ci.tipoDados = tipoDados;
                ci.tipoShow = 1;
                ci.user_visivel = true;
                ci.visivel = true;
                ti.campos.Add(ci);
            }
            
            //criar a primary key;
            ti.campos[0].isPK = true;
            return ti;
        }
	}

}
