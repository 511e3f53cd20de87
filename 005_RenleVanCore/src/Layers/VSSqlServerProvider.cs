/*
 * Reads and edits the features of one SQL Server table that has a geometry column, turning rows
 * into SharpMap feature rows and geometries. Every query is built as SQL text from the table and
 * column settings, plus the optional definition query, feature-ID filter and ordering. Queries run
 * either through ExecuteQueries, which fills a whole FeatureDataSet, or through the streaming
 * cycle FastExecuteIntersectionQuery, then FastRead or ODSRead until false, then FastCloseQuery.
 * An LRU cache keyed by object ID is shared by all reads: cached rows are filled from it, newly
 * read rows are added to it, and Insert, Update and Delete only change cache items until
 * GravaAlteracoesEmCache writes them in one transaction. Geometry type, SRID and coordinate system
 * are loaded lazily by Open from geometry_columns the first time TipoGeometria or CoordinateSystem
 * needs them.
 */
using System;
using Microsoft.SqlServer.Types;
using System.Collections.Generic;
using System.Text;
using System.Data;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using SharpMap.Converters.WellKnownBinary;
using System.Data.SqlClient;

using SharpMap.Converters.WellKnownText;
using System.Diagnostics;

using SharpMap.CoordinateSystems;

using Parser;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Holds connection settings and in-memory state only: each database call opens and closes its
    /// own connection, except the fast-read cycle, which keeps fastConn and fastReader open between
    /// calls until FastCloseQuery.
    /// </summary>
    public class VSSqlServerProvider : IVSEditavel, IVSProvider, IFastProvider, IOpenDataSourceProvider, IProvider, IDisposable
    {
     


        /// <summary>
        /// Constructor for the SQL Server provider.
        /// </summary>
        /// <param name="connectionString">ConnectionString to SQL Server database</param>
        public VSSqlServerProvider(string connectionString, string tableName, string geometryColumnName, string identifierColumnName)
        {
            this.ConnectionString = connectionString;
            this.Table = tableName;
            this.GeometryColumn = geometryColumnName;
            this.ObjectIdColumn = identifierColumnName;

            // The cache must exist before any read, because GetFeature, ExecuteQueries and the
            // edit methods use _Cache without a null check.
            CriaCache();
        }

        /// <summary>
        /// A flag only; no connection is held while the provider is open.
        /// </summary>
        private bool _IsOpen = false;
        public bool IsOpen
        {
            get { return _IsOpen; }
        }
        /// <summary>
        /// Sets the flag and loads metadata just once: the query runs only while _TipoGeometria is
        /// still wkbNone, so later calls only set the flag.
        /// </summary>
        public void Open()
        {
            _IsOpen = true;

            if (_TipoGeometria == OSGeo.OGR.wkbGeometryType.wkbNone)
                try
                {
                    using (SqlConnection conn = getCon())
                    using (SqlCommand cmd = conn.CreateCommand())
                    {

                        cmd.CommandText = "select SRID,GEOMETRY_TYPE from geometry_columns g where table_name=@table and geometry_column=@column";
                        // A null table or column name is sent as an empty string, which matches no
                        // row, so the geometry type stays wkbNone and the coordinate system is not
                        // set.
                        cmd.Parameters.AddWithValue("@table", Table ?? "");
                        cmd.Parameters.AddWithValue("@column", this.GeometryColumn ?? "");


                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Only the first matching row is used; with no row, SRID and the
                            // geometry type keep their current values.
                            if (dr.Read())
                            {
                                // A NULL SRID makes GetInt32 throw, which lands in the catch below
                                // and leaves the geometry type at wkbNone.
                                SRID = dr.GetInt32(0);
                                string tipo = dr.GetString(1);
                                if (!string.IsNullOrEmpty(tipo))
                                {
                                    tipo = tipo.ToLower();
                                    // Matching is by substring in this order, so "MULTIPOINT"
                                    // becomes wkbPoint, "MULTILINESTRING" wkbLineString,
                                    // "MULTIPOLYGON" wkbPolygon, and "GEOMETRYCOLLECTION"
                                    // wkbUnknown.
                                    if (tipo.Contains("point"))
                                        _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPoint;
                                    else if (tipo.Contains("line"))
                                        _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbLineString;
                                    else if (tipo.Contains("polygon"))
                                        _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPolygon;
                                    else
                                        _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbUnknown;
                                }
                                // The coordinate system is looked up from the SRID even when the
                                // type string is empty.
                                _CoordinateSystem = RenleVan.Core.SRID.SRID.GetCoordinateSystem(SRID);
                            }

                        }


                    }
                }
                catch (Exception)
                {
                    // Any failure leaves _TipoGeometria at wkbNone, so the next read of
                    // TipoGeometria runs the query again.
                    _CoordinateSystem = null;
                }

        }
        /// <summary>
        /// Only clears the flag; it matters because CoordinateSystem calls Open again only while
        /// the provider is closed.
        /// </summary>
        public void Close()
        {
            _IsOpen = false;
        }


        bool disposed = false;

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        /// <param name="disposing">If true, it is called from dispose, otherwise it is called from the finalizer</param>
        internal void Dispose(bool disposing)
        {

            if (!disposed)
            {
                disposed = true;
            }
        }
        ~VSSqlServerProvider()
        {
            Dispose();
        }

        #region IProvider Members

        private string _ConnectionString;
        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        private string _Table;
        public string Table
        {
            get { return _Table; }
            set { _Table = value; }
        }

        private string _GeometryColumn;
        public string GeometryColumn
        {
            get { return _GeometryColumn; }
            set { _GeometryColumn = value; }
        }

        private string _GeometryExpression = "{0}";
        public string GeometryExpression
        {
            get { return _GeometryExpression; }
            set { _GeometryExpression = value; }
        }

        /// <summary>
        /// Inserted verbatim after SELECT. It must include ObjectIdColumn and GeometryColumn,
        /// because the readers look both up with GetOrdinal, which throws when a name is absent.
        /// </summary>
        private string _FeatureColumns = "*";
        public string FeatureColumns
        {
            get { return _FeatureColumns; }
            set { _FeatureColumns = value; }
        }

        private string _ObjectIdColumn;
        public string ObjectIdColumn
        {
            get { return _ObjectIdColumn; }
            set { _ObjectIdColumn = value; }
        }

        /// <summary>
        /// When true, inserts leave the ID column out so the database assigns its value; updates
        /// always leave it out of the SET list.
        /// </summary>
        private bool _ObjectIdColumnIsAutomatic = true;
        public bool ObjectIdColumnIsAutomatic
        {
            get { return _ObjectIdColumnIsAutomatic; }
            set { _ObjectIdColumnIsAutomatic = value; }
        }

        /// <summary>
        /// Added as an extra AND condition to almost every query, after the bracket removal done by
        /// GetSQLDefinitionQuery.
        /// </summary>
        private string _DefinitionQuery = string.Empty;
        public string DefinitionQuery
        {
            get { return _DefinitionQuery; }
            set { _DefinitionQuery = value; }
        }

         /// <summary>
         /// Square brackets become spaces, so "[Tipo] = 2" is sent as " Tipo  = 2"; a null query
         /// becomes an empty string.
         /// </summary>
         string GetSQLDefinitionQuery()
        {
            return _DefinitionQuery == null ? "" : _DefinitionQuery.Replace('[', ' ').Replace(']', ' ');
         }

        /// <summary>
        /// Null means no filter. Only the box query and ExecuteSelect apply it.
        /// </summary>
        private string _FeatureIDFilterClause = null;
        /// <summary>
        /// Builds "ID in (3,7,9)" from {3,7,9} when ObjectIdColumn is "ID". An empty list clears
        /// the filter, and duplicate IDs are kept as given.
        /// </summary>
        public void SetFeatureIDFilter(List<int> filtro)
        {
            _FeatureIDFilterClause = null;
            if (filtro.Count > 0)
            {
                foreach (int i in filtro)
                {
                    // On the first pass the clause is still null, so no leading comma is written.
                    _FeatureIDFilterClause = _FeatureIDFilterClause + (_FeatureIDFilterClause != null ? "," : "") + i.ToString();
                }
                _FeatureIDFilterClause = this.ObjectIdColumn + " in (" + _FeatureIDFilterClause + ")";
            }
        }

        /// <summary>
        /// Appended after ORDER BY in the box, geometry and object-ID queries, but not in
        /// ExecuteSelect or the fast query, where the caller's trailing text takes that role.
        /// </summary>
        private string _OrderQuery = string.Empty;
        public string OrderQuery
        {
            get { return _OrderQuery; }
            set { _OrderQuery = value; }
        }

        /// <summary>
        /// Result columns that never become table columns. Built once from the first query's reader
        /// and then reused for every later query, including the fast cycle.
        /// </summary>
        private List<string> colunas_excluir;

        /// <summary>
        /// Returns geometries whose bounding box intersects 'bbox'
        /// </summary>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public Collection<SharpMap.Geometries.Geometry> GetGeometriesInView(BoundingBox bbox)
        {
            // Goes through the full attribute query and the cache, so pending inserts and updates
            // inside the box are included and pending deletes are left out.
            FeatureDataSet ds = new FeatureDataSet();
            ExecuteIntersectionQuery(bbox, ds);
            Collection<Geometry> features = new Collection<Geometry>();
            foreach (FeatureDataRow dr in ds.Tables[0])
            {
                features.Add(dr.Geometry);
            }

            return features;
        }

        /// <summary>
        /// A cache hit returns the cached geometry, which may hold an unsaved edit; otherwise the
        /// database is read and the result is not cached.
        /// </summary>
        public Geometry GetGeometryByID(long oid)
        {

           

            Geometry geom = null;

            if(_Cache.containsKey(oid))
                return _Cache.get(oid).Geometry;

            string strSQL = "SELECT " + GeometryColumn + ".STAsBinary() AS Geom FROM " + Table + " WHERE " + ObjectIdColumn + "='" + oid.ToString() + "'";

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(strSQL, conn))

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // If several rows match, the last one with a non-null geometry wins; with no
                    // row the result is null.
                    while (dr.Read())
                    {
                        if (dr[0] != DBNull.Value)
                            geom = GeometryFromWKB.Parse((byte[])dr[0]);
                    }
                }
                conn.Close();
            }


            return geom;
        }

        /// <summary>
        /// Returns geometry Object IDs whose bounding box intersects 'bbox'
        /// </summary>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public Collection<long> GetObjectIDsInView(BoundingBox bbox)
        {
            // Reads IDs from the database only, so features inserted but not yet saved are missing
            // and pending deletes are still listed. Convert.ToInt64 accepts both int and bigint
            // keys.
            Collection<long> objectlist = new Collection<long>();
            string strSQL = "SELECT " + ObjectIdColumn + " FROM " + Table + " where " + GetBoxFilterStr(bbox) ;
            if (!String.IsNullOrEmpty(DefinitionQuery)) strSQL += " and " + GetSQLDefinitionQuery();
            if (!String.IsNullOrEmpty(OrderQuery)) strSQL += " ORDER BY " + OrderQuery;

            using( SqlConnection Conn = new SqlConnection(ConnectionString))
            using( SqlCommand cmd = new SqlCommand(strSQL, Conn))
            {
                
           
            Conn.Open();
            using (SqlDataReader dr = cmd.ExecuteReader())
            {

                while (dr.Read())
                {
                    if (dr[0] != DBNull.Value)
                    {
                        long oid = Convert.ToInt64(dr[0]);
                        objectlist.Add(oid);
                    }
                }
            }
                Conn.Close();
            }


            return objectlist;
        }

        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
        {
            // The WKT is embedded with SRID 0, so only rows stored with SRID 0 can give
            // STIntersects = 1; rows with another SRID get NULL and are dropped.
            string whereClause = GeometryColumn + ".STIntersects(geometry::STGeomFromText('" + geom.AsText() + "', 0)) = 1";

            string strSQL = "SELECT " + this.FeatureColumns;
            strSQL += " FROM " + Table + " where " + whereClause;
            strSQL += " and not " + GeometryColumn + " is null "; 
            if (!String.IsNullOrEmpty(DefinitionQuery)) strSQL += " and " + GetSQLDefinitionQuery();
            if (!String.IsNullOrEmpty(OrderQuery)) strSQL += " ORDER BY " + OrderQuery;

            // Pending edits are matched against the geometry's bounding box, not its exact shape,
            // so an edited feature can be returned even though it only touches the box.
            ExecuteQueries(strSQL, ds, geom.GetBoundingBox());
        }
        /// <summary>
        /// Counts database rows only; pending inserts and deletes in the cache are not reflected.
        /// </summary>
        public int GetFeatureCount()
        {
            int count = 0;
            string strSQL = "SELECT COUNT(*) FROM " + Table;
            if (!String.IsNullOrEmpty(DefinitionQuery)) strSQL += " WHERE " + GetSQLDefinitionQuery();
            using (SqlConnection conn = new SqlConnection(this._ConnectionString))
            using (SqlCommand cmd = new SqlCommand(strSQL, conn))
            {
                conn.Open();
                
                count = (int)cmd.ExecuteScalar();
                conn.Close();
            }
            return count;
        }


        /// <summary>
        /// Set by Open from geometry_columns and 0 until then; the spatial filters always send SRID
        /// 0 whatever this value holds.
        /// </summary>
        private int _srid = 0;
        public int SRID
        {
            get { return _srid; }
            set { _srid = value; }
        }

        public FeatureDataRow GetFeature(long RowID)
        {
           
            // A cache hit still touches the database, because NewRow runs an empty schema query to
            // build the row.
            if (_Cache.containsKey(RowID))
            {
            FeatureDataRow row0 = this.NewRow();
            _Cache.get(RowID).FillRow(row0);

                return row0;
            }

            FeatureDataSet ds = new FeatureDataSet();
            string strSql = "select " + this.FeatureColumns + " from " + this.Table;
            // The ID is written as a bare number, and a null box is passed, so ExecuteQueries also
            // appends every pending non-deleted edit; the first row of the table is what gets
            // returned.
            strSql += " where " + this.ObjectIdColumn + "=" + RowID;

             ExecuteQueries(strSql, ds, null);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return (FeatureDataRow)ds.Tables[0].Rows[0];
            else
                return null;

        }

        /// <summary>
        /// Joins each row's envelope into one box; for example (0,0)-(1,1) and (2,-1)-(3,0) give
        /// (0,-1)-(3,1). The result is null when there are no rows or all geometries are NULL, and
        /// pending edits are ignored.
        /// </summary>
        public BoundingBox GetExtents()
        {
            using (SqlConnection conn = new SqlConnection(_ConnectionString))
            {
                // The alias g lets the column be used with method syntax, as in
                // g.Shape.STEnvelope().
                string strSql = "SELECT g." + this.GeometryColumn + ".STEnvelope().STAsText() FROM " + this.Table + " g ";

                if (!String.IsNullOrEmpty(_DefinitionQuery))
                    strSql += " WHERE " + GetSQLDefinitionQuery();

                using (SqlCommand cmd = new SqlCommand(strSql, conn))
                {
                    conn.Open();
                    BoundingBox extent = null;
                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        if (!dr.IsDBNull(0))
                        {
                            string env = dr.GetString(0);
                            Geometry geometry = SharpMap.Converters.WellKnownText.GeometryFromWKT.Parse(env);
                            BoundingBox e = geometry.GetBoundingBox();
                            if (extent == null)
                                extent = e;
                            else
                                extent = extent.Join(e);
                        }
                    }
                    dr.Close();
                    conn.Close();
                    return extent;
                }
            }
        }



        #endregion

        #region IProvider Members


        /// <summary>
        /// The connection string is returned as the ID, so two providers on the same connection
        /// string report the same value.
        /// </summary>
        public string ConnectionID
        {
            get { return this._ConnectionString; }
        }

        /// <summary>
        /// Runs the query and builds one FeatureDataTable. Database rows are taken from the cache
        /// when present and cached when not. Rows whose IDs are in the edit list are skipped and
        /// replaced by the edit list's own non-deleted items, filtered by bbox.
        /// </summary>
        private void ExecuteQueries(string query, FeatureDataSet ds, BoundingBox bbox)
        {

            using (SqlConnection conn = new SqlConnection(ConnectionString) )
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();

                cmd.CommandText = query;

                SqlDataReader dr = cmd.ExecuteReader();

                FeatureDataTable dt = new FeatureDataTable();
                // Maps a table column ordinal to a reader ordinal. For reader columns ID, SHAPE,
                // NOME with SHAPE excluded, the table has ID(0) and NOME(1), so referencia is [0,
                // 2].
                int[] referencia = new int[dr.FieldCount];

                // olha as colunas do select e acrescenta na fdt
                if (colunas_excluir == null)
                {
                    // Fixed names plus every column whose SQL type name contains "geometry" are
                    // kept out of the attribute table; the geometry goes into
                    // FeatureDataRow.Geometry instead.
                    colunas_excluir = new List<string>();
                    colunas_excluir.Add("sharpmap_tempgeometry");
                    colunas_excluir.Add("RenleVanObjectIdColumn");

                    //excluir as que são do tipo geometry
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        string tp = dr.GetDataTypeName(i);
                        if (tp.Contains("geometry"))
                        {
                            tp = dr.GetName(i);
                            colunas_excluir.Add(tp);
                        }
                    }
                }
                // Every column not excluded becomes a table column of the reader's .NET type; two
                // result columns with the same name would make Columns.Add throw.
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    string col_name = dr.GetName(i);

                    if (!colunas_excluir.Contains(col_name))
                    {
                        dt.Columns.Add(col_name, dr.GetFieldType(i));
                        referencia[dt.Columns[col_name].Ordinal] = i;
                    }


                }

                // Both ordinals are resolved on the full reader, including excluded columns, so
                // the geometry column can still be read after it was left out of the table.
                int idxObjIdColumn = dr.GetOrdinal(ObjectIdColumn);

                // Only an SQL "int" key is read with GetInt32; every other type goes through
                // GetInt64, so the key column has to be int or bigint.
                bool oid32 = dr.GetDataTypeName(idxObjIdColumn) == "int";
                int idxShape = dr.GetOrdinal(this.GeometryColumn);
                // A single value buffer is reused for every row, since GetValues overwrites it.
                object[] valores = new object[dr.FieldCount];
                
                while (dr.Read())
                {
                    FeatureDataRow fdr = dt.NewRow();
                    long fid = oid32 ? dr.GetInt32(idxObjIdColumn) : dr.GetInt64(idxObjIdColumn);
                    // An edited feature comes from the edit list below, a deleted one not at all.
                    if (_Cache.ListaEditados.ContainsKey(fid))
                        continue;
                    // A cached copy is used in place of the database values, which avoids parsing
                    // the geometry again.
                    if(_Cache.containsKey(fid))
                        _Cache.get(fid).FillRow(fdr);
                    else
                    {
                    //copia Atributos
                    dr.GetValues(valores);

                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // Copies each table column from its mapped reader position.
                            fdr[i] = valores[referencia[i]];
                        }

                    // The value arrives as SqlGeometry, so the client needs the
                    // Microsoft.SqlServer.Types assembly; it is turned into WKB and parsed by
                    // SharpMap.
                    if (!dr.IsDBNull(idxShape))
                        {
                            SqlGeometry shape = (SqlGeometry)dr.GetValue(idxShape);
                            fdr.Geometry = GeometryFromWKB.Parse(shape.STAsBinary().Buffer);
                        }
                    
                    // The OID is set before the row is cached, so the cache item carries its ID.
                    fdr.OID = fid;
                        _Cache.add(fid, new FeatureCacheItem(fdr));
                }
                    // The row is added whether it came from the cache or from the database.
                    dt.AddRow(fdr);
                }


                // Appends pending inserts (negative IDs) and updates. Only the box test applies to
                // them, not the SQL conditions, so with a null box every pending non-deleted edit
                // is added, even to the "1=0" schema queries.
                foreach (var cacheitem in _Cache.ListaEditados)
                {
                    if (cacheitem.Value.status != FeatureCacheItem.OperacaoEdicao.Delete)
                    {
                        // With a box, an edited item without geometry is left out.
                        if (bbox == null || (cacheitem.Value.Geometry != null && bbox.Intersects(cacheitem.Value.Geometry.GetBoundingBox())))
                        {
                            FeatureDataRow fdr = dt.NewRow();
                            cacheitem.Value.FillRow(fdr);
                            dt.AddRow(fdr);
                        }
                    }

                }


                // Callers read the result as ds.Tables[0].
                ds.Tables.Add(dt);

            }
        }
        /// <summary>
        /// Builds a closed five-point ring from the box, starting and ending at the lower-left
        /// corner. For example, (0,0)-(10,5) gives POLYGON ((0 0, 10 0, 10 5, 0 5, 0 0)).
        /// </summary>
        string GetBoxFilterStr(BoundingBox bbox)
        {
            LinearRing ring = new LinearRing();
            ring.Vertices.Add(new Point(bbox.Left, bbox.Bottom));
            ring.Vertices.Add(new Point(bbox.Right, bbox.Bottom));
            ring.Vertices.Add(new Point(bbox.Right, bbox.Top));
            ring.Vertices.Add(new Point(bbox.Left, bbox.Top));
            ring.Vertices.Add(new Point(bbox.Left, bbox.Bottom));

            Polygon p = new Polygon(ring);
            string wkt = GeometryToWKT.Write(p);

            string whereClause = GeometryColumn + ".STIntersects(geometry::STGeomFromText('" + wkt + "', 0)) = 1";
            return whereClause;
        }
        /// <summary>
        /// The only query that applies both the definition query and the feature-ID filter together
        /// with the box; ordering comes last.
        /// </summary>
        public void ExecuteIntersectionQuery(BoundingBox bbox, FeatureDataSet ds)
        {

            string strSql = "SELECT " + this.FeatureColumns;
            strSql += " FROM " + this.Table;
            strSql += " where " + GetBoxFilterStr(bbox);
            
            if (!String.IsNullOrEmpty(_DefinitionQuery))
                strSql += " and " + GetSQLDefinitionQuery();
            if (!string.IsNullOrEmpty(_FeatureIDFilterClause))
                strSql += " and (" + _FeatureIDFilterClause + ")";

            if (!String.IsNullOrEmpty(OrderQuery)) strSql += " ORDER BY " + OrderQuery;

            ExecuteQueries(strSql, ds, bbox);
        }

        /// <summary>
        /// Splits the table name at its first dot, so "geo.Ruas" with column SHAPE gives
        /// "#geo#Ruas#SHAPE", and a name without a dot uses schema dbo: "#dbo#Ruas#SHAPE".
        /// </summary>
        private string BuildSpatialQuerySuffix()
        {
            string schemaName;
            string tableName = this.Table;
            
            int dot = tableName.IndexOf('.');
            if ( dot == -1)
            {
                schemaName = "dbo";

            }
            else
            {
                schemaName = tableName.Substring(0, dot);
                tableName = tableName.Substring(dot+1);
            }

            return "#" + schemaName + "#" + tableName + "#" + GeometryColumn;
        }

        /// <summary>
        /// Creates the cache with room for 50,000 items, only when none exists yet.
        /// </summary>
        private void CriaCache()
        {
            if (_Cache == null)
                _Cache = new LRUCache<long, FeatureCacheItem>(1000*50);


        }
        #endregion
        /// <summary>
        /// Besides the LRU items, the cache keeps ListaEditados, the pending edits that reads and
        /// GravaAlteracoesEmCache consult.
        /// </summary>
        private LRUCache<long, FeatureCacheItem> _Cache;

        /// <summary>
        /// whereClause and resto are inserted verbatim; resto comes after every condition, so it
        /// can carry an ORDER BY. Rows with NULL geometry are never returned. Called with "1=0" it
        /// returns the column layout with no database rows.
        /// </summary>
        public  FeatureDataSet ExecuteSelect(string whereClause, string resto)
        {

            FeatureDataSet ds = new FeatureDataSet();
            string strSql = "select " + this.FeatureColumns;

            strSql += " from " + this.Table;
            strSql += " where not " + GeometryColumn + " is null ";
            if (!String.IsNullOrEmpty(whereClause)) strSql += " and (" + whereClause + ")";
            if (!String.IsNullOrEmpty(DefinitionQuery)) strSql += " and (" + GetSQLDefinitionQuery() + ")";
            if (!string.IsNullOrEmpty(_FeatureIDFilterClause)) strSql += " and (" + _FeatureIDFilterClause + ")";
            strSql += " " + resto;

            ExecuteQueries( strSql, ds,null);

            
            return ds;
        }

        public string DriverName
        {
            get { return "SqlServer"; }
        }

        /// <summary>
        /// The character used to quote string literals in SQL for this driver.
        /// </summary>
        public char CaracterString
        {
            get { return '\''; }
        }

        public string Caminho
        {
            // Joins the connection string, a backslash and "table.column", e.g.
            // "...\dbo.Ruas.SHAPE".
            get { return ConnectionString + "\\" + Table + "." + GeometryColumn; }
        }

        private IVSLayerInfo _layerInfo;

        public IVSLayerInfo LayerInfo
        {
            get
            {

                return _layerInfo;
            } 
            set
            {
                _layerInfo = value;
            }
        }

        /// <summary>
        /// Builds field metadata from an empty select, so geometry columns, being excluded from the
        /// table, don't appear as fields. The key field is marked not editable, and the first field
        /// becomes the description when none was chosen.
        /// </summary>
        public TabelaInfo GetTabelaInfo()
        {
            TabelaInfo res = null;

            CacheTabelaInfo cache = new CacheTabelaInfo();


            

            FeatureDataSet ds = this.ExecuteSelect("1=0", "");
            FeatureDataTable fdt = ds.Tables[0];

            // criar tabelainfo
            res = UtilsTI.GetTabelaInfo(cache, Table, fdt.CreateDataReader());

            res.campoPK = res.getCampo(this.ObjectIdColumn);

            res.campoPK.editavel = false;

            if (res.campoDesc == null)
                res.campoDesc = res.getCampo(0);

            return res;
        }

        public string ColunaOID
        {
            get { return this.ObjectIdColumn; }
            set { this.ObjectIdColumn = value; }
        }

        /// <summary>
        /// A handler returning false cancels the operation; with several handlers on one event,
        /// only the last handler's result is used.
        /// </summary>
        public event IVSEditavelEdicaoHandler OnBeforeInsert;
        public event IVSEditavelEdicaoHandler OnBeforeUpdate;
        public event IVSEditavelEdicaoHandler OnBeforeDelete;
        private bool _Editavel = true;

        public bool Editavel
        {
            get { return _Editavel; }
            set { _Editavel = value; }
        }
        private bool _EmEdicao = false;

        public bool EmEdicao
        {
            get { return _EmEdicao; }
            set { _EmEdicao = value; }
        }

        /// <summary>
        /// Each new feature gets the next negative ID, -1, -2, ..., so unsaved inserts stay
        /// distinct from one another; the counter is never reset.
        /// </summary>
        long insert_oid = -1;
        public FeatureCacheItem Insert(Geometry Geom, object[] ItemArray)
        {

            // The ID is used up even when OnBeforeInsert cancels the insert.
            FeatureCacheItem novo = new FeatureCacheItem(insert_oid--, Geom, ItemArray);

            if (OnBeforeInsert != null)
                if (!OnBeforeInsert(this, novo.OID, Geom, ItemArray))
                    return null;

            try
            {
            // The feature exists only in the cache, with status Insert, until
            // GravaAlteracoesEmCache writes it.
            novo.status = FeatureCacheItem.OperacaoEdicao.Insert;
            _Cache.add(novo.OID, novo);
            }
            catch (Exception)
            {
                return null;
            }

            return novo;

        }
        private string _MensagemErro = "";
        public string MensagemErro { get { return _MensagemErro; } }

        /// <summary>
        /// Only features present in the cache can be updated; for any other OID the method returns
        /// false after the event has run.
        /// </summary>
        public bool Update(long OID, Geometry Geom, object[] ItemArray)
        {
            if (OnBeforeUpdate != null)
                if (!OnBeforeUpdate(this, OID, Geom, ItemArray))
                    return false;
            bool res = false;
            if (_Cache.containsKey(OID))
            {
                FeatureCacheItem item = _Cache.get(OID);
                // The arrays given by the caller are stored by reference, not copied.
                item.ItemArray = ItemArray;
                item.Geometry = Geom;
                res = _Cache.alteraStatus(item.OID, FeatureCacheItem.OperacaoEdicao.Update);

            }
            // nao faz nada, pq vai ser tratado no commit, nao aqui!
            return res;
        }

        /// <summary>
        /// Adds a parameter named "@" plus the column name. Null cells become DBNull, and the casts
        /// to known types make AddWithValue infer the matching SQL type; other types are passed as
        /// they are.
        /// </summary>
        void AdicionaParametro(SqlCommand cmd, FeatureDataRow row, System.Data.DataColumn cc)
        {
            Type tipo = cc.DataType;

            string par = "@" + cc.ColumnName;

            if (row.IsNull(cc))
            {
                cmd.Parameters.AddWithValue(par, DBNull.Value);
                return;
            }

            if (tipo.Equals(typeof(int)))
            {
                cmd.Parameters.AddWithValue(par, (int)row[cc]);
                return;
            }

            if (tipo.Equals(typeof(Int64)))
            {
                cmd.Parameters.AddWithValue(par, (Int64)row[cc]);
                return;
            }

            if (tipo.Equals(typeof(Int16)))
            {
                cmd.Parameters.AddWithValue(par, (Int16)row[cc]);
                return;
            }

            if (tipo.Equals(typeof(double)))
            {
                cmd.Parameters.AddWithValue(par, (double)row[cc]);
                return;
            }
            if (tipo.Equals(typeof(DateTime)))
            {
                cmd.Parameters.AddWithValue(par, (DateTime)row[cc]);
                return;
            }
            if (tipo.Equals(typeof(string)))
            {
                cmd.Parameters.AddWithValue(par, (string)row[cc]);
            }
            else
                cmd.Parameters.AddWithValue(par, row[cc]);
        }

        /// <summary>
        /// Marks a cached feature for deletion; nothing is removed from the database until the
        /// commit, and an uncached OID returns false.
        /// </summary>
        public bool Delete(long OID)
        {
            if (OnBeforeDelete != null)
                if (!OnBeforeDelete(this, OID, null, null))
                    return false;
            bool res = false;
            if (_Cache.containsKey(OID))
                res = _Cache.alteraStatus(OID, FeatureCacheItem.OperacaoEdicao.Delete);

            return res;
        }

        /// <summary>
        /// Returns an empty row with the table's columns and an empty geometry of the layer's type.
        /// Reading TipoGeometria can call Open, and multi-types get the single type matched in
        /// Open.
        /// </summary>
        public FeatureDataRow NewRow()
        {
            FeatureDataSet ds = this.ExecuteSelect("1=0", "");
            FeatureDataRow row = ds.Tables[0].NewRow();

            switch (this.TipoGeometria)
            {
                case OSGeo.OGR.wkbGeometryType.wkbPoint:
                    row.Geometry = new Point();
                    break;
                case OSGeo.OGR.wkbGeometryType.wkbPolygon:
                    row.Geometry = new Polygon();
                    break;
                case OSGeo.OGR.wkbGeometryType.wkbLineString:
                    row.Geometry = new LineString();
                    break;
                default:
                    break;
            }

            return row;
        }
        /// <summary>
        /// wkbNone means the type has not been loaded yet.
        /// </summary>
        public OSGeo.OGR.wkbGeometryType _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbNone;

        /// <summary>
        /// Tipo de geometria
        /// </summary>
        public OSGeo.OGR.wkbGeometryType TipoGeometria
        {
            get
            {
                if (_TipoGeometria != OSGeo.OGR.wkbGeometryType.wkbNone)
                    return _TipoGeometria;

                Open();

                return _TipoGeometria;
            }
        }

        /// <summary>
        /// Returns an already opened connection; the caller owns it and must dispose it.
        /// </summary>
        public SqlConnection getCon()
        {

            SqlConnection conn = new SqlConnection(this.ConnectionString);
            conn.Open();
            return conn;

        }

        private ICoordinateSystem _CoordinateSystem;
        public ICoordinateSystem CoordinateSystem
        {
            get
            {
                // Metadata loads only while the provider is closed; once Open has run and failed,
                // this returns null until Close is called.
                if (_CoordinateSystem == null && !IsOpen)
                    Open();
                return _CoordinateSystem;
            }

        }
        /// <summary>
        /// Captured once from an empty select; later calls clone its structure without rows.
        /// </summary>
        private FeatureDataTable baseTable;

        public  FeatureDataTable GetNewTable()
        {
            if (baseTable == null)
            {
                FeatureDataSet ds = this.ExecuteSelect("1=0","");

                baseTable = ds.Tables[0];

            }

            return baseTable.Clone();
        }

        /// <summary>
        /// Copies values by position, so oldRow needs at least as many columns as newRow.
        /// </summary>
        public void CopiaRow(FeatureDataRow newRow, FeatureDataRow oldRow)
        {

            for (int i = 0; i < newRow.Table.Columns.Count; i++)
            {
                newRow[i] = oldRow[i];
            }
            newRow.OID = oldRow.OID;
            newRow.Geometry = oldRow.Geometry;

        }

        /// <summary>
        /// Replaces the whole cache, edit list included, so unsaved inserts, updates and deletes
        /// are dropped.
        /// </summary>
        public void LimpaCache()
        {
            this._Cache = null;
            GC.Collect();
            GC.Collect();
            this.CriaCache();
        }

        /// <summary>
        /// Uncached OIDs are ignored.
        /// </summary>
        public void AlteraStatusElemCache(long oid, FeatureCacheItem.OperacaoEdicao status)
        {
            if (_Cache.containsKey(oid))
            {

                _Cache.alteraStatus(oid, status);
            }
        }

        /// <summary>
        /// Writes every pending edit in one transaction and returns true when all succeed. Nothing
        /// pending returns true at once; on any failure the transaction is rolled back, false is
        /// returned and MensagemErro holds the error text.
        /// </summary>
        public bool GravaAlteracoesEmCache()
        {
            bool res = false;
            SqlCommand cmd = null;
            SqlTransaction tran = null;
            if (_Cache.ListaEditados.Count == 0) return true;
            using (SqlConnection Conn = new SqlConnection(ConnectionString))
                try
                {

                    if (Conn.State != ConnectionState.Open) Conn.Open();

                    tran = Conn.BeginTransaction();
                    string strSQL = "";
                    string par = "";


                    // Each item is turned into a row with the table's columns so its values can be
                    // sent as parameters.
                    foreach (FeatureCacheItem item in _Cache.ListaEditados.Values)
                    {
                        // Items with status None have nothing to write.
                        if (item.status == FeatureCacheItem.OperacaoEdicao.None)
                            continue;

                        FeatureDataRow row = this.NewRow();
                        item.FillRow(row);

                        cmd = tran.Connection.CreateCommand();
                        cmd.Transaction = tran;

                        string msg = "";// informacao para quando hanouver erros mostrar a mensagem de erro
                        switch (item.status)
                        {
                            case FeatureCacheItem.OperacaoEdicao.Delete:
                                // Deletes by ID parameter; a delete that affects no row throws and
                                // aborts the whole batch.
                                strSQL = "delete from " + Table + " where " + ObjectIdColumn + "=@" + ObjectIdColumn;
                                par = "@" + ObjectIdColumn;
                                cmd.Parameters.AddWithValue(par, item.OID);
                                cmd.CommandText = strSQL;

                                res = cmd.ExecuteNonQuery() > 0;
                                if (!res)
                                {
                                    throw new Exception("Falhou ao executar o comando:" + strSQL);
                                }
                                break;
                            case FeatureCacheItem.OperacaoEdicao.Insert:
                                // The geometry is sent as WKB and rebuilt on the server with SRID
                                // 0 and MakeValid, so the inserted row must have a geometry.
                                string colunas = GeometryColumn;
                                par = "@" + GeometryColumn;
                                cmd.Parameters.AddWithValue(par, row.Geometry.AsBinary());
                                msg += row.Geometry;
                                string valores = "geometry::STGeomFromWKB(" + par + ", 0).MakeValid()";

                                foreach (System.Data.DataColumn cc in row.Table.Columns)
                                {
                                    // Case-insensitive match; with an automatic ID and columns ID,
                                    // NOME this gives "insert into T(SHAPE,NOME) values
                                    // (geometry::STGeomFromWKB(@SHAPE, 0).MakeValid() ,@NOME)".
                                    if (!ObjectIdColumnIsAutomatic || !cc.ColumnName.Equals(ObjectIdColumn, StringComparison.CurrentCultureIgnoreCase))
                                     {

                                        par = "@" + cc.ColumnName;
                                        colunas += "," + cc.ColumnName;
                                        valores += " ," + par;

                                        // Collects column values so a failing insert reports what
                                        // it tried to write.
                                        msg += "\n" + cc + "\t" + row[cc];

                                        AdicionaParametro(cmd, row, cc);
                                    }
                                }
                                strSQL = "insert into " + Table + "(" + colunas + ") values (" + valores + ")";
                                cmd.CommandText = strSQL;
                                res = cmd.ExecuteNonQuery() > 0;
                                if (!res)
                                {
                                    throw new Exception("Falhou ao executar o comando:" + strSQL + "\n" + msg);
                                }

                                break;
                            case FeatureCacheItem.OperacaoEdicao.Update:
                                // The geometry is set only when present. The ID column is left out
                                // of SET, but its parameter is still added by the loop, because
                                // the WHERE clause uses it.
                                strSQL = "";
                                if (row.Geometry != null)
                                {
                                    strSQL = GeometryColumn + "=geometry::STGeomFromWKB(@" + GeometryColumn + ", 0).MakeValid()";
                                    cmd.Parameters.AddWithValue("@" + GeometryColumn, row.Geometry.AsBinary());
                                }
                                foreach (System.Data.DataColumn cc in row.Table.Columns)
                                {
                                    par = "@" + cc.ColumnName;
                                    if (!cc.ColumnName.Equals(ObjectIdColumn, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        strSQL += strSQL == "" ? cc.ColumnName + "=" + par : " ," + cc.ColumnName + "=" + par;
                                    }

                                    msg += "\n" + cc + "\t" + row[cc];


                                    AdicionaParametro(cmd, row, cc);



                                }
                                // With no parameters there is nothing to update, and the item
                                // counts as written.
                                if (cmd.Parameters.Count > 0)
                                {
                                    string strSQLwhere = ObjectIdColumn + "=@" + ObjectIdColumn;
                                    strSQL = "update  " + Table + " set " + strSQL + " where " + strSQLwhere;

                                    cmd.CommandText = strSQL;
                                    // An update that matches no row throws and aborts the batch.
                                    res = cmd.ExecuteNonQuery() > 0;

                                }
                                else 
                                    res = true;
                                if (!res)
                                {
                                    throw new Exception("Falhou ao executar o comando:" + strSQL + "\n" + msg);
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Every failing case throws, so reaching here with res false only happens when
                    // all pending items have status None; then nothing is committed and the method
                    // reports failure.
                    if (res)
                    {
                        tran.Commit();
                    }
                }
                catch (Exception ee)
                {
                    res = false;
                    // The stack trace is kept with the message for display.
                    _MensagemErro = ":\n" + ee.Message + "\n" + ee.StackTrace;
                }
                finally
                {
                    if (!res)
                    {
                        // Prefixes the table name; an error during rollback is ignored so the
                        // connection still gets closed.
                        _MensagemErro = "Erro ao actualizar " + this.Table + _MensagemErro;
                        if (tran != null) try { tran.Rollback(); }
                            catch (Exception)
                            {

                            }
                    }
                    Conn.Close();
                }

            return res;
        }
        public FeatureCacheItem GetCacheItem(long OID)
        {
            return _Cache.get(OID);
        }

        /// <summary>
        /// Passes the setting through to the current cache, so after LimpaCache it belongs to a new
        /// cache object.
        /// </summary>
        public bool LimitarCache
        {
            get { return _Cache.LimitarCache; }
            set { _Cache.LimitarCache = value; }
        }

        private IVSVectorLayer _Layer;

        public IVSVectorLayer Layer
        {
            set { _Layer = value; }
            get { return _Layer; }
        }

        /// <summary>
        /// Reads the next row with its geometry.
        /// </summary>
        public bool FastRead(FeatureDataRow fdr)
        {
            return FastRead(fdr, true);
        }

        /// <summary>
        /// State of the one open fast query; a provider runs one fast query at a time.
        /// </summary>
        System.Data.SqlClient.SqlConnection fastConn = null;
        System.Data.SqlClient.SqlDataReader fastReader = null;
        SharpMap.Data.FeatureDataTable fastFDT = null;
        BoundingBox fastBbox = null;
        /// <summary>
        /// Walks the edit list after the database rows run out, so pending inserts and updates are
        /// returned last.
        /// </summary>
        Dictionary<long, FeatureCacheItem>.Enumerator fastCacheEnum;
        int fastidxObjIdColumn;
        int fastidxShape;
        bool fastoid32;
        int[] fastreferencia = null;


        /// <summary>
        /// Returns the next feature into fdr. Database rows come first, with edited IDs skipped and
        /// cached rows filled from the cache; then non-deleted edit-list items that meet the saved
        /// box. Returns false when there is no open query or both sources are exhausted.
        /// </summary>
        public bool FastRead(FeatureDataRow fdr, bool WithGeom)
        {

            bool res = false;
            if (fastConn == null || fastReader == null)
                return res;

            // faz a leitura dos dados da BD
            while (fastReader.Read())
            {
                // Same int/bigint rule for the key as in ExecuteQueries.
                long fid = fastoid32 ? fastReader.GetInt32(fastidxObjIdColumn) : fastReader.GetInt64(fastidxObjIdColumn);
                // An edited feature comes from the edit list below, a deleted one not at all.
                if (_Cache.ListaEditados.ContainsKey(fid))
                    continue;
                // ver se esta na cache , se estiver le da cache
                if (_Cache.containsKey(fid))
                {
                    // A cached row is returned with its cached geometry even when WithGeom is
                    // false.
                    _Cache.get(fid).FillRow(fdr);
                    return true;
                }

                // nao estando na cache preenche a row com os dados da BD

                //copia Atributos

                int i;
                // fastreferencia maps each fastFDT column to its reader position; fdr must have
                // the same column layout.
                for (i = 0; i < fastFDT.Columns.Count; i++)
                {
                    fdr[i] = fastReader.GetValue(fastreferencia[i]);
                }

                // Without geometry, fdr.Geometry is left as it was.
                if (WithGeom && !fastReader.IsDBNull(fastidxShape))
                {
                    SqlGeometry shape = (SqlGeometry)fastReader.GetValue(fastidxShape);
                    fdr.Geometry = GeometryFromWKB.Parse(shape.STAsBinary().Buffer);
                }

                fdr.OID = fid;
                res = true;

                // coloca em cache as features que leu da bd
                _Cache.add(fid, new FeatureCacheItem(fdr));

                return res;
            }

            // ver se ha alguma na cache em falta e preenche a row com os dados da cache
            while (!res && fastCacheEnum.MoveNext())
            {
                FeatureCacheItem cacheitem = fastCacheEnum.Current.Value;
                if (cacheitem.status != FeatureCacheItem.OperacaoEdicao.Delete)
                {
                    // A null box accepts every item; with a box, an item without geometry is
                    // skipped.
                    if (fastBbox == null || (cacheitem.Geometry != null && cacheitem.Geometry.GetBoundingBox().Intersects(fastBbox)))
                    {
                        cacheitem.FillRow(fdr);
                        res = true;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Opens fastConn and a reader over the box and filter conditions and keeps them open for
        /// FastRead. resto is appended last; the feature-ID filter and OrderQuery are not applied
        /// here.
        /// </summary>
        public bool FastExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox)
        {

            bool res = true;
            try
            {

            fastConn = new SqlConnection(ConnectionString);
            fastConn.Open();
            
                SqlCommand cmd = fastConn.CreateCommand();

            string query;

            query = "select " + FeatureColumns + "  from " + Table + " where ";

            // The box filter is optional; without it only the NULL geometry test and the given
            // conditions apply.
            if (bbox != null)
                query += GetBoxFilterStr(bbox) + " and ";
            query += " not " + GeometryColumn + " is null ";
            if (whereClause != null && whereClause.Length > 0 ) query += " and (" + whereClause + ")";
            if (!String.IsNullOrEmpty(DefinitionQuery)) query += " and (" + GetSQLDefinitionQuery() + ")";

            query += " " + resto;

                cmd.CommandText = query;

                fastReader = cmd.ExecuteReader();



                // Ordinals are resolved only on the first fast query and kept, so FeatureColumns
                // has to give the same column order on later fast queries.
                if (fastreferencia == null)
                {
                    fastreferencia = new int[fastReader.FieldCount];
                    fastidxObjIdColumn = fastReader.GetOrdinal(ObjectIdColumn);

                    fastoid32 = fastReader.GetDataTypeName(fastidxObjIdColumn) == "int";
                    fastidxShape = fastReader.GetOrdinal(this.GeometryColumn);

                }



                // olha as colunas do select e acrescenta na fdt
                if (colunas_excluir == null)
                {
                    colunas_excluir = new List<string>();
                    colunas_excluir.Add("sharpmap_tempgeometry");
                    colunas_excluir.Add("RenleVanObjectIdColumn");

                    //excluir as que são do tipo geometry
                    int i;
                    for (i = 0; i < fastReader.FieldCount; i++)
                    {
                        string tp = fastReader.GetDataTypeName(i);
                        if (tp.Contains("geometry"))
                        {
                            tp = fastReader.GetName(i);
                            colunas_excluir.Add(tp);
                        }
                    }
                }

                // The column layout is built once and reused by later fast queries; only a failure
                // resets it.
                if (fastFDT == null)
                {

                    fastFDT = new FeatureDataTable();
                    for (int i = 0; i < fastReader.FieldCount; i++)
                    {
                        string col_name = fastReader.GetName(i);

                        if (!colunas_excluir.Contains(col_name))
                        {
                            fastFDT.Columns.Add(col_name, fastReader.GetFieldType(i));
                            fastreferencia[fastFDT.Columns[col_name].Ordinal] = i;
                        }


                    }

                }
                // Saved for FastRead's pass over the edit list.
                fastBbox = bbox;
                // A dictionary enumerator, so if the edit list changes before FastRead finishes
                // with it, MoveNext throws.
                fastCacheEnum = this._Cache.ListaEditados.GetEnumerator();
                res = true;




            }
            catch (Exception)
            {
                // Clears the fast state so FastRead returns false at once.
                if (fastConn != null) fastConn.Dispose();
                fastConn = null;
                fastReader = null;
                fastFDT = null;
                fastreferencia = null;
                fastBbox = null;
                res = false;
            }

            return res;           

        }

        /// <summary>
        /// Closing the connection also ends the reader. fastFDT and fastreferencia are kept for the
        /// next fast query, so its column layout must match.
        /// </summary>
        public bool FastCloseQuery()
        {
            bool res = false;
            try
            {
                if (fastConn != null)
                {
                    fastConn.Close();
                    fastConn.Dispose();
                }

                res = true;

            }
            catch (Exception)
            {

                res = false;
            }
            fastConn = null;
            fastReader = null;
            fastBbox = null;
            return res;
        }

        /// <summary>
        /// Clears the lookup's SQL items and reloads them from LookSQL, using the first column as
        /// the key and the second as the text. A row that addItem rejects, or that has fewer than
        /// two columns, is skipped; NULL values become empty strings through DBNull.ToString.
        /// </summary>
        public void CarregaLookupSQL(CampoInfo cp)
        {
            
            if (cp.lookup == null ) 
                return;

            
            cp.lookup.ApagaItensSQL();
            if(String.IsNullOrEmpty(cp.lookup.LookSQL))
                return;

                using (SqlConnection Conn = new SqlConnection(ConnectionString))
                {

                    Conn.Open();
                    using (SqlCommand cmd = Conn.CreateCommand())
                    {
                        cmd.CommandText = cp.lookup.LookSQL;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                try
                                {
                                    cp.lookup.addItem(dr[0].ToString(), dr[1].ToString(), true);
                                }catch(Exception)
                                {

                                }

                            }
                        }
                    }

                    Conn.Close();
                }

        }

        /// <summary>
        /// Stored flags only; Insert and Delete do not read them.
        /// </summary>
        private bool _PodeInserir = true;
        public bool PodeInserir
        {
            get { return _PodeInserir; }
            set { _PodeInserir = value; }
        }

        private bool _PodeApagar = true;
        public bool PodeApagar
        {
            get { return _PodeApagar; }
            set { _PodeApagar = value; }
        }

        #region ODSDATALINK

        /// <summary>
        ///  Le o proximo registo do datareader e passa para a fdr
        ///  retorna true se ler um registo, false em caso de erro ou nao existir mais registos
        /// </summary>
        /// <param name="fdr"></param>
        /// <param name="wkb"></param>
        /// <returns></returns>
        public bool ODSRead(FeatureDataRow fdr, out byte[] wkb)
        {

            // Reads without parsing the geometry, so for database rows the WKB is taken straight
            // from the reader's current row.
            bool res = FastRead(fdr, false);
            // an edited feature's geometry is the cached one, and the reader may be past its rows
            if (res && _Cache.ListaEditados.ContainsKey(fdr.OID))
                wkb = fdr.Geometry != null ? fdr.Geometry.AsBinary() : null;
            else
                wkb = res ? ((SqlGeometry)fastReader.GetValue(fastidxShape)).STAsBinary().Buffer : null;
            return res;

        }
        /// <summary>
        /// Prepara a execucao da query para depois se poder usar ODSRead ou INSELECT para ler as linhas seleccionadoas
        /// </summary>
        /// <returns></returns>
        public bool ODSExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox)
        {

            // Same query and state as the fast cycle; read the rows with ODSRead and finish with
            // ODSCloseQuery.
            return FastExecuteIntersectionQuery(campos, whereClause, resto, bbox);

        }

        /// <summary>
        /// Liberta os recursos alocados na fase da query para leitura em ODSRead 
        /// </summary>
        /// <returns></returns>
        public bool ODSCloseQuery()
        {

            return FastCloseQuery();

        }

        /// <summary>
        /// Reads the field directly, so Open or CoordinateSystem must already have set the
        /// coordinate system.
        /// </summary>
        public string GetPRJstr()
        {
            return _CoordinateSystem.WKT;
        }



        #endregion
    }
}
