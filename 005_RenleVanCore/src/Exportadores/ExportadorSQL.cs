/*
 * Exports a layer into a SQL Server table with a geometry column and records it in a
 * geometry_columns table. BrowseDestino opens a connection form and keeps its connection in con;
 * every later step uses it, so BrowseDestino must succeed before Executa. Executa takes all rows
 * or the selection and creates the destination table when missing (VerificaTabela). It then
 * registers the table (InsereNaGeometryColumns, which creates and backfills geometry_columns when
 * absent), optionally empties it, and inserts each row with a parameterised INSERT built by Insert
 * and AdicionaParametro. Most errors are shown in message boxes and swallowed, so a failed row or
 * registration does not stop the export.
 */
using System.Data.SqlClient;
using SC = System.ComponentModel;
using SD = System.Drawing;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Types;
using System.Data;

using System;
using SharpMap.Geometries;
using SharpMap.Layers;
using SharpMap.Data.Providers;
using RenleVan.Core.Layers;
using System.Windows.Forms;
using SharpMap.Data;

namespace RenleVan.Core.Exportadores
{
    public class ExportadorSQL : IExportador
    {
        /// <summary>
        /// Passed to the connection form as defaults when browsing; empty unless a caller sets
        /// ColunaGeom or ColunaOID first.
        /// </summary>
        private string coluna_geom = "";
        private string coluna_oid = "";
        public string ColunaGeom
        {
            get { return coluna_geom; }
            set { coluna_geom = value; }
        }
        public string ColunaOID
        {
            get { return coluna_oid; }
            set { coluna_oid = value; }
        }
        /// <summary>
        /// Set only by a successful BrowseDestino and reused, never opened or closed here, by every
        /// command Executa issues.
        /// </summary>
        private SqlConnection con = null;
        /// <summary>
        /// Kept so InsereNaGeometryColumns can read the source layer's geometry type and SRID
        /// without extra parameters.
        /// </summary>
        private DadosExportacao dados;
        public ExportadorSQL()
        {
        }

        public string nome
        {
            get { return "SQL Server 2008"; }
        }

        public IVSLayerInfo2 BrowseDestino(DadosExportacao dados)
        {
            FrmSqlServer f = new FrmSqlServer();
            // A null result (form cancelled) leaves con unchanged, so an earlier connection, if
            // any, stays in use.
            VSSqlServerLayerInfo s = f.Mostra(dados.LyrOrigem.LayerName, coluna_geom, coluna_oid);
            if (s != null)
            {
                this.con = f.connection;
            }
            return s;
        }

        public bool suportaProj
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns true; per-row and registration failures are reported by message boxes
        /// instead. Requires dados.Progress, which it advances by incr per row toward a cap of
        /// 10000 before setting it to Maximum.
        /// </summary>
        public bool Executa(DadosExportacao dados)
        {
            this.dados = dados;
            FeatureDataTable data = null;
            int incr = 0;
            //preenche tabela com dados
            if (dados.TodosOsDados)
            {
                SharpMap.Data.FeatureDataSet ds =
                    dados.LyrOrigem.DataSourceVS.ExecuteSelect("", "");
                if (ds.Tables.Count > 0)
                {
                    data = ds.Tables[0];
                    // The step per row: 300 rows give round(9000/300) = 30, so the bar reaches
                    // 9000 after the last row. 20000 rows give round(0.45) = 0, so the bar stays
                    // still until the final jump to Maximum.
                    incr = (int)Math.Round(9000.0 / data.Rows.Count);
                }
            }
            else
            {
                data = dados.LyrOrigem.Seleccao.DataTable;
                incr = (int)Math.Round(9000.0 / dados.LyrOrigem.Seleccao.DataTable.Rows.Count);
            }
            if (data != null)
            {
                // Runs before registration and insertion so the table, with its geom and identity
                // oid columns, exists for both.
                VerificaTabela(dados.LyrInfoDestino.LayerName, data);
                //verifica e ajusta 
                using (SqlCommand cmd = con.CreateCommand())               
                InsereNaGeometryColumns(cmd);
                if (dados.Substituir)
                {
                    //apaga tabela destino
                    using (IDbCommand command = con.CreateCommand())
                    {
                        // Removes the existing rows but keeps the table and its identity column.
                        command.CommandText = "delete from " + NomeSql(dados.LyrInfoDestino.LayerName);
                        command.ExecuteNonQuery();
                    }
                }

                foreach (FeatureDataRow row in data.Rows)
                {
                    // A new command per row keeps each row's @geom and @p parameters separate;
                    // reusing one command would repeat the parameter names.
                    SqlCommand sqlCommand = con.CreateCommand();
                    try
                    {                      
                        Insert(row, sqlCommand, dados.LyrOrigem.SRID, dados.LyrOrigem.DataSourceVS.ColunaOID, dados.LyrInfoDestino.LayerName);
                        dados.Progress.Value = dados.Progress.Value + incr > 10000 ? 10000 : dados.Progress.Value+incr;
                        dados.Progress.Refresh();
                    }
                    finally
                    {
                        if (sqlCommand != null) sqlCommand.Dispose();
                    }
                }
            }

            dados.Progress.Value = dados.Progress.Maximum;
            return true;
        }

