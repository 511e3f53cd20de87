/*
 * Copies the features of a vector layer into a MySQL table and records the table in a
 * geometry_columns metadata table. BrowseDestino must run first, because it shows the connection
 * form and keeps the connection that Executa then uses. Executa reads all rows or only the
 * selected ones, creates the destination table if it is missing, registers it in geometry_columns,
 * optionally empties it, then inserts each row while advancing the shared progress bar. Failures
 * are collected in a list rather than thrown, and the list is shown once at the end of the export.
 * The static helpers create and back-fill geometry_columns and can be called on any command.
 */
using MapTools;
using MySql.Data.MySqlClient;
using OSGeo.OGR;
using OSGeo.OSR;
using SharpMap;
using SharpMap.Data;
using SharpMap.Geometries;
using SharpMap.Layers;
using SharpMap.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RenleVan;
using RenleVan.Core.Gui;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Exportadores
{
    public class ExportadorMySQL : IExportador
    {
        /// <summary>
        /// Set only when BrowseDestino's form returns a layer; Executa, VerificaTabela and
        /// InsereNaGeometryColumns all create their commands from it.
        /// </summary>
        MySqlConnection con;
        DadosExportacao dados;
        /// <summary>
        /// Created on the first recorded error, so null means nothing failed; Executa checks it to
        /// decide whether to show the error list.
        /// </summary>
        private List<Exception> lstErros;
        private string coluna_geom = "";
        private string coluna_oid = "";
        public ExportadorMySQL()
        {
            this.coluna_geom = "geom";
            this.coluna_oid = "oid";
        }

        public string ColunaGeom
        {
            get 
            {
                return coluna_geom;
            }

            set 
            {
                coluna_geom = value;
            }
        }

        
        public string ColunaOID
        {
            get 
            {
                return coluna_oid;
            }
            set 
            {
                coluna_oid = value;
            }
        }

        /// <summary>
        /// Write-only, so a catch block can record an exception by assignment; each assignment
        /// appends to the list and creates the list on first use.
        /// </summary>
        private Exception Erros
        {
            set
            {
                if (this.lstErros == null)
                {
                    this.lstErros = new List<Exception>();
                }
                this.lstErros.Add(value);

            }
        }

        public string nome
        {
            get 
            {
                return "MySQL";
            }
        }


        public RenleVan.Core.Layers.IVSLayerInfo2 BrowseDestino(DadosExportacao dados)
        {

            FrmMySQL frm = new FrmMySQL();
            // The current geometry and OID column names are passed to the form; a null result
            // means no destination was chosen, and the connection is then left as it was.
            IVSLayerInfo2 l=frm.Mostra(dados.LyrOrigem.LayerName, this.coluna_geom, this.coluna_oid);
            if (l != null)
            {
                this.con = frm.connection;
            }
            return l;

        }

        public bool suportaProj
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns true; per-row and per-step failures end up in lstErros instead of
        /// stopping the export. The progress step spreads about 9000 units over the rows, capped at
        /// 10000 overall; for 300 rows the step is round(9000/300) = 30, so the bar advances 30 per
        /// inserted row.
        /// </summary>
        public bool Executa(DadosExportacao dados)
        {
            this.dados = dados;
            FeatureDataTable data = null;
            int step = 0;

            if (dados.TodosOsDados)
            {
                FeatureDataSet ds = null;
                // Empty filter and order strings are passed to read every row; if the result has
                // no tables, data stays null and nothing is written.
                ds = dados.LyrOrigem.DataSourceVS.ExecuteSelect("", "");

                if (ds.Tables.Count > 0)
                {
                    data = ds.Tables[0];
                    step = (int)Math.Round(9000.0/(data.Rows.Count));
                }
            }
            else
            {
                data = dados.LyrOrigem.Seleccao.DataTable;
                step = (int)Math.Round(9000.0 / (dados.LyrOrigem.Seleccao.DataTable.Rows.Count));
            }

            if (data != null)
            {
                // The table must exist before the metadata row and the inserts that follow refer
                // to it.
                this.VerificaTabela(dados.LyrInfoDestino.LayerName, data);
            
                using (MySqlCommand cmd = con.CreateCommand()) {
                    InsereNaGeometryColumns(cmd);
                }

                // Replacing keeps the table and its structure and only removes its rows before the
                // new ones are inserted.
                if (dados.Substituir)
                {
                    using (System.Data.IDbCommand cmd = con.CreateCommand()) {
                        cmd.CommandText = "delete from " + dados.LyrInfoDestino.LayerName;
                        cmd.ExecuteNonQuery();
                    }
                }
                    // One command is reused for every row; Insert clears its parameters before
                    // adding the row's values.
                    using (MySqlCommand cmd = con.CreateCommand()) {
                        foreach (FeatureDataRow dr in data.Rows)
                        {
                            this.Insert(dr, cmd, dados.LyrOrigem.SRID, dados.LyrOrigem.DataSourceVS.ColunaOID, dados.LyrInfoDestino.LayerName);
                            // The addition is clamped so that the value never goes past 10000 when
                            // rounding makes the steps add up to more.
                            dados.Progress.Value = ((step + dados.Progress.Value) > 10000)? 10000:dados.Progress.Value + step;
                            dados.Progress.Refresh();
                        }
                    }
            }
            // The bar is filled even when no data was found, so the user sees the export as
            // finished.
            dados.Progress.Value = dados.Progress.Maximum;

            if (this.lstErros != null)
            {
                FrmExceptionList frmLst = new FrmExceptionList();
                frmLst.Mostra(this.lstErros);
            }
            return true;
        }

        

        /// <summary>
        /// The parameter name is "@" plus the column name, the same placeholder that Insert writes
        /// into the statement. Null cells become DBNull; int, long, short, double, DateTime and
        /// string cells are unboxed to their type, and any other type is passed as the stored
        /// object.
        /// </summary>
        private void AdicionaParametro(MySqlCommand cmd, FeatureDataRow row, DataColumn cc)
        {
            System.Type t = cc.DataType;
            string nome="@" + cc.ColumnName;
            if (row.IsNull(cc))
            {
                cmd.Parameters.AddWithValue(nome, DBNull.Value);
            }
            else
            {
                if (t.Equals(typeof(int)))
                {
                    cmd.Parameters.AddWithValue(nome, (int)row[cc]);
                }
                else if (t.Equals(typeof(long)))
                {
                    cmd.Parameters.AddWithValue(nome, (long)row[cc]);
                }
                else if (t.Equals(typeof(short)))
                {
                    cmd.Parameters.AddWithValue(nome, (short)row[cc]);
                }
                else if (t.Equals(typeof(double)))
                {
                    cmd.Parameters.AddWithValue(nome, (double)row[cc]);
                }
                else if (t.Equals(typeof(DateTime)))
                {
                    cmd.Parameters.AddWithValue(nome, (DateTime)row[cc]);
                }
                else if (t.Equals(typeof(string)))
                {
                    cmd.Parameters.AddWithValue(nome, (string)row[cc]);
                }
                else
                {
                    cmd.Parameters.AddWithValue(nome, row[cc]);
                }
            }
        }

        private void Insert(FeatureDataRow dr, MySqlCommand cmd, int SRID, string oid,string tabName)
        {
            try
            {
                string nomes = "geom";
                string valores = "";
                string cmdText = "";
                bool sucesso = false;
                string nomeParametro = "@geom";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue(nomeParametro, SharpMap.Converters.WellKnownBinary.GeometryToWKB.Write(dr.Geometry));
                valores = "GeomFromWKB(" + nomeParametro + "," + SRID.ToString() + ")";
                foreach (DataColumn c in dr.Table.Columns)
                {
                    if (!c.ColumnName.Equals(oid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        nomeParametro = "@" + c.ColumnName;
                        nomes += "," + c.ColumnName;
                        valores += " ," + nomeParametro;
                        this.AdicionaParametro(cmd, dr, c);
                    }
                }
                 cmdText = "insert into " + tabName + "(" + nomes + ") values (" + valores + ")";
                cmd.CommandText = cmdText;
                sucesso = cmd.ExecuteNonQuery() > 0;
                if (!sucesso)
                {
                    if (this.lstErros == null)
                    {
                        this.lstErros = new List<Exception>();
                    }
                    this.lstErros.Add(new Exception("Falhou ao executar o comando:" + cmdText));
                }
            }
            catch (Exception e)
            {
                this.Erros = e;
            }

        }



        /// <summary>
        /// The unique index on schema, table and column allows one metadata row for each geometry
        /// column. Failures are shown in a message box rather than thrown.
        /// </summary>
        public static void CriaTabelaGeometryColumns(MySqlCommand cmd)
        {
            try
            {
                string sql = "CREATE " +
                                " TABLE geometry_columns (" +
                                    "table_schema VARCHAR(128) NULL " +
                                    ", table_name VARCHAR(255) NOT NULL " +
                                    ",geometry_column VARCHAR(255) NULL " +
                                    ",srid INT NOT NULL " +
                                    ",geometry_type VARCHAR(7) NOT NULL " +
                                    ", UNIQUE INDEX pk_geometry_columns (table_schema ASC, table_name ASC, geometry_column ASC) " +
                                ");";
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao criar tabela GEometryColumns:\n" + ex.Message+ "\n"+ ex.StackTrace);
            }
        }

        /// <summary>
        /// Registers the geometry-typed columns of the current database that have no
        /// geometry_columns row yet; the left join with the null check keeps only those columns.
        /// For each one, a non-null value is read as text and its type is taken from the text
        /// before "(", with STRING and MULTI removed: "MULTILINESTRING((0 0,1 1))" gives "LINE" and
        /// "POINT(1 2)" gives "POINT". A column with no non-null value is registered as POLYGON,
        /// and every back-filled row gets SRID 0.
        /// </summary>
        public static void ActualizaTabelaGeometryColumns(MySqlCommand cmd) 
        {
            try
            {
                cmd.CommandText = "select s.TABLE_SCHEMA, s.TABLE_NAME,s.COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS s left join geometry_columns g on s.TABLE_SCHEMA=g.TABLE_SCHEMA" +
                                   " and s.TABLE_NAME=g.TABLE_NAME and s.COLUMN_NAME=g.geometry_column where s.DATA_TYPE = 'geometry' and g.geometry_column is null and s.TABLE_SCHEMA=DATABASE()";
                using (MySqlDataAdapter da = new MySqlDataAdapter())
                {
                    da.SelectCommand = cmd;
                    using (DataSet ds = new DataSet())
                    {
                        da.Fill(ds);
                        string col;
                        string tab;
                        string insereSql = "INSERT INTO geometry_columns(TABLE_SCHEMA,TABLE_NAME,geometry_column,SRID,GEOMETRY_TYPE)" +
                                            "VALUES(@TABLE_SCHEMA,@TABLE_NAME,@geometry_column,0,@geometry_type)";
                        // The rows are read from the filled in-memory DataSet, so the same command
                        // can run the per-column queries and inserts while the loop goes on.
                        using (IDataReader dr = ds.CreateDataReader(ds.Tables[0]))
                        {
                            while (dr.Read())
                            {
                                col = dr.GetString(2);
                                tab = dr.GetString(1);
                                cmd.CommandText = "select AsText(" + col + ") from " + tab + " where " + col + " is not null LIMIT 1";
                                // Clears the parameters that the previous pass's insert left on
                                // the shared command.
                                cmd.Parameters.Clear();
                                string tipo = cmd.ExecuteScalar() + "";
                                if (!string.IsNullOrEmpty(tipo))
                                {
                                    tipo = tipo.Substring(0, tipo.IndexOf('(')).Replace("STRING", "").Replace("MULTI", "").Trim();
                                }
                                else
                                {
                                    tipo = "POLYGON";
                                }
                                cmd.CommandText = insereSql;
                                cmd.Parameters.AddWithValue("TABLE_SCHEMA", dr.GetString(0));
                                cmd.Parameters.AddWithValue("TABLE_NAME", tab);
                                cmd.Parameters.AddWithValue("geometry_column", col);
                                cmd.Parameters.AddWithValue("geometry_type", tipo);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao actualizar tabela GeometryColumns:\n" + ex.Message + "\n" + ex.StackTrace);
            }

        }

        /// <summary>
        /// The probe query fails with a MySqlException when geometry_columns is missing; the table
        /// is then created and back-filled with the geometry columns that already exist. Next, the
        /// destination table's own row is written with the layer's SRID and a type reduced to line,
        /// point or polygon. Any failure in this second part is recorded rather than thrown.
        /// </summary>
        private void InsereNaGeometryColumns(MySqlCommand cmd)
        {
            try
            {
                cmd.CommandText = "select * from geometry_columns";
                cmd.ExecuteNonQuery();
            }
            catch (MySqlException)
            {
                CriaTabelaGeometryColumns(cmd);
                ActualizaTabelaGeometryColumns(cmd);
            }
            try
            {
                string tipo = this.dados.LyrOrigem.DataSourceVS.TipoGeometria.ToString();
                // Single and multi, 2D and 2.5D variants share a type name here; every other
                // geometry type, unknown ones included, falls to POLYGON.
                switch (this.dados.LyrOrigem.DataSourceVS.TipoGeometria)
                {
                    case wkbGeometryType.wkbLineString:
                    case wkbGeometryType.wkbLineString25D:
                    case wkbGeometryType.wkbMultiLineString:
                    case wkbGeometryType.wkbMultiLineString25D:
                        tipo = "LINE";
                        break;
                    case wkbGeometryType.wkbPoint:
                    case wkbGeometryType.wkbPoint25D:
                    case wkbGeometryType.wkbMultiPoint:
                    case wkbGeometryType.wkbMultiPoint25D:
                        tipo = "POINT";
                        break;
                    default:
                        tipo = "POLYGON";
                        break;
                }
                // After the switch the value is always LINE, POINT or POLYGON, so this line only
                // changes it to lower case, for example "line".
                tipo = tipo.ToLower().Replace("wkt", "").Replace("wkb", "").Replace("multi", "");
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@tabela", this.dados.LyrInfoDestino.LayerName);
                cmd.Parameters.AddWithValue("@tipo", tipo);
                cmd.Parameters.AddWithValue("@srid", this.dados.LyrOrigem.SRID);
                // Deletes any previous row of the table's column (a back-filled one has SRID 0), so
                // that the insert does not break the unique index.
                cmd.CommandText = "delete from geometry_columns where TABLE_SCHEMA=DATABASE() and TABLE_NAME=@tabela and geometry_column='geom'";
                cmd.ExecuteNonQuery();
                // The schema comes from the connection's current database, which matches the
                // DATABASE() used in the delete above; the earlier parameters stay on the command
                // and are reused by the insert.
                cmd.Parameters.AddWithValue("@esquema", cmd.Connection.Database);
                cmd.CommandText = "insert into geometry_columns (TABLE_SCHEMA, TABLE_NAME, geometry_column, SRID, GEOMETRY_TYPE) values (@esquema,@tabela,'geom',@srid,@tipo)";
                cmd.ExecuteNonQuery();
            }
            catch (Exception exp)
            {
                this.Erros = exp;

            }
        }

        /// <summary>
        /// The "where 1=0" probe returns no rows and only checks that the table exists; a
        /// MySqlException is taken as "missing", and the table is then created from the source
        /// columns. Columns named geom or oid, compared without case, are left out of the copy and
        /// added back with fixed definitions: a NOT NULL geometry with a spatial index, and an
        /// auto-increment primary key. Errors at any step are recorded.
        /// </summary>
        private void VerificaTabela(string NomeTabela, FeatureDataTable data)
        {
            try
            {
                MySqlCommand cmd = null;
                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandText = "select * from "+NomeTabela+" where 1=0";
                    cmd.ExecuteScalar();
                }
                catch (MySqlException)
                {
                    if (data != null)
                    {
                        string flds = "";
                        foreach (DataColumn dc in data.Columns)
                        {
                            if (!dc.ColumnName.Equals("geom", StringComparison.CurrentCultureIgnoreCase)
                                && !dc.ColumnName.Equals("oid", StringComparison.CurrentCultureIgnoreCase))
                            {
                                flds += " " + dc.ColumnName;
                                // Type mapping: int becomes int, string becomes varchar(255),
                                // double and decimal become decimal(18, 6), DateTime becomes
                                // Datetime, and any other type falls back to varchar(255); all of
                                // these columns allow NULL.
                                if (dc.DataType == typeof(int))
                                {
                                    flds += " int";
                                }
                                else if (dc.DataType == typeof(string))
                                {
                                    flds += " varchar(255)";
                                }
                                else if ((dc.DataType == typeof(double)) || (dc.DataType == typeof(decimal)))
                                {
                                    flds += " decimal(18, 6)";
                                }
                                else if (dc.DataType == typeof(DateTime))
                                {
                                    flds += " Datetime";
                                }
                                else
                                {
                                    flds += " varchar(255)";
                                }
                                flds += " NULL,";
                            }
                        }
                        // For source columns nome (string) and area (double) the definition so far
                        // is " nome varchar(255) NULL, area decimal(18, 6) NULL,"; the trailing
                        // comma is why the fixed part is appended straight after it.
                        flds += "geom geometry NOT NULL, oid int NOT NULL AUTO_INCREMENT , PRIMARY KEY (oid) , UNIQUE INDEX oid_UNIQUE (oid ASC), SPATIAL INDEX (geom)";
                        cmd.CommandText = "CREATE TABLE " + NomeTabela + "("+ flds +") ENGINE = MyISAM;";
                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception exp)
            {
                this.Erros = exp;
            }
        }

        public override string ToString()
        {
            return nome;
        }

        /// <summary>
        /// Fields are matched by position, so the row's columns must be in the same order as the
        /// feature's fields. Null cells and date or date-time fields are left unset; integer and
        /// real fields are cast, and every other field is set from the value's text. The geometry
        /// is passed through WKB, then the feature is added to the layer, and any failure is
        /// recorded.
        /// </summary>
        private void PreencheFeature(OSGeo.OGR.Layer layer, Feature feature, FeatureDataRow dr)
        {
            try
            {
                int c;
                for (c = 0; c < feature.GetFieldCount(); c++)
                {
                    if (!dr.IsNull(c))
                    {
                        switch (feature.GetFieldType(c))
                        {
                            case FieldType.OFTDate:
                            case FieldType.OFTDateTime:
                                break;
                            case FieldType.OFTInteger:
                                feature.SetField(c, (int)dr[c]);
                                break;
                            case FieldType.OFTReal:
                                feature.SetField(c, (double)dr[c]);
                                break;
                            default:
                                feature.SetField(c, dr[c] + "");
                                break;
                        }
                    }
                }
                OSGeo.OGR.Geometry o = OSGeo.OGR.Geometry.CreateFromWkb(dr.Geometry.AsBinary());
                feature.SetGeometry(o);
                layer.CreateFeature(feature);
            }
            catch (Exception exp)
            {
                this.Erros = exp;
            }
        }

        /// <summary>
        /// Returns true when geometry_columns can be queried. When the query fails with error
        /// number 1146, or with the given message text, the user is asked whether to create the
        /// table; answering yes runs the creation, which reports its own failures, and returns
        /// true. Any other MySqlException, or a no, returns false.
        /// </summary>
        public static bool VerificarGeometryColumns(MySqlCommand cmd)
        {
            try
            {
                cmd.CommandText = "select * from geometry_columns";
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (MySqlException ex)
            {
                if ((ex.Number == 1146 || ex.Message.Contains("Invalid object name 'geometry_columns'.")) && MessageBox.Show("A tabela geometry_columns não existe. Pretende cria-la?", "Criar Tabela", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    ExportadorMySQL.CriaTabelaGeometryColumns(cmd);
                    return true;
                }
            }
            return false;

        }

    }

}
