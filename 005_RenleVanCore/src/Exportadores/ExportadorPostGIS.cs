/*
 * Exports the rows of a source layer, either all of its features or only its current selection,
 * into a PostGIS table over an Npgsql connection. The connection comes from the dialog opened by
 * BrowseDestino, so a successful browse must come before Executa. Executa first calls
 * VerificaTabela, which resolves the SRID in spatial_ref_sys, creates the table, geometry column
 * and GiST index when the table is missing, and sets MultiGeom. It then optionally empties the
 * table and calls Insert for each row with parameterised values. Failures inside VerificaTabela,
 * Insert and PreencheFeature are collected through the Erros setter and shown together once the
 * export ends.
 */
using System;
using System.Collections.Generic;
using RenleVan.Core.Layers;
using SharpMap.Data;
using Npgsql;
using RenleVan.Core.Controls;
using System.Windows.Forms;
using System.Data;
using OSGeo.OSR;
using OSGeo.OGR;
namespace RenleVan.Core.Exportadores
{
    /// <summary>
    /// A single instance carries the connection, column names, SRID and geometry flag from
    /// BrowseDestino through Executa to Insert.
    /// </summary>
    public class ExportadorPostGIS  : IExportador 
    {
        /// <summary>
        /// Stays null until the first error is recorded; Executa reads null as "nothing to report".
        /// </summary>
        List<Exception> lstErros;
        /// <summary>
        /// Set by VerificaTabela from the type of the geom column, whether it creates the table or
        /// finds it; Insert then wraps geometries with multi().
        /// </summary>
        bool MultiGeom;
        /// <summary>
        /// Write-only property: each assignment appends the exception to lstErros and creates the
        /// list on first use.
        /// </summary>
        Exception Erros
        {
            set 
            {
                if (lstErros == null)
                {
                    lstErros = new List<Exception>();
                }
                lstErros.Add(value);
            }
        }
        /// <summary>
        /// Assigned only by BrowseDestino, when the dialog returns a layer info; Executa and
        /// VerificaTabela both need it set.
        /// </summary>
        private NpgsqlConnection con;
        /// <summary>
        /// Kept by Executa so that VerificaTabela can reach the source layer and the app when
        /// resolving the projection.
        /// </summary>
        DadosExportacao dados;
        /// <summary>
        /// Passed to the destination dialog as the initial geometry column name.
        /// </summary>
        string coluna_geom = "";
        string coluna_oid = "";
        /// <summary>
        /// Embedded as a numeric literal in GeomFromWKB and AddGeometryColumn; stays -1 unless
        /// VerificaTabela finds a coordinate system on the source.
        /// </summary>
        int InsertSRID = -1;
        #region IExportador Members

        public ExportadorPostGIS()
        {
        }


        public string nome
        {
            // ToString returns this name as well.
            get { return "PostGIS"; }
        }

        public string ColunaGeom
        {
            get { return coluna_geom; }
            set { coluna_geom = value; }
        }
        /// <summary>
        /// Se não for igual a vazio o Updade da table destino 
        /// não é a feito por OID
        /// </summary>
        public string ColunaOID
        {
            get { return coluna_oid; }
            set { coluna_oid = value; }
        }

        /// <summary>
        /// A null result (dialog cancelled) leaves con as it was; a non-null one also takes over
        /// the dialog's open connection for the later Executa.
        /// </summary>
        public IVSLayerInfo2 BrowseDestino(DadosExportacao dados)
        {
             FrmPostGIS frm = new FrmPostGIS();
             VSPostGISLayerInfo info=frm.Mostra(dados.LyrOrigem.LayerName, coluna_geom, coluna_oid);
            
            if (info != null)
            {
                con = frm.connection;
            }
            return info;

        }

        public bool suportaProj
        {
            // Always true for this exporter.
            get { return true; }
        }