        private static string NomeSql(string nome)
        {
            // Bracket-quotes an identifier, doubling any closing bracket: "a]b" becomes "[a]]b]".
            // Used for every table and column name placed into SQL text.
            return "[" + nome.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Names the parameter after the column's ordinal, matching the names Insert writes into
        /// VALUES. Null cells become DBNull. The listed types are cast so AddWithValue infers the
        /// SQL type from a typed value, and any other type is passed as the raw object.
        /// </summary>
        private void AdicionaParametro(SqlCommand cmd, FeatureDataRow row, DataColumn cc)
        {
            Type type = cc.DataType;
            string Parametro = "@p" + cc.Ordinal;
            if (row.IsNull(cc))
            {
                cmd.Parameters.AddWithValue(Parametro, DBNull.Value);
                return;
            }
            if (type.Equals(typeof(int)))
            {
                cmd.Parameters.AddWithValue(Parametro, (int)row[cc]);
                return;
            }
            if (type.Equals(typeof(long)))
            {
                cmd.Parameters.AddWithValue(Parametro, (long)row[cc]);
                return;
            }
            if (type.Equals(typeof(short)))
            {
                cmd.Parameters.AddWithValue(Parametro, (short)row[cc]);
                return;
            }
            if (type.Equals(typeof(double)))
            {
                cmd.Parameters.AddWithValue(Parametro, (double)row[cc]);
                return;
            }
            if (type.Equals(typeof(DateTime)))
            {
                cmd.Parameters.AddWithValue(Parametro, (DateTime)row[cc]);
                return;
            }
            if (type.Equals(typeof(string)))
            {
                cmd.Parameters.AddWithValue(Parametro, (string)row[cc]);
                return;
            }
            cmd.Parameters.AddWithValue(Parametro, row[cc]);
        }

        private void Insert(FeatureDataRow dr, SqlCommand cmd, int SRID, string oid, string tabName)
        {
            try
            {

                string colunas = "geom";
                string nomeParametro = "";
                string sql = "";
                bool success = false;


                //PREENCHE PARAMETROS
                nomeParametro = "@geom";
                cmd.Parameters.AddWithValue(nomeParametro, SharpMap.Converters.WellKnownBinary.GeometryToWKB.Write(dr.Geometry));
                // The geometry is sent as WKB and built on the server with the layer's SRID, the
                // one registered in geometry_columns (0 for a layer without one, -1, since SQL
                // Server takes no negative SRID). MakeValid repairs invalid shapes so the insert
                // is not rejected.
                string valores = "geometry::STGeomFromWKB(" + nomeParametro + ", " + Math.Max(SRID, 0) + ").MakeValid()";

                foreach (DataColumn column in dr.Table.Columns)
                {
                    if (!column.ColumnName.Equals(oid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        nomeParametro = "@p" + column.Ordinal;
                        colunas += "," + NomeSql(column.ColumnName);
                        valores += " ," + nomeParametro;
                        AdicionaParametro(cmd, dr, column);
                    }
                }
                sql = "insert into " + NomeSql(tabName) + "(" + colunas + ") values (" + valores + ")";


                cmd.CommandText = sql;
                // Zero affected rows counts as failure and goes to the same message box as an
                // exception.
                success = cmd.ExecuteNonQuery() > 0;

                if (!success)
                {
                    throw new System.Exception("Falhou ao executar o comando:" + sql);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Erro ao inserir registo:\n" + e.Message);
            }
        }
        /// <summary>
        /// Creates geometry_columns and a unique index over schema, table, column and SRID on the
        /// command's connection. It throws if the table already exists; callers reach it only after
        /// a probe of the table has failed.
        /// </summary>
        public static void CriaTabelaGeometryColumns(SqlCommand cmd)
        {
            string sql;
            sql="CREATE TABLE [dbo].[geometry_columns]([TABLE_SCHEMA] [nvarchar](128) NULL,[TABLE_NAME] [sysname] NOT NULL,[geometry_column] [sysname] NULL,"
            +"	[SRID] [int] NOT NULL,	[GEOMETRY_TYPE] [varchar](7) NOT NULL) ON [PRIMARY]";
            cmd.CommandText=sql;
            cmd.ExecuteNonQuery();
            cmd.CommandText="CREATE UNIQUE NONCLUSTERED INDEX [pk_geometry_columns] ON [dbo].[geometry_columns] ("
            +"	[TABLE_SCHEMA] ASC,	[TABLE_NAME] ASC,	[geometry_column] ASC, [SRID] ASC)";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Registers every geometry column in the database that geometry_columns does not list yet,
        /// with SRID 0 and a type read from its first non-null value. Any error stops the backfill
        /// and is shown rather than thrown.
        /// </summary>
        public static void ActualizaTabelaGeometryColumns(SqlCommand cmd)
        {
            try
            {
                cmd.CommandText = "select s.TABLE_SCHEMA, s.TABLE_NAME,s.COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS s "+
                "left join geometry_columns g on s.TABLE_SCHEMA=g.TABLE_SCHEMA and s.TABLE_NAME=g.TABLE_NAME and s.COLUMN_NAME=g.geometry_column "+
                "where s.DATA_TYPE = 'geometry' and g.geometry_column is null";
                using (SqlDataAdapter da = new SqlDataAdapter())
                {
                    da.SelectCommand = cmd;
                    using (DataSet ds = new DataSet())
                    {
                        // The results are loaded into memory first, so the same command can be
                        // reused for the per-column queries while iterating.
                        da.Fill(ds);
                        string col="";
                        string tabela="";
                        string insereSql = "INSERT INTO geometry_columns(TABLE_SCHEMA,TABLE_NAME,geometry_column,SRID,GEOMETRY_TYPE)VALUES(@TABLE_SCHEMA,@TABLE_NAME,@geometry_column,0,@geometry_type)";                        
                        using (System.Data.IDataReader dr = ds.CreateDataReader(ds.Tables[0]))
                        {
                            while (dr.Read())
                            {
                                col=dr.GetString(2);
                                tabela=dr.GetString(1);
                                string colSql = "[" + col.Replace("]", "]]") + "]";
                                string tabelaSql = "[" + tabela.Replace("]", "]]") + "]";
                                cmd.CommandText="select TOP 1 "+colSql+".STAsText() from dbo."+tabelaSql+" where "+colSql+" is not null";
                                cmd.Parameters.Clear();
                                // Concat turns a null scalar (no non-null geometry) into an empty
                                // string, which selects the POLYGON fallback.
                                string geomType=string.Concat(cmd.ExecuteScalar());
                                if (!string.IsNullOrEmpty(geomType))
                                {
                                    // Keeps the WKT word before the parenthesis and strips STRING
                                    // and MULTI: "MULTILINESTRING ((0 0, 1 1))" gives
                                    // "MULTILINESTRING ", then "MULTILINE ", then "LINE ", then
                                    // "LINE". "POINT (1 2)" gives "POINT".
                                    geomType = geomType.Substring(0, geomType.IndexOf('(')).Replace("STRING","").Replace("MULTI","").Trim();
                                }
                                else
                                {
                                    geomType = "POLYGON";                                    
                                }
                                cmd.CommandText = insereSql;
                                cmd.Parameters.AddWithValue("TABLE_SCHEMA", dr.GetString(0));
                                cmd.Parameters.AddWithValue("TABLE_NAME", tabela);
                                cmd.Parameters.AddWithValue("geometry_column", col);
                                cmd.Parameters.AddWithValue("geometry_type", geomType);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Erro ao actualizar tabela Geometry_columns:\n" + e.Message);
            }

        }
        /// <summary>
        /// Makes sure geometry_columns exists, creating and backfilling it when the probe fails,
        /// then records the destination table's geom column with the layer's type and SRID. Errors
        /// are shown without stopping Executa.
        /// </summary>
        private void InsereNaGeometryColumns(SqlCommand cmd)
        {            
            try
            {
                cmd.CommandText = "select * from geometry_columns";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException)
            {
                CriaTabelaGeometryColumns(cmd);
                ActualizaTabelaGeometryColumns(cmd);
            }
            try
            {
                string tipo = dados.LyrOrigem.DataSourceVS.TipoGeometria.ToString();//converte o tipo de geometria OGR para o tipo do SQL SERVER
                // Every line and point variant maps to LINE or POINT, and all other types to
                // POLYGON, the same names the backfill derives.
                switch (dados.LyrOrigem.DataSourceVS.TipoGeometria)
                {
                    case OSGeo.OGR.wkbGeometryType.wkbLineString:
                    case OSGeo.OGR.wkbGeometryType.wkbMultiLineString:
                    case OSGeo.OGR.wkbGeometryType.wkbLineString25D:
                    case OSGeo.OGR.wkbGeometryType.wkbMultiLineString25D:
                        tipo = "LINE";
                        break;
                    case OSGeo.OGR.wkbGeometryType.wkbMultiPoint:
                    case OSGeo.OGR.wkbGeometryType.wkbPoint:
                    case OSGeo.OGR.wkbGeometryType.wkbPoint25D:
                    case OSGeo.OGR.wkbGeometryType.wkbMultiPoint25D:
                        tipo = "POINT";
                        break;
                    default:
                        tipo = "POLYGON";
                        break;
                }
                // After the switch this only lowercases, so the stored type is "line", "point" or
                // "polygon".
                tipo = tipo.ToLower().Replace("wkt", "").Replace("wkb", "").Replace("multi", "");

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@TABLE_NAME", dados.LyrInfoDestino.LayerName);
                cmd.Parameters.AddWithValue("@GEOMETRY_TYPE", tipo);
                cmd.Parameters.AddWithValue("@SRID", dados.LyrOrigem.SRID);

                // Removes any earlier entry of the table's column (whatever its type and SRID) so
                // the unique index does not reject the insert.
                cmd.CommandText = "delete from geometry_columns where TABLE_SCHEMA='dbo' and TABLE_NAME=@TABLE_NAME and geometry_column='geom'";
                cmd.ExecuteNonQuery();


                // The schema is fixed to dbo and the column to geom, matching the column
                // VerificaTabela creates.
                cmd.CommandText = "insert into geometry_columns (TABLE_SCHEMA, TABLE_NAME, geometry_column, SRID, GEOMETRY_TYPE) values ('dbo',@TABLE_NAME,'geom',@SRID,@GEOMETRY_TYPE)";
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MessageBox.Show("Ocorreu um erro ao inserir na geometry columns:\n" + e.Message);
            }
        }

        /// <summary>
        /// Creates the table only when the zero-row probe query fails; an existing table is used as
        /// is, without comparing its columns to data. Errors are shown, not thrown.
        /// </summary>
        private void VerificaTabela(string NomeTabela, FeatureDataTable data)
        {
            try
            {
                SqlCommand command = null;
                try
                {
                    command = con.CreateCommand();
                    command.CommandText = "select * from " + NomeSql(NomeTabela) + " where 1=0";
                    command.ExecuteScalar();
                }
                catch (SqlException)
                {
                    if (data != null)
                    {
                        string colunas = "";
                        // Source columns named geom or oid are left out, because fixed columns
                        // with those names are appended. With nome (string) and area (double) the
                        // list starts "[nome] [nvarchar](255) NULL, [area] [decimal](18, 6)
                        // NULL,".
                        foreach (DataColumn col in data.Columns)
                        {
                            if (!col.ColumnName.Equals("geom", StringComparison.CurrentCultureIgnoreCase)
                                && !col.ColumnName.Equals("oid", StringComparison.CurrentCultureIgnoreCase))
                            {
                                colunas += " " + NomeSql(col.ColumnName);
                                if (col.DataType == typeof(int))
                                {
                                    colunas += " int";
                                }
                                else if (col.DataType == typeof(string))
                                {
                                    colunas += " [nvarchar](255)";
                                }
                                else if (col.DataType == typeof(double) || col.DataType == typeof(decimal))
                                {
                                    colunas += " [decimal](18, 6)";
                                }
                                else if (col.DataType == typeof(DateTime))
                                {
                                    colunas += " Datetime";
                                }
                                else
                                {
                                    colunas += " [nvarchar](255)";
                                }
                                colunas += " NULL,";
                            }
                        }
                        // The trailing comma is needed because the primary key constraint on oid
                        // follows in the same column list.
                        colunas += "geom geometry, oid int IDENTITY(1,1) NOT NULL,";

                        command.CommandText = "CREATE TABLE "+ NomeSql(NomeTabela) + "(" + colunas + " CONSTRAINT "+NomeSql("PK_"+NomeTabela)+" PRIMARY KEY CLUSTERED([oid] ASC)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]) ON [PRIMARY]";
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        public override string ToString()
        {
            return nome;
        }

        /// <summary>
        /// Builds the @geom Udt parameter; a null geometry gives DBNull.
        /// </summary>
        public IDbDataParameter CriaParametro(SqlCommand scmd, Geometry valor)
        {
            SqlGeometry geom = null;
            if (valor != null)
            {
                byte[] blob = SharpMap.Converters.WellKnownBinary.GeometryToWKB.Write(valor);
                SqlBytes wkb = new SqlBytes(blob);
                // The geometry is built with SRID 0 regardless of the layer.
                geom = SqlGeometry.STGeomFromWKB(wkb, 0);
            }

            SqlParameter param = scmd.Parameters.Add("@geom", SqlDbType.Udt);
            param.Size = 1;
            param.UdtTypeName = "Geometry";
            if (valor == null)
            {
                param.Value = DBNull.Value;
            }
            else
            {
                param.Value = geom;
            }
            return param;
        }

        /// <summary>
        /// Copies a row into an OGR feature by position, so field i of the layer must correspond to
        /// column i of the row. The row's OID is captured just before the write so the error
        /// message can name it; it reads 0 when the failure happens earlier.
        /// </summary>
        private void PreencheFeature(OSGeo.OGR.Layer layer, OSGeo.OGR.Feature feature, FeatureDataRow dr)
        {
            Int64 oid = 0;
            try
            {
                for (int i = 0; i < feature.GetFieldCount(); i++)
                {
                    if (!dr.IsNull(i))
                    {
                        switch (feature.GetFieldType(i))
                        {
                            case OSGeo.OGR.FieldType.OFTDate:
                                break;
                            case OSGeo.OGR.FieldType.OFTDateTime:
                                break;
                            case OSGeo.OGR.FieldType.OFTInteger:
                                feature.SetField(i, (int)dr[i]);
                                break;
                            case OSGeo.OGR.FieldType.OFTReal:
                                feature.SetField(i, (double)dr[i]);
                                break;
                            default:
                                feature.SetField(i, "" + dr[i]);
                                break;
                        }
                    }
                }

                OSGeo.OGR.Geometry geom;
                geom = OSGeo.OGR.Geometry.CreateFromWkb(dr.Geometry.AsBinary());
                feature.SetGeometry(geom);


                oid = Convert.ToInt64(dr.OID);
                layer.CreateFeature(feature); //converte geometrias

            }
            catch (Exception e)
            {
                MessageBox.Show("Erro em PreencheFeature:\n" + e.Message + " \n " + e.StackTrace + "\nOID:" + oid);
            }
        }
        /// <summary>
        /// Returns true when geometry_columns exists, or when it was missing and the user agreed to
        /// create it. Returns false when the user declines or when the SqlException is for some
        /// other reason; non-SQL exceptions propagate.
        /// </summary>
        public static bool VerificarGeometryColumns(SqlCommand cmd)
        {
            try
            {
                cmd.CommandText = "select * from geometry_columns";
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqlException e)
            {
                // Recognises a missing table only by the server's error text, so a different
                // message text falls through to false.
                if (e.Message.Contains("Invalid object name 'geometry_columns'."))
                {
                    if (MessageBox.Show("A tabela geometry_columns não existe. Pretende cria-la?", "Criar Tabela", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        CriaTabelaGeometryColumns(cmd);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