        public bool Executa(DadosExportacao dados)
        {
            // The stopwatch is started and stopped, but its elapsed time is never read.
            System.Diagnostics.Stopwatch t = new System.Diagnostics.Stopwatch();
            t.Start();
            this.dados = dados;
            FeatureDataTable data=null;
            int passo =0;
            if (dados.TodosOsDados)
            {
                // Called with two empty strings; only the first table of the returned set is
                // exported.
                SharpMap.Data.FeatureDataSet ds = dados.LyrOrigem.DataSourceVS.ExecuteSelect("", "");
                if (ds.Tables.Count > 0)
                {
                    data = ds.Tables[0];
                    // Per-row progress step on a 0 to 10000 scale that spreads 9000 over the rows;
                    // for example, 7 rows give 9000/7 = 1285.7, which rounds to 1286.
                    passo = (int)Math.Round(9000.0 / data.Rows.Count);
                }

            }
            else
            {
                data = dados.LyrOrigem.Seleccao.DataTable;
                // Same step calculation, but over the rows of the current selection.
                passo = (int)Math.Round(9000.0 / dados.LyrOrigem.Seleccao.DataTable.Rows.Count);
            }
           

            if (data != null)
            {
                // Has to run before any insert, because it sets InsertSRID and MultiGeom, which
                // Insert relies on.
                VerificaTabela(dados.LyrInfoDestino.LayerName, data);

                using (NpgsqlCommand cmd = con.CreateCommand())
                {
                    InsereNaGeometryColumns(cmd);
                }
                // Replacing means every existing row of the destination is deleted first; this
                // runs after VerificaTabela, so the table exists by then.
                if (dados.Substituir)
                {
                    using(IDbCommand cmd =con.CreateCommand())
                    { 
                        cmd.CommandText = "delete from " + NomeTabelaSql(dados.LyrInfoDestino.LayerName);
                        cmd.ExecuteNonQuery();                            
                    }
                }

                // A single command is reused for every row; Insert clears its parameters and
                // rewrites its text on each call.
                using (NpgsqlCommand cmd = con.CreateCommand())
                {
                    foreach (FeatureDataRow dr in data.Rows)
                    {
                        Insert(dr, cmd,dados.LyrOrigem.DataSourceVS.ColunaOID,dados.LyrInfoDestino.LayerName);
                        // Clamps the bar at 10000; for example, a value of 9990 plus a step of 20
                        // becomes 10000 instead of 10010.
                        dados.Progress.Value = ((passo + dados.Progress.Value) > 10000) ? 10000 : (dados.Progress.Value + passo);
                        dados.Progress.Refresh();

                    }                    
                }              
 
            }

            // Fills the bar completely, whatever rounding left in the per-row steps.
            dados.Progress.Value = dados.Progress.Maximum;
                        
            t.Stop();
            // Errors are listed only after the whole export; the method returns true whether or
            // not any were recorded.
            if (this.lstErros != null)
            {
                FrmExceptionList frm = new FrmExceptionList();
                frm.Mostra(lstErros);
            }
            return true;
        }
        /// <summary>
        /// Devolve um identificador entre aspas, em minúsculas
        /// </summary>
        private static string IdentificadorSql(string nome)
        {
            // Lower-cases the name and doubles embedded quotes, so Nome becomes "nome" and a"b
            // becomes "a""b"; lower case matches how PostgreSQL folds unquoted names.
            return "\"" + nome.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }
        /// <summary>
        /// Devolve o nome da tabela (com o schema, se existir) entre aspas
        /// </summary>
        private static string NomeTabelaSql(string nome)
        {
            // Splits on every dot, so public.Ruas becomes "public"."ruas" and a name without a dot
            // yields one quoted part.
            string[] partes = nome.Split('.');
            for (int i = 0; i < partes.Length; i++)
            {
                partes[i] = IdentificadorSql(partes[i]);
            }
            return string.Join(".", partes);
        }
        /// <summary>
        /// Adiciona um parametro a um NpqlCommand
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="row"></param>
        /// <param name="cc"></param>
        void AdicionaParametro(NpgsqlCommand cmd, FeatureDataRow row, DataColumn cc)
        {
            // The name @p plus the column ordinal matches the placeholder that Insert writes for
            // the same column.
            Type type = cc.DataType;
            string param="@p"+cc.Ordinal;
            // A null cell becomes DBNull, so the column receives SQL NULL.
            if (row.IsNull(cc))
            { 
                cmd.Parameters.AddWithValue(param, DBNull.Value);               
                return;
            }
            if (type.Equals(typeof(int)))
            {
                cmd.Parameters.AddWithValue(param,(int) row[cc]);                
                return;
            }
            if (type.Equals(typeof(long)))
            {
                cmd.Parameters.AddWithValue(param,(long) row[cc]);
                return;
            }
            if (type.Equals(typeof(short)))
            {
                cmd.Parameters.AddWithValue(param,(short) row[cc]);
                return;
            }
            if (type.Equals(typeof(double)))
            {
                cmd.Parameters.AddWithValue(param,(double) row[cc]);
                return;
            }
            if (type.Equals(typeof(DateTime)))
            {
                cmd.Parameters.AddWithValue(param,(DateTime) row[cc]);
                return;
            }
            if (type.Equals(typeof(string)))
            {
                cmd.Parameters.AddWithValue(param, (string)row[cc]);
                return;
            }
            // Any other type, such as decimal or bool, is passed as the stored boxed value.
            cmd.Parameters.AddWithValue(param,row[cc]);
            return;
            
        }
        void Insert(FeatureDataRow dr, NpgsqlCommand cmd, string oid, string tabName)
        {
            try
            {
                string colunas = "geom";
                string nomeParametro = "";
                string cmdStr = "";
                bool res = false;
                nomeParametro = "@geom";                
                // Required because the same command carries the previous row's parameters.
                cmd.Parameters.Clear();
                // The geometry is sent as WKB bytes produced by SharpMap and rebuilt on the server
                // with the SRID from InsertSRID.
                cmd.Parameters.AddWithValue(nomeParametro, SharpMap.Converters.WellKnownBinary.GeometryToWKB.Write(dr.Geometry));
                string strvalues = "GeomFromWKB(" + nomeParametro + "," + InsertSRID + ")";
                if (MultiGeom)
                {
                    // Set when the geom column is a MULTI type, so that single geometries are
                    // promoted to match it.
                    strvalues = "multi(" + strvalues + ")";
                }
                foreach (DataColumn col in dr.Table.Columns)
                {
                    //ignora o oid
                    if (!col.ColumnName.Equals(oid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The source OID column is matched case-insensitively and left out, so the
                        // destination fills its own key.
                        nomeParametro = "@p" + col.Ordinal;

                        colunas += "," + IdentificadorSql(col.ColumnName);
                        strvalues += " ," + nomeParametro;

                        AdicionaParametro(cmd, dr, col);
                    }                   
                }
                cmdStr="insert into " + NomeTabelaSql(tabName) + "(" + colunas + ") values (" + strvalues + ")";             
                cmd.CommandText = cmdStr;
                // Zero affected rows is turned into an exception and recorded like any other
                // failure.
                res = (cmd.ExecuteNonQuery() > 0);
                if (!res)
                {
                    throw new Exception("Falhou ao executar o comando:"+cmdStr);
                }
            }
            catch (System.Exception erro)
            {

                // Recording the error instead of rethrowing lets Executa go on with the next row.
                this.Erros = erro;
            }
        }

        public static void CriaTabelaGeometryColumns(NpgsqlCommand cmd)
        {
            //os comandos sql de f_geometry_column are not updatable
            //não é possivel fazer updated na tabela com a view geometry_columns
            throw new NotSupportedException("Não é possivel criar a tabela GeometryColumns, " +
            "a tabela é criada automaticamente.");
        }
        public static void ActualizaTabelaGeometryColumns(NpgsqlCommand cmd)
        {
        }
        void InsereNaGeometryColumns(NpgsqlCommand cmd)
        {
        }
     

        /// <summary>
        /// Detects whether the table exists, resolves the SRID, and creates the table, geometry
        /// column and index when the table is missing; any failure is recorded and the export
        /// continues.
        /// </summary>
        void VerificaTabela(string NomeTabela, FeatureDataTable data)
        {
            try
            {
                using (NpgsqlCommand cmd = con.CreateCommand())
                {

                    // The name is lower-cased once here, and the same form is later passed (split
                    // into schema and table) to AddGeometryColumn and used in the index name.
                    NomeTabela = NomeTabela.ToLower();
                    bool n_existe = false;

                    //tenta fazer uma query na tabela
                    //se der erro é porque a tabela não existe
                    try
                    {
                        // The where 1=0 condition returns no rows, so only an error is
                        // informative; any NpgsqlException here counts as "missing", while other
                        // exceptions reach the outer catch.
                        cmd.CommandText = "select * from " + NomeTabelaSql(NomeTabela) + " where 1=0";                        
                        cmd.ExecuteScalar();

                    }
                    catch (NpgsqlException )
                    {
                        n_existe = true;
                    }
                    if (!n_existe)
                    {
                        // An existing table (e.g. from an earlier export) keeps the type of its geom
                        // column: a MULTI one needs the rows wrapped with multi().
                        cmd.CommandText = "select type from geometry_columns where f_geometry_column='geom' and format('%I.%I', f_table_schema, f_table_name)::regclass = @tabela::regclass";
                        cmd.Parameters.AddWithValue("@tabela", NomeTabelaSql(NomeTabela));
                        // With no matching row the scalar is null, Convert.ToString gives an empty
                        // string, and MultiGeom becomes false.
                        MultiGeom = Convert.ToString(cmd.ExecuteScalar()).StartsWith("MULTI");
                    }
                    // Without a coordinate system on the source, the SRID lookup is skipped and
                    // InsertSRID keeps its current value.
                    if (dados.LyrOrigem.DataSourceVS.CoordinateSystem != null)
                    {
                        InsertSRID = dados.LyrOrigem.DataSourceVS.SRID;
                       
                       string wkt=dados.LyrOrigem.DataSourceVS.CoordinateSystem.WKT;
                       // The proj4 string is round-tripped through an OGR SpatialReference; the
                       // normalised form is what is searched for and stored in spatial_ref_sys.
                       string proj4Str = RenleVan.Core.proj4.ListaProjecoes.GetProj4Str(dados.LyrOrigem.DataSourceVS.CoordinateSystem, dados.app);
                       ProjApi.Projection proj = new ProjApi.Projection(proj4Str);
                       SpatialReference spr = new SpatialReference("");                       
                       spr.ImportFromProj4(proj4Str);
                       string proj4Normalizado;
                       spr.ExportToProj4(out proj4Normalizado);
                       bool b_novoSRID = false;
                       bool buscapor_proj = false;
                       // Removes the @tabela parameter left over from the catalogue query.
                       cmd.Parameters.Clear();
                       // A positive SRID is checked by number; otherwise a row is searched by WKT
                       // or normalised proj4.
                       if (InsertSRID > 0)
                       {
                           cmd.CommandText = "select srid from spatial_ref_sys where srid=" + InsertSRID;
                       }
                       else
                       { 
                           buscapor_proj=true;
                           cmd.CommandText = "select srid from spatial_ref_sys where srtext=@srtext or proj4text=@proj4text";
                           cmd.Parameters.AddWithValue("@srtext", wkt);
                           cmd.Parameters.AddWithValue("@proj4text", proj4Normalizado);
                       }
                       using (NpgsqlDataReader dr = cmd.ExecuteReader())
                       {
                           if (dr.Read())
                           {
                               // On the proj4 path this adopts the srid of an existing matching
                               // definition.
                               InsertSRID = dr.GetInt32(0);                          
                           }
                           else
                           {
                               b_novoSRID = true;
                           }
                       }
                       cmd.Parameters.Clear();
                       // When nothing is found, a new spatial_ref_sys row is added: under the
                       // source SRID, or under max(srid)+1 on the proj4 path, for example 32768
                       // when the largest is 32767.
                       if (b_novoSRID)
                       {
                           if (buscapor_proj)
                           {
                               cmd.CommandText = "select max(srid)+1 from spatial_ref_sys";
                               InsertSRID = (int)cmd.ExecuteScalar();
                           }
                           cmd.CommandText = "insert into spatial_ref_sys(srid, auth_name, auth_srid, srtext, proj4text) values(" +
                               InsertSRID + ",'RenleVan'," + InsertSRID + ",@srtext,@proj4text)";
                           cmd.Parameters.AddWithValue("@srtext", wkt);
                           cmd.Parameters.AddWithValue("@proj4text", proj4Normalizado);
                           cmd.ExecuteNonQuery();
                           cmd.Parameters.Clear();
                       }

                    }
                    // Only reached when the probe query failed, meaning the table has to be
                    // created.
                    if (n_existe && data != null)
                    {
                        string campos = "";
                        //da create a tabela com base na informação do FeaturedataRow                    
                        foreach (DataColumn dc in data.Columns)
                        {
                            // A column literally named oid, in any case, is skipped because the
                            // table gets its own oid serial primary key.
                            if (!dc.ColumnName.Equals("oid", StringComparison.CurrentCultureIgnoreCase))
                            {
                                campos = campos + " " + IdentificadorSql(dc.ColumnName);
                                // Types map as: int to int; string to varchar(255); double or
                                // decimal to decimal(18, 6); DateTime to timestamp; anything else
                                // to varchar(255). For example, Nome(string) produces "nome"
                                // varchar(255) NULL,.
                                if (dc.DataType == typeof(int))
                                {
                                    campos = campos + " int";
                                }
                                else if (dc.DataType == typeof(string))
                                {
                                    campos = campos + " varchar(255)";
                                }
                                else if (dc.DataType == typeof(double) || dc.DataType == typeof(decimal))
                                {
                                    campos = campos + " decimal(18, 6)";
                                }
                                else if (dc.DataType == typeof(DateTime))
                                {
                                    campos = campos + " timestamp";
                                }
                                else
                                {
                                    campos = campos + " varchar(255)";
                                }

                                campos = campos + " NULL,";
                            }
                        }                                
                       
                        // The trailing comma left by the last column joins onto this key
                        // definition.
                        campos = campos + "oid serial NOT NULL , PRIMARY KEY (oid) ";

                        cmd.CommandText = "CREATE TABLE " + NomeTabelaSql(NomeTabela) + "(" + campos + ") ";
                        cmd.ExecuteNonQuery();

                        string gtype = dados.LyrOrigem.DataSourceVS.TipoGeometria.ToString();
                        // Single and multi variants, including 25D ones, all map to the MULTI
                        // type; any other geometry type maps to GEOMETRY.
                        switch (dados.LyrOrigem.DataSourceVS.TipoGeometria)
                        { 
                            case wkbGeometryType.wkbLineString:
                            case wkbGeometryType.wkbLineString25D:
                            case wkbGeometryType.wkbMultiLineString:
                            case wkbGeometryType.wkbMultiLineString25D:
                                gtype = "MULTILINESTRING";
                                MultiGeom = true;
                                break;
                            case wkbGeometryType.wkbPoint:
                            case wkbGeometryType.wkbPoint25D:
                            case wkbGeometryType.wkbMultiPoint:
                            case wkbGeometryType.wkbMultiPoint25D:
                                gtype = "MULTIPOINT";
                                MultiGeom = true;
                                break;
                            case wkbGeometryType.wkbPolygon:
                            case wkbGeometryType.wkbPolygon25D:
                            case wkbGeometryType.wkbMultiPolygon:
                            case wkbGeometryType.wkbMultiPolygon25D:
                                gtype = "MULTIPOLYGON";
                                MultiGeom = true;
                               break;
                            default:
                                gtype = "GEOMETRY";
                                break;
                        }
                        gtype = gtype.ToUpper();
                        // Recomputed from the final type name, so the GEOMETRY case leaves
                        // MultiGeom false.
                        MultiGeom = gtype.StartsWith("MULTI");
                        cmd.Parameters.Clear();
                        // A name with a schema prefix gives the schema and the table; an empty
                        // schema argument lets AddGeometryColumn use the current schema.
                        string[] partes = NomeTabela.Split('.');
                        // The SRID and type are inlined while the names go in as parameters; the
                        // column is always two-dimensional.
                        cmd.CommandText = "SELECT AddGeometryColumn(@esquema,@tabela,'geom'," + InsertSRID + ",'" +
                                         gtype + "',2);";
                        // For public.ruas this passes public and ruas; for ruas it passes an empty
                        // schema and ruas.
                        cmd.Parameters.AddWithValue("@esquema", partes.Length > 1 ? partes[0] : "");
                        cmd.Parameters.AddWithValue("@tabela", partes[partes.Length - 1]);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();

                        // The index name is the lower-cased table name prefixed and quoted as a
                        // single identifier, so public.ruas gives "spatial_index_public.ruas".
                        cmd.CommandText = "CREATE INDEX " + IdentificadorSql("spatial_index_" + NomeTabela) +
                        " ON " + NomeTabelaSql(NomeTabela) + " USING GIST ( geom ); ";
                        cmd.ExecuteNonQuery();
                     
                    }
                }
            }
            catch (System.Exception erro)
            {
                // Any failure during checking or creation is recorded, and Executa still goes on
                // to the inserts.
                this.Erros = erro;                
            }
        }

    
     

        #endregion
        /// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return nome;
        }
        /// <summary>
        /// Copies a row into an OGR feature by field position: nulls and date fields are left
        /// unset, integers and reals are cast, and everything else is written as text; the geometry
        /// goes across as WKB before CreateFeature.
        /// </summary>
        void PreencheFeature(OSGeo.OGR.Layer layer, OSGeo.OGR.Feature feature, FeatureDataRow dr)
        {

            try
            {
                              
                for (int i = 0; i < feature.GetFieldCount();i++)
                { 
                    if(dr.IsNull(i))
                    { 
                        continue;
                    }
                    
                    switch(feature.GetFieldType(i))
                    {
                        case FieldType.OFTDate:
                        case FieldType.OFTDateTime:
                            continue;
                        case FieldType.OFTInteger:
                            feature.SetField(i, (int)dr[i]);
                            continue;
                        case FieldType.OFTReal:
                            feature.SetField(i, (double)dr[i]);
                            continue;
                        default:
                            // Concatenating with an empty string turns the value into its ToString
                            // text.
                            feature.SetField(i, dr[i] + "");
                            continue;
                    }

                    
                }
               
                
                // The SharpMap geometry is rebuilt for OGR through its WKB bytes.
                OSGeo.OGR.Geometry g =OSGeo.OGR.Geometry.CreateFromWkb(dr.Geometry.AsBinary());

                feature.SetGeometry(g);

                layer.CreateFeature(feature);
                   
                
            }
            catch (System.Exception er)
            {
                // Errors are recorded in the same list that Executa shows at the end.
                this.Erros = er;
            }
        }

        /// <summary>
        /// Returns true when a query on geometry_columns runs, and false on any NpgsqlException.
        /// </summary>
        public static bool VerificarGeometryColumns(NpgsqlCommand cmd)
        {
            try
            {
                cmd.CommandText = "select * from geometry_columns";
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (NpgsqlException erro)
            {
                erro.Message.Contains("Invalid object name 'geometry_columns'.");
                return false;
            }
        }

       
    }
}
