/*
 * Serves the features of one spatial database table as rows, geometries and ids, and keeps local
 * edits until they are written back. Subclasses supply the connection and the SQL fragments. Every
 * read path builds a select whose geometry comes back as WKB in a column named vs_wkb_geom, then
 * merges the database rows with the shared LRU cache. Rows whose id is in the cache's edit list
 * are skipped, and the non-deleted edited items are appended instead. Insert, Update and Delete
 * only change the cache, and GravaAlteracoesEmCache later writes them in one transaction. The Fast
 * and ODS methods keep one open reader in fields, so a query must be opened, then read, then
 * closed, in that order.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;

using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using Parser;
using OSGeo.OSR;
using System.Collections.ObjectModel;
using System;
using SharpMap.Converters.WellKnownText;
using RenleVan.Core.SRID;
using SharpMap.CoordinateSystems;
using SharpMap.CoordinateSystems.Transformations;

namespace RenleVan.Core.Layers
{
	/// <summary>
	/// Base for providers bound to one table, geometry column and id column; the abstract members
	/// supply the dialect-specific SQL, the connection and parameter binding.
	/// </summary>
	public abstract class DBProvider
		: IVSEditavel, IVSProvider, IFastProvider, IOpenDataSourceProvider, IProvider, IDisposable
    {
        #region Membros de IVSProvider
        /// <summary>
        /// Set by Open and cleared by Close; Open sets it before looking anything up, so it is true
        /// even when that lookup fails.
        /// </summary>
        private bool _IsOpen;

		public bool IsOpen
		{
			get { return _IsOpen; }
		}

        #endregion

        /// <summary>
        /// Each query method asks for a new connection and disposes it at the end of its using
        /// block; only the Fast path keeps one across calls.
        /// </summary>
        public abstract IDbConnection getCon();

        /// <summary>
        /// Passed to subclasses through getCon, and returned as is by ConnectionID and as the first
        /// part of Caminho.
        /// </summary>
        private string _ConnectionString;

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        /// <summary>
        /// Concatenated into every SQL statement as written; a value with a dot is read by
        /// BuildSpatialQuerySuffix as schema.table.
        /// </summary>
        private string _Table;
        public string Table
        {
            get { return _Table; }
            set { _Table = value; }
        }

        /// <summary>
        /// Used in the "not ... is null" filter of every select, and skipped as an ordinary column
        /// when edits are written back.
        /// </summary>
        private string _GeometryColumn;
        public string GeometryColumn
        {
            get { return _GeometryColumn; }
            set { _GeometryColumn = value; }
        }

        /// <summary>
        /// Looked up by name in every reader, so the selected columns must include it; it also keys
        /// updates and deletes.
        /// </summary>
        private string _ObjectIdColumn;
        public string ObjectIdColumn
        {
            get { return _ObjectIdColumn; }
            set { _ObjectIdColumn = value; }
        }

        private string _GeometryExpression = "{0}";
        public string GeometryExpression
        {
            get { return _GeometryExpression; }
            set { _GeometryExpression = value; }
        }

        /// <summary>
        /// Select list used when no explicit field list is given; with "*" the reader also returns
        /// the raw geometry column, which is then left out of the row columns.
        /// </summary>
        private string _FeatureColumns = "*";
        public string FeatureColumns
        {
            get { return _FeatureColumns; }
            set { _FeatureColumns = value; }
        }

        /// <summary>
        /// Appended with AND to every select and count, after GetSQLDefinitionQuery turns its
        /// square brackets into spaces.
        /// </summary>
        private string _DefinitionQuery = string.Empty;
        public string DefinitionQuery
        {
            get { return _DefinitionQuery; }
            set { _DefinitionQuery = value; }
        }

        /// <summary>
        /// Added as ORDER BY only in GetObjectIDsInView and getIntersectionQueryExpression;
        /// ExecuteSelect ignores it.
        /// </summary>
        private string _OrderQuery = string.Empty;
        public string OrderQuery
        {
            get { return _OrderQuery; }
            set { _OrderQuery = value; }
        }

        /// <summary>
        /// Open starts from this value when it reads the table's SRID, so if neither query returns
        /// a row, spatial_ref_sys is looked up with -2.
        /// </summary>
        private int _srid = -2;  // define o srid do layer, -2 = desconhecido
        public int SRID
        {
            get { return _srid; }
            set { _srid = value; }
        }


        /// <summary>
        /// Identifies the connection by its connection string.
        /// </summary>
        public string ConnectionID
        {
            get { return _ConnectionString; }
        }

        public string DriverName
        {
            // The same fixed driver name for every subclass.
            get { return "SqlServer"; }
        }

        public char CaracterString
        {
            // Always a single quote.
            get { return '\''; } 
        }

	public string Caminho
	{
		// For ConnectionString "cs", Table "t" and GeometryColumn "g" this yields "cs\t.g".
		get { return ConnectionString + @"\" + Table + "." + GeometryColumn; }
	}

        IVSLayerInfo _layerInfo;
        public IVSLayerInfo LayerInfo
        {
            get { return _layerInfo; }
            set { _layerInfo = value; }
        }

        /// <summary>
        /// Plain flags read by callers; nothing in the provider checks them before Insert, Update
        /// or Delete.
        /// </summary>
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
            set 
            {
                _EmEdicao = value; 
            }
        }

        /// <summary>
        /// wkbNone means "not yet known" and makes the TipoGeometria getter query the table; Open
        /// may fill it first.
        /// </summary>
        private OSGeo.OGR.wkbGeometryType _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbNone;
        public OSGeo.OGR.wkbGeometryType TipoGeometria
        {
            get
            {
                // Runs at most until one value other than wkbNone is stored; if the table has no
                // non-null geometry, no row is read and the next call queries again.
                if (_TipoGeometria == OSGeo.OGR.wkbGeometryType.wkbNone)
                {
                    using (IDbConnection con = getCon())
                    {
                        using (IDbCommand cmd = con.CreateCommand())
                        {
                            // Reads one non-null geometry as text and judges its type by the
                            // keywords in it.
                            cmd.CommandText = "select AsText(" + GeometryColumn + ") as geom from " + Table + " where not " + GeometryColumn + " is null  limit 1";
  
                            try
                            {
                                using (IDataReader dr = cmd.ExecuteReader())
                                {
                                        if(dr.Read())
                                        {
                                            string geom = dr.GetString(0);
                                            geom = geom.ToLower();
                                            // Multi forms are tested before single ones because
                                            // "multipoint" also contains "point" and
                                            // "multipolygon" contains "polygon"; "line" catches
                                            // both "linestring" and "linearring" text.
                                            if (geom.Contains("multipoint")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbMultiPoint;
                                            else if (geom.Contains("point")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPoint;
                                            else if (geom.Contains("multilinestring")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbMultiLineString;
                                            else if (geom.Contains("line")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbLineString;
                                            else if (geom.Contains("multipolygon")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbMultiPolygon;
                                            else if (geom.Contains("polygon")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPolygon;
                                            else _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbUnknown;
                                        }
                               }
                             }
                            catch (Exception)
                            {
                                // Any failure stores wkbUnknown, which differs from wkbNone, so
                                // the failing query is not retried by later calls.
                                _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbUnknown;
                            }
                        }
                    }
                }
                return _TipoGeometria;
            }
        }


        /// <summary>
        /// Plain flag for callers; Insert does not check it.
        /// </summary>
        private bool _PodeInserir = true;//Todos podem inserir
        /// <summary>
        /// Representa a possibilidade ou não de inserir um objeto neste provedor
        /// </summary>
        public bool PodeInserir
        {
            get { return _PodeInserir; }
            set { _PodeInserir = value; }
        }

        private bool _PodeApagar = true;
        /// <summary>
        /// Representa a possibilidade ou não de apagar um objeto deste provedor
        /// </summary>
        public bool PodeApagar
        {
            get { return _PodeApagar; }
            set { _PodeApagar = value; }
        }



        /// <summary>
        /// Expects the column to hold a byte array in WKB form and parses it with SharpMap; a
        /// DBNull gives null, and any other value type makes the cast throw.
        /// </summary>
        protected virtual Geometry ReadGeometry(IDataReader dr, int idxGeom)
        {
            //Converte valor do objeto (geometria) para WKB.
            if (!dr.IsDBNull(idxGeom))
            {
                byte[] bytes = (byte[])dr.GetValue(idxGeom);
                return SharpMap.Converters.WellKnownBinary.GeometryFromWKB.Parse(bytes);
            }
            return null;
        }

        private string _FeatureIDFilterClause = null;
        /// <summary>
        /// Builds an IN clause on the id column that ExecuteSelect and
        /// getIntersectionQueryExpression add with AND; for [3, 7] with id column "gid" the clause
        /// is "gid in (3,7)". An empty list clears the filter, and a null list throws on Count.
        /// </summary>
        public void SetFeatureIDFilter(List<int> filtro)
        {
            _FeatureIDFilterClause = null;
            if (filtro.Count > 0)
            {
                foreach (int i in filtro)
                {
                    // The comma is added only once the clause is non-null, so the first id has no
                    // leading separator.
                    _FeatureIDFilterClause = _FeatureIDFilterClause + (_FeatureIDFilterClause != null ? "," : "") + i.ToString();
                }
                _FeatureIDFilterClause = this.ColunaOID + " in (" + _FeatureIDFilterClause + ")";
            }
        }

        #region IProvider Members

        /// <summary>
        /// Resolves the layer's coordinate system once; while _CoordinateSystem is set, later calls
        /// only mark the provider open.
        /// </summary>
        public void Open()
        {
            _IsOpen = true;
            if (_CoordinateSystem == null)
            {
                try
                {
                    using (IDbConnection con = getCon())
                    {
                        using (IDbCommand cmd = con.CreateCommand())
                        {
                            int coordsys = this.SRID;
                            // The first query must return the SRID as an integer in column 0 and a
                            // geometry type name in column 1.
                            cmd.CommandText = GetOpenSQL_1();
                            try
                            {
                                using (IDataReader dr = cmd.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        coordsys = dr.GetInt32(0);
                                        string geom_type = dr.GetString(1);
                                        // Only fills the type when nothing set it yet; here multi
                                        // forms fold into the single ones, so "multipolygon"
                                        // becomes wkbPolygon and "multipoint" becomes wkbPoint.
                                        if (_TipoGeometria == OSGeo.OGR.wkbGeometryType.wkbNone && !string.IsNullOrEmpty(geom_type))
                                        {
                                            geom_type = geom_type.ToLower();
                                            if (geom_type.Contains("point")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPoint;
                                            else if (geom_type.Contains("line")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbLineString;
                                            else if (geom_type.Contains("polygon")) _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbPolygon;
                                            else _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbUnknown;
                                        }
                                        // May return null for an SRID it does not know, which
                                        // leads to the spatial_ref_sys lookup below.
                                        _CoordinateSystem = RenleVan.Core.SRID.SRID.GetCoordinateSystem(coordsys);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // If the first query throws, the second one supplies only the
                                // SRID; the type is reset to wkbNone so TipoGeometria will query
                                // the data itself.
                                cmd.CommandText = GetOpenSQL_2();
                                _TipoGeometria = OSGeo.OGR.wkbGeometryType.wkbNone;
                                using (IDataReader dr = cmd.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        coordsys = dr.GetInt32(0);
                                        _CoordinateSystem = RenleVan.Core.SRID.SRID.GetCoordinateSystem(coordsys);
                                    }
                                }

                            }
                            // Falls back to parsing the projection WKT stored for this SRID in the
                            // spatial_ref_sys table.
                            if (_CoordinateSystem == null)
                            {
                                // vá na tabela spatial_ref_sys e busque a descrição da projeção
                                using (IDbConnection con2 = getCon())
                                {
                                    using (IDbCommand cmd2 = con.CreateCommand())
                                    {
                                        cmd2.CommandText = "select srtext from spatial_ref_sys where srid=" + coordsys;
                                        using (IDataReader dr2 = cmd2.ExecuteReader())
                                        {
                                            if (dr2.Read())
                                            {
                                                string prj = dr2.GetString(0);
                                                CoordinateSystemFactory factory = new CoordinateSystemFactory();
                                                _CoordinateSystem = factory.CreateFromWkt(prj);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure leaves no coordinate system, and IsOpen stays true, so the
                    // CoordinateSystem getter will not call Open again.
                    _CoordinateSystem = null;
                }

            }
        }

        /// <summary>
        /// SQL for the first metadata query in Open (SRID in column 0, type name in column 1).
        /// </summary>
        public abstract string GetOpenSQL_1();

        /// <summary>
        /// SQL for the fallback metadata query in Open, which is read only for the SRID in column
        /// 0.
        /// </summary>
        public abstract string GetOpenSQL_2();



        /// <summary>
        /// Only clears the flag; the cached coordinate system and geometry type stay.
        /// </summary>
        public void Close()
        {
            _IsOpen = false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases no connection or cache; the Fast connection is closed only by FastCloseQuery.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the Finalization queue  
            // to prevent finalization code for this object  
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; the flag is not checked anywhere else.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Indicate that the instance has been disposed.
                this.disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Runs Dispose, which also removes the object from the finalization queue.
        /// </summary>
        ~DBProvider()
        {
            Dispose();
        }

        #region internals (Queries, SRID support, etc)

        /// <summary>
        /// Set once by Dispose(bool) and never reset.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Returns geometries within the specified bounding box
        /// </summary>
        /// <remarks>
        /// See <see cref="IProvider.GetGeometriesInView"/>.
        /// </remarks>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
        {
            // Runs the bounding-box query, which also merges cached edits, and keeps only the
            // geometry of each row.
            FeatureDataSet ds = new FeatureDataSet();
            ExecuteIntersectionQuery(bbox, ds);
            Collection<Geometry> features = new Collection<Geometry>();

            foreach (FeatureDataRow row in ds.Tables[0])
            {
                features.Add(row.Geometry);
            }
            return features;
        }


        /// <summary>
        /// Square brackets are replaced by spaces, even inside string literals: "[nome]='a'"
        /// becomes " nome ='a'". A null query gives an empty string.
        /// </summary>
        private string GetSQLDefinitionQuery()
        {
            if (_DefinitionQuery != null)
                return _DefinitionQuery.Replace('[',' ').Replace(']',' ');
            else
                return "";
        }
        /// <summary>
        /// Returns the geometry corresponding to the Object ID
        /// </summary>
        /// <remarks>
        /// See <see cref="IProvider.GetGeometryByID"/>.
        /// </remarks>
        /// <param name="oid"></param>
        /// <returns></returns>
        public Geometry GetGeometryByID(long oid)
        {
            Geometry geom = null;
            
            // A cache hit returns the cached geometry, including an edited one; a database read is
            // not added to the cache.
            if (_Cache.containsKey(oid)) return _Cache.get(oid).Geometry;

            using (IDbConnection con = getCon())
            {
                // The id is put in quotes as text, so the database has to compare it with the id
                // column.
                string strSQL = "SELECT " + GetGeomAsBinaryExpression() + " FROM " + Table + " WHERE " + ObjectIdColumn + "='"+ oid +"'";
                using (IDbCommand command  = con.CreateCommand())
	            {
                command.CommandText = strSQL;
                using (IDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // The query selects only the geometry expression, so it is read from
                        // ordinal 0.
                        geom = ReadGeometry(dr, 0);
                    }
                }
                }

                con.Close();
            }

            return geom;
        }

        /// <summary>
        /// Returns the ids of the geometries within the specified bounding box
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <param name="bbox"></param>
        /// <returns></returns>
        public Collection<long> GetObjectIDsInView(BoundingBox bbox)
        {
            // Returns only ids stored in the database that pass the box filter and definition
            // query; cached inserts and edits are not merged, and the ID filter is not applied.
            Collection<long> objectlist = new Collection<long>();
            using (IDbConnection con = getCon())
            {
                string cmdtext = "SELECT " + ObjectIdColumn + " FROM " + Table + " where " 
                    + GetBoxFilterStr(bbox);

                if (!string.IsNullOrEmpty(DefinitionQuery))
                    cmdtext = cmdtext + " and " + GetSQLDefinitionQuery();

                if (!string.IsNullOrEmpty(OrderQuery))
                    cmdtext = cmdtext + " ORDER BY " + OrderQuery;

                using (IDbCommand command  = con.CreateCommand())
	            {
                    command.CommandText = cmdtext;
                    using (IDataReader dr  = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Rows with a null id are dropped; the rest are widened to long,
                            // whatever their integer type.
                            if (dr[0] != DBNull.Value)
                            {
                                long id = Convert.ToInt64(dr[0]);
                                objectlist.Add(id);
                            }
                        }
                    }
                    con.Close();
                }
            }

            return objectlist;
        }

        /// <summary>
        /// Must produce the geometry as WKB under the alias vs_wkb_geom, the name the readers look
        /// up.
        /// </summary>
        protected abstract string GetGeomAsBinaryExpression();

        protected abstract string GetIntersectGeomExpression(Geometry geom);

        /// <summary>
        /// Returns a condition, without a leading AND, that keeps rows whose geometry falls in the
        /// box.
        /// </summary>
        protected abstract string GetBoxFilterStr(BoundingBox bbox);

        /// <summary>
        /// Must be a complete select, since a WHERE may be appended, whose rows hold WKT text in
        /// column 0.
        /// </summary>
        protected abstract string GetEnvelopeExpression();

        /// <summary>
        /// Performs an intersection on the datasource using the specified query filter using a <see cref="BoundingBox"/>
        /// </summary>
        /// <param name="geom">The geometry filtering candidates</param>
        /// <param name="ds"></param>
        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
        {
            // Only the geometry's bounding box is used as the filter, so candidates are box hits,
            // not exact intersections.
            ExecuteIntersectionQuery(geom.GetBoundingBox(), ds);
        }

        /// <summary>
        /// Returns the number of features in the dataset
        /// </summary>
        /// <remarks>
        /// See <see cref="IProvider.GetFeatureCount"/>.
        /// </remarks>
        /// <returns></returns>
        public int GetFeatureCount()
        {
            // Counts database rows that pass the definition query; cached inserts, deletes and the
            // ID filter do not change the number.
            int count = 0;
            
            using (IDbConnection con = getCon())
            {
                string strSQL = "SELECT COUNT(*) FROM " + Table;
                if (!string.IsNullOrEmpty(DefinitionQuery))
                    strSQL = strSQL + " WHERE " + GetSQLDefinitionQuery();

                using (IDbCommand command  = con.CreateCommand())
	            {
                command.CommandText = strSQL;
                count = Convert.ToInt32(command.ExecuteScalar());

                con.Close();
                }
            }

            return count;
        }


        /// <summary>
        /// Returns the feature with the specified Row ID. 
        /// <remarks>
        /// </remarks>
        /// </summary>
        /// <remarks>
        /// See <see cref="IProvider.GetFeature"/>.
        /// </remarks>
        /// <param name="RowID">id of feature</param>
        /// <returns>datarow</returns>
        public FeatureDataRow GetFeature(long RowID)
        {
            // A cached feature is copied into a fresh row shaped like the table's columns, so
            // edits not yet written are what the caller sees.
            if (_Cache.containsKey(RowID))
            {
                FeatureDataRow dr = NewRow();
                _Cache.get(RowID).FillRow(dr);
                return dr;
            }

            FeatureDataSet ds = new FeatureDataSet();
            string strSQL = "select " + FeatureColumns + "," + GetGeomAsBinaryExpression() + " from " + Table;
            // The id goes into the SQL unquoted here, unlike in GetGeometryByID.
            strSQL = strSQL + " where " + ObjectIdColumn + "=" + RowID;

            // A null box makes ExecuteQueries append every non-deleted edited item as well, so
            // after a miss row 0 is the database row when it exists.
            ExecuteQueries(strSQL, ds, null);

            if (ds.Tables.Count > 0 &&  ds.Tables[0].Rows.Count > 0)
                return (FeatureDataRow)ds.Tables[0].Rows[0];
            else
                return null;
        }
        /// <summary>
        /// Returns the extents of the dataset
        /// </summary>
        /// <remarks>
        /// See <see cref="IProvider.GetExtents"/>.
        /// </remarks>
        /// <returns>A <see cref="BoundingBox"/> containing at the total extent of the 
        /// FeatureDataset.</returns>
        public BoundingBox GetExtents()
        {
            using (IDbConnection con = getCon())
            {
                // Each row's WKT is parsed and its box is joined to the running extent; the result
                // is null when no row has a non-null value.
                string strSQL = GetEnvelopeExpression();
                if (!string.IsNullOrEmpty(_DefinitionQuery))
                    strSQL = strSQL + " WHERE " + GetSQLDefinitionQuery();

                using (IDbCommand command  = con.CreateCommand())
	            {
                    command.CommandText = strSQL;
                    BoundingBox extent = null;

                    // This reader is closed by hand after the loop, not by a using block.
                    IDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        if (!dr.IsDBNull(0))
                        {
                            string strGeom = dr.GetString(0);
                            Geometry geom = GeometryFromWKT.Parse(strGeom);

                            BoundingBox bbox = geom.GetBoundingBox();
                            if (extent == null)
                                extent = bbox;
                            else
                                extent = extent.Join(bbox);
                        }
                    }
                    dr.Close();

                    con.Close();
                    return extent;
                }
            }
        }

        /// <summary>
        /// Turns a reader into a FeatureDataTable, filling rows from the cache when possible and
        /// caching new ones. A null bbox means every non-deleted edited item is appended; otherwise
        /// only those whose geometry box meets bbox.
        /// </summary>
        private void ExecuteQueries(string query, FeatureDataSet ds, BoundingBox bbox)
        {
            using (IDbConnection con = getCon())
            {
                using (IDbCommand command = con.CreateCommand())
                {
                    command.CommandText = query;
                    using (IDataReader dr = command.ExecuteReader())
                    {
                        FeatureDataTable dt = new FeatureDataTable ();

                        // Maps table column ordinal to reader ordinal; for reader columns [gid,
                        // nome, geom, vs_wkb_geom] with geom of type geometry, the table gets gid
                        // and nome, and referencia starts [0, 1].
                        int[] referencia = new int[dr.FieldCount];

                        // The exclusion list is built from the first reader that reaches here and
                        // is shared with FastExecuteIntersectionQuery, so whichever runs first
                        // fixes it for both.
                        if(colunas_excluir == null) 
                        {
                            colunas_excluir = new List<string>();
                            colunas_excluir.Add("sharpmap_tempgeometry");
                            colunas_excluir.Add("RenleVanObjectIdColumn");
                            colunas_excluir.Add("vs_wkb_geom");
                            for(int i=0;i<dr.FieldCount;i++)
                            {
                                string dataTypeName = dr.GetDataTypeName(i);
                                // Columns whose database type name has "geometry" in any case, or
                                // "BLOB" in upper case, are kept out of the attribute columns.
                                if(dataTypeName.ToLower().Contains("geometry") || dataTypeName.Contains("BLOB"))
                                {
                                    dataTypeName = dr.GetName(i);
                                    colunas_excluir.Add(dataTypeName);
                                }
                            }
                        }

                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            string col_name = dr.GetName(i);
                            if (!colunas_excluir.Contains(col_name))
                            {
                                dt.Columns.Add(col_name, dr.GetFieldType(i));
                                referencia[dt.Columns[col_name].Ordinal] = i;
                            }
                        }

                        int idxObjIdColumn = dr.GetOrdinal(ObjectIdColumn);
                        // The id is read as Int32 only when the database type name equals INTTYPE
                        // exactly; any other name is read as Int64.
                        bool oid32 = dr.GetDataTypeName(idxObjIdColumn) == INTTYPE;
                        int idxShape = -1;
                        try
                        {
                            // A missing vs_wkb_geom column leaves idxShape at -1, and rows are
                            // then built without geometry.
                            idxShape = dr.GetOrdinal("vs_wkb_geom");
                        }
                        catch (Exception)
                        {
                        }

                        while (dr.Read())
                        {
                            FeatureDataRow fdr = dt.NewRow();
                            long oid = oid32 ? dr.GetInt32(idxObjIdColumn) : dr.GetInt64(idxObjIdColumn);
                            // An edited feature comes from the edit list below, a deleted one not at all.
                            if (_Cache.ListaEditados.ContainsKey(oid))
                                continue;
                            // A cached feature takes its values from the cache, not from the
                            // reader, so a row read earlier wins over the database row.
                            if (_Cache.containsKey(oid))
                            {
                                _Cache.get(oid).FillRow(fdr);
                            }
                            else
                            {
                                for (int i = 0; i < dt.Columns.Count; i++)
                                    fdr[i] = dr.GetValue(referencia[i]);

                                if (idxShape >= 0 && !dr.IsDBNull(idxShape) && dr[idxShape] != DBNull.Value)
                                {
                                    fdr.Geometry = this.ReadGeometry(dr, idxShape);
                                }

                                fdr.OID = oid;

                                // Every database row read this way is cached, which is what lets
                                // Update and Delete find it later.
                                _Cache.add(oid, new FeatureCacheItem(fdr));
                            }
                            dt.AddRow(fdr);
                        }
                        // Acrescenta registros em x ou y, caso haja alguma edição sendo feita.
                        // Considera poucos registros editados por vez, por causa do bbox...
                        foreach (KeyValuePair<long, FeatureCacheItem> item in _Cache.ListaEditados)
                        {
                            if (item.Value.status != FeatureCacheItem.OperacaoEdicao.Delete)
                            {
                                if (bbox == null ||
                                    (item.Value.Geometry != null && bbox.Intersects(item.Value.Geometry.GetBoundingBox())))
                                {
                                    FeatureDataRow fdr = dt.NewRow();
                                    item.Value.FillRow(fdr);
                                    dt.AddRow(fdr);
                                }
                            }
                        }

                        ds.Tables.Add(dt);
                    }
                }
            }
        }

        /// <summary>
        /// Performs an intersection on the datasource using the specified query filter using a <see cref="BoundingBox"/>
        /// </summary>
        /// <param name="bbox"></param>
        /// <param name="ds"></param>
        public void ExecuteIntersectionQuery(BoundingBox bbox, FeatureDataSet ds)
        {
            // The null field list selects FeatureColumns, and no extra where clause or tail is
            // added.
            string strFilter = getIntersectionQueryExpression(bbox, null, "", "");
            ExecuteQueries(strFilter, ds, bbox);
        }

        private string BuildSpatialQuerySuffix()
        {
            string schema;
            string table = Table;
            int i = table.IndexOf('.');
            if (i == -1)
                schema = "dbo";
            else
            {
                schema = table.Substring(0, i);
                table = table.Substring(i + 1);
            }
            return "#" + schema + "#" + table + "#" + GeometryColumn;
        }

        /// <summary>
        /// Shared by every read and edit path; it holds both read features and, through
        /// ListaEditados, the pending edits.
        /// </summary>
        private LRUCache<long, FeatureCacheItem> _Cache = null;
		public bool LimitarCache
		{
			// Passes through to the cache, so it throws if no cache has been created.
			get { return _Cache.LimitarCache; }
			set { _Cache.LimitarCache = value; }
		}

        private void CriaCache()
        {
            // Built with room for 50000 entries, and only when none exists yet.
            if (_Cache == null) 
                _Cache = new LRUCache<long,FeatureCacheItem>(50000);
        }

        /// <summary>
        /// Selects the table's features with non-null geometry, adding the caller's where clause,
        /// the definition query and the ID filter with AND; resto is appended raw at the end, and
        /// OrderQuery is not used.
        /// </summary>
        public FeatureDataSet ExecuteSelect(string whereClause, string resto)
        {
            FeatureDataSet ds = new FeatureDataSet();
            string strSQL = "select " + FeatureColumns + "," + GetGeomAsBinaryExpression();
            strSQL = strSQL + " from " + Table;
            strSQL = strSQL + " where not " + GeometryColumn + " is null ";
            
            if (!string.IsNullOrEmpty(whereClause))
                strSQL = strSQL + " and (" + whereClause + ")";

            if (!string.IsNullOrEmpty(DefinitionQuery))
                strSQL = strSQL + " and (" + GetSQLDefinitionQuery() + ")";

            if (!string.IsNullOrEmpty(_FeatureIDFilterClause))
                strSQL = strSQL + " and (" + this._FeatureIDFilterClause + ")";

            strSQL = strSQL + " " + resto;

            ExecuteQueries(strSQL, ds, null);


            return ds;
        }

        public Parser.TabelaInfo GetTabelaInfo()
        {
            Parser.TabelaInfo ti = null;
            Parser.CacheTabelaInfo cti = new CacheTabelaInfo();
            // "1=0" returns no database rows, so the reader yields only the column layout.
            FeatureDataSet ds = ExecuteSelect("1=0", "");

            FeatureDataTable fdt = ds.Tables[0];
            ti = UtilsTI.GetTabelaInfo(cti, this.Table, fdt.CreateDataReader());
            // The id column becomes the key field and is marked read-only; when no description
            // field was chosen, the first field is used.
            ti.campoPK = ti.getCampo(this.ObjectIdColumn);
            ti.campoPK.editavel = false;
            if (ti.campoDesc == null) ti.campoDesc = ti.getCampo(0);

            return ti;
        }

        /// <summary>
        /// Counts down with each Insert, so new items get -1, -2 and so on while they live only in
        /// the cache.
        /// </summary>
        private long insert_oid = -1;

        public FeatureCacheItem Insert(Geometry Geom, object[] ItemArray)
        {
            // The id is assigned before the add, so a failed add still uses up one value.
            FeatureCacheItem newItem = new FeatureCacheItem(insert_oid--, Geom, ItemArray);
            try
            {
                newItem.status = FeatureCacheItem.OperacaoEdicao.Insert;
                // Returns null if adding to the cache throws, for example when that id is already
                // taken.
                _Cache.add(newItem.OID, newItem);
            }
            catch (System.Exception)
            {
                return null;
            }

            return newItem;
        }

        /// <summary>
        /// Only features already in the cache can be updated; the cached item is changed in place
        /// and the result is that of alteraStatus, so an unknown id returns false.
        /// </summary>
        public bool Update(long OID, Geometry Geom, object[] ItemArray)
        {
            bool res = false;
            if(_Cache.containsKey(OID))
            {
                FeatureCacheItem item = _Cache.get(OID);
                item.ItemArray = ItemArray;
                item.Geometry = Geom;
                res = _Cache.alteraStatus(item.OID, FeatureCacheItem.OperacaoEdicao.Update);
            }
            return res;
        }

        /// <summary>
        /// Marks a cached feature as deleted; reads then leave it out and the next write issues a
        /// DELETE. Unknown ids return false.
        /// </summary>
        public bool Delete(long OID)
        {
            bool res = false;
            if (_Cache.containsKey(OID))
            {
                res = _Cache.alteraStatus(OID, FeatureCacheItem.OperacaoEdicao.Delete);
            }
            return res;
        }

        /// <summary>
        /// Holds the empty layout table built by GetNewTable on its first call.
        /// </summary>
        private FeatureDataTable baseTable = null;
        public FeatureDataRow NewRow()
        {
            // Runs a query for the table's column layout each time it is called, and may also
            // trigger the TipoGeometria lookup.
            FeatureDataSet ds = ExecuteSelect("1=0", "");
            FeatureDataRow fdr = ds.Tables[0].NewRow();

            // Only point, polygon and line types get an empty geometry; multi, unknown and none
            // leave Geometry unset.
            switch (TipoGeometria)
            {
                case OSGeo.OGR.wkbGeometryType.wkbPoint:
                    fdr.Geometry = new Point();
                    break;

                case OSGeo.OGR.wkbGeometryType.wkbPolygon:
                    fdr.Geometry = new SharpMap.Geometries.Polygon();
                    break;
                case OSGeo.OGR.wkbGeometryType.wkbLineString:
                    fdr.Geometry = new LineString();
                    break;
            }

            return fdr;
        }

        public FeatureDataTable GetNewTable()
        {
            if (baseTable == null)
            {
                // The schema query runs only once; later calls clone the stored table.
                FeatureDataSet ds = ExecuteSelect("1=0", "");
                baseTable = ds.Tables[0];
            }
            // Each caller gets its own copy with the same columns.
            return baseTable.Clone();
        }

        public void CopiaRow(FeatureDataRow newRow, FeatureDataRow oldRow)
        {
            // Copies by position, so oldRow must have at least as many columns as newRow; OID and
            // geometry are copied separately since they are not columns.
            for (int i = 0; i < newRow.Table.Columns.Count; i++)
            {
                newRow[i] = oldRow[i];
            }
            newRow.OID = oldRow.OID;
            newRow.Geometry = oldRow.Geometry;
        }

        public void LimpaCache()
        {
            // Dropping the cache also drops its edit list, so edits not yet written are discarded
            // along with the cached rows.
            _Cache = null;
            GC.Collect();
            GC.Collect();

            CriaCache();

        }

        /// <summary>
        /// Ids not in the cache are ignored.
        /// </summary>
        public void AlteraStatusElemCache(long oid, FeatureCacheItem.OperacaoEdicao status)
        {
            if (_Cache.containsKey(oid))
            {
                _Cache.alteraStatus(oid, status);
            }
        }

        public FeatureCacheItem GetCacheItem(long OID)
        {
            return _Cache.get(OID);
        }

        #region FastProv
        /// <summary>
        /// State of the one open Fast query, set by FastExecuteIntersectionQuery, used by FastRead
        /// and cleared by FastCloseQuery; a second open query replaces it.
        /// </summary>
        IDbConnection fastConn = null;
        IDataReader fastReader = null;
        FeatureDataTable fastFDT = null;
        BoundingBox fastBbox = null;
        /// <summary>
        /// Walks the edit list once the reader is exhausted, so edited items come after all
        /// database rows.
        /// </summary>
        Dictionary<long, FeatureCacheItem>.Enumerator fastCacheEnum;
        int[] fastreferencia = null;
        private int fastidxObjIdColumn = -1;
        private bool fastoid32 = false;
        private int fastidxShape = -1;

        public bool FastRead(FeatureDataRow fdr)
        {
            return FastRead(fdr, true);
        }

        /// <summary>
        /// Fills fdr with the next feature and returns true, or returns false when the query is
        /// finished or was never opened. fdr is filled by position and must have fastFDT's columns.
        /// </summary>
        public bool FastRead(FeatureDataRow fdr, bool WithGeom)
        {
            bool retorna = false;
            {
                if (fastConn != null && fastReader != null)
                {
                    // Rows whose id is in the edit list are skipped, so the loop can pass several
                    // reader rows before it returns one.
                    while (!retorna && fastReader.Read())
                    {
                        long oid = fastoid32 ? fastReader.GetInt32(fastidxObjIdColumn) : fastReader.GetInt64(fastidxObjIdColumn);
                        // An edited feature comes from the edit list below, a deleted one not at all.
                        if (_Cache.ListaEditados.ContainsKey(oid))
                            continue;
                        if (_Cache.containsKey(oid))
                        {
                            // A cached feature is filled from the cache and is not read from the
                            // reader.
                            _Cache.get(oid).FillRow(fdr);

                            retorna = true;
                        }
                        else
                        {
                            for (int i = 0; i < fastFDT.Columns.Count; i++)
                                fdr[i] = fastReader.GetValue(fastreferencia[i]);

                            // With WithGeom false the WKB is left unparsed; ODSRead reads the raw
                            // bytes itself.
                            if (WithGeom && !fastReader.IsDBNull(fastidxShape))
                            {
                                fdr.Geometry = this.ReadGeometry(fastReader, fastidxShape);
                            }
                            fdr.OID = oid;

                            retorna = true;

                            // Each new row is cached with the values now in fdr.
                            _Cache.add(oid, new FeatureCacheItem(fdr));
                        }
                    }

                    // Runs only after the reader has no more rows; each call takes the next
                    // non-deleted edited item whose box meets fastBbox, or any such item when no
                    // box was given.
                    while (!retorna && fastCacheEnum.MoveNext())
                    {
                        FeatureCacheItem item = fastCacheEnum.Current.Value;
                        if (item.status != FeatureCacheItem.OperacaoEdicao.Delete)
                        {
                            if (fastBbox == null || (item.Geometry != null && item.Geometry.GetBoundingBox().Intersects(fastBbox)))
                            {
                                item.FillRow(fdr);
                                retorna = true;
                            }
                        }
                    }
                }
            }

            return retorna;
        }

        /// <summary>
        /// Builds the select used by the bounding-box and Fast queries: fields, WKB geometry, then
        /// the non-null geometry, box, where clause, definition query and ID filter conditions
        /// joined by AND, then ORDER BY, and resto last. A null or empty campos selects
        /// FeatureColumns.
        /// </summary>
        public virtual string getIntersectionQueryExpression(BoundingBox bbox, string campos, string whereClause ,string resto)
        {
            string strFilter = "select " + (string.IsNullOrEmpty(campos) ? FeatureColumns : campos);
            strFilter += "," + GetGeomAsBinaryExpression();
            strFilter = strFilter + "  from " + Table;
            strFilter = strFilter + " where not " + GeometryColumn + " is null ";

            if(bbox != null)
                strFilter = strFilter + " and " + GetBoxFilterStr(bbox);

            if (whereClause != null && whereClause.Length > 0)
                strFilter = strFilter + " and (" + whereClause + ")";

            if (!string.IsNullOrEmpty(DefinitionQuery))
                strFilter = strFilter + " and (" + GetSQLDefinitionQuery() + ")";

            if (!string.IsNullOrEmpty(_FeatureIDFilterClause))
                strFilter = strFilter + " and (" + this._FeatureIDFilterClause + ")";

            if (!string.IsNullOrEmpty(OrderQuery))
                strFilter = strFilter + " ORDER BY " + OrderQuery;

            strFilter = strFilter + " " + resto;
            return strFilter;
        }


        /// <summary>
        /// Column names kept out of attribute tables, built once and shared by ExecuteQueries and
        /// FastExecuteIntersectionQuery.
        /// </summary>
        private List<string> colunas_excluir = null;

        /// <summary>
        /// Opens the connection and reader that later FastRead calls consume; returns false, with
        /// the Fast state cleared, if anything here throws. FastCloseQuery must follow to release
        /// the connection.
        /// </summary>
        public bool FastExecuteIntersectionQuery(string campos, string whereClause ,string resto ,BoundingBox bbox)
        {
            bool result = true;
            try
            {
                fastConn = getCon();
                IDbCommand command = fastConn.CreateCommand();
                command.CommandText = getIntersectionQueryExpression(bbox, campos, whereClause, resto);
                fastReader = command.ExecuteReader();

                // The ordinals are worked out only when fastreferencia is null, which
                // FastCloseQuery restores, so each query after a close recomputes them.
                if (fastreferencia == null) 
                {
                    fastreferencia = new int[fastReader.FieldCount];
                    {
                        fastidxObjIdColumn = fastReader.GetOrdinal(ObjectIdColumn);
                        fastoid32 = fastReader.GetDataTypeName(fastidxObjIdColumn) == INTTYPE;
                        // Unlike ExecuteQueries, a missing vs_wkb_geom column throws here and
                        // makes the whole call return false.
                        fastidxShape = fastReader.GetOrdinal("vs_wkb_geom");
                    }
                }

                if (colunas_excluir == null)
                {
                    colunas_excluir = new List<string>();
                    colunas_excluir.Add("sharpmap_tempgeometry");
                    colunas_excluir.Add("RenleVanObjectIdColumn");

                    for (int i = 0; i < fastReader.FieldCount; i++)
                    {
                        string dataTypeName = fastReader.GetDataTypeName(i);
                        if (dataTypeName.Contains("geometry"))
                        {
                            dataTypeName = fastReader.GetName(i);
                            colunas_excluir.Add(dataTypeName);
                        }
                    }
                }

                // The layout table is built on the first query after a close, and FastRead relies
                // on its column count and on fastreferencia.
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

                fastBbox = bbox;
                // The enumerator is taken now, so the edit list must not change while the query is
                // read.
                fastCacheEnum = _Cache.ListaEditados.GetEnumerator();

                result = true;
            }
            catch (System.Exception)
            {
                // Only the connection is disposed; the reader field is dropped without being
                // closed.
                if (fastConn != null) fastConn.Dispose();
                    fastConn = null;
                    fastReader = null;
                    fastFDT = null;
                    fastreferencia = null;
                    fastBbox = null;
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Closes and disposes the Fast connection, then clears all Fast state even if closing
        /// threw; the result tells whether closing succeeded.
        /// </summary>
        public bool FastCloseQuery()
        {
            bool result = false;
            try
            {
                if (fastConn != null)
                {
                    fastConn.Close();
                    fastConn.Dispose();
                }
                result = true;
            }
            catch (System.Exception)
            {
                result = false;
            }
            fastConn = null;
            fastReader = null;
            fastFDT = null;
            fastreferencia = null;
            fastBbox = null;

            return result;
        }
        #endregion

        /// <summary>
        /// Rebuilds the field's SQL lookup items by running its LookSQL and passing the first two
        /// columns of each row to addItem; rows whose read or add throws are skipped. Does nothing
        /// when the field has no lookup or no SQL.
        /// </summary>
        public void CarregaLookupSQL(CampoInfo cp)
        {
            if(cp.lookup != null)
            {
                cp.lookup.ApagaItensSQL();
                if (!string.IsNullOrEmpty(cp.lookup.LookSQL))
                {
                    using (IDbConnection con = this.getCon())
                    {
                        using (IDbCommand cmd = con.CreateCommand())
                        {
                            cmd.CommandText = cp.lookup.LookSQL;
                            using (IDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    try
                                    {
                                        cp.lookup.addItem(dr[0].ToString(), dr[1].ToString(), true);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        con.Close();
                    }
                }
            }
        }

        #endregion

        #region ODS

        /// <summary>
        /// Like FastRead without geometry parsing, but also returns the feature's WKB; wkb is null
        /// when no feature is left.
        /// </summary>
        public bool ODSRead(FeatureDataRow fdr, out byte[] wkb)
        {
            bool bFoundByID = FastRead(fdr, false);
            if (bFoundByID)
            {
                // an edited feature's geometry is the cached one, and the reader may be past its rows
                if (_Cache.ListaEditados.ContainsKey(fdr.OID))
                    wkb = fdr.Geometry != null ? fdr.Geometry.AsBinary() : null;
                else
                    wkb = (byte[])fastReader.GetValue(fastidxShape);
            }
            else
            {
                wkb = null;
            }

            return bFoundByID;
        }

        /// <summary>
        /// Same opening as the Fast path, so ODSCloseQuery must follow.
        /// </summary>
        public bool ODSExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox)
        {
            return FastExecuteIntersectionQuery(campos, whereClause, resto, bbox);
        }

        public bool ODSCloseQuery()
        {
            return FastCloseQuery();
        }
        #endregion


        /// <summary>
        /// Subclasses write the pending edits, typically through the protected overload with their
        /// geometry-from-WKB SQL.
        /// </summary>
        public abstract bool GravaAlteracoesEmCache();

        /// <summary>
        /// Writes the cached deletes, inserts and updates to the table in one transaction, as
        /// VSSqlServerProvider does. geomFromWKB is the SQL that turns the WKB parameter {0} into a
        /// geometry; the id column is left to the database on insert.
        /// </summary>
        protected bool GravaAlteracoesEmCache(string geomFromWKB)
        {
            // With no pending edits nothing is opened and the call succeeds.
            if (_Cache.ListaEditados.Count == 0) return true;
            bool res = true;
            IDbTransaction tran = null;
            using (IDbConnection con = getCon())
                try
                {
                    // All statements share this transaction; one failure rolls back every earlier
                    // statement of the batch.
                    tran = con.BeginTransaction();
                    foreach (FeatureCacheItem item in _Cache.ListaEditados.Values)
                    {
                        if (item.status == FeatureCacheItem.OperacaoEdicao.None)
                            continue;
                        // Each edit gets a new row shaped like the table and is filled from the
                        // cache, so its columns decide which fields are written.
                        FeatureDataRow row = this.NewRow();
                        item.FillRow(row);
                        using (IDbCommand cmd = con.CreateCommand())
                        {
                            cmd.Transaction = tran;
                            string cols = "", vals = "", sets = "";
                            // For a geometry SQL "F({0})" this gives cols "geom", vals
                            // "F(@vs_wkb_geom)" and sets "geom=F(@vs_wkb_geom)"; a null geometry
                            // leaves the geometry out entirely.
                            if (item.status != FeatureCacheItem.OperacaoEdicao.Delete && row.Geometry != null)
                            {
                                IDbDataParameter pg = cmd.CreateParameter();
                                pg.ParameterName = "@vs_wkb_geom";
                                pg.Value = row.Geometry.AsBinary();
                                cmd.Parameters.Add(pg);
                                cols = GeometryColumn;
                                vals = string.Format(geomFromWKB, "@vs_wkb_geom");
                                sets = GeometryColumn + "=" + vals;
                            }
                            if (item.status != FeatureCacheItem.OperacaoEdicao.Delete)
                                foreach (System.Data.DataColumn cc in row.Table.Columns)
                                {
                                    // The id and geometry columns are skipped by case-insensitive
                                    // name, so the id is never written by an insert or update.
                                    if (cc.ColumnName.Equals(ObjectIdColumn, StringComparison.CurrentCultureIgnoreCase)
                                        || cc.ColumnName.Equals(GeometryColumn, StringComparison.CurrentCultureIgnoreCase))
                                        continue;
                                    cols += (cols == "" ? "" : ",") + cc.ColumnName;
                                    vals += (vals == "" ? "" : ",") + "@" + cc.ColumnName;
                                    sets += (sets == "" ? "" : ",") + cc.ColumnName + "=@" + cc.ColumnName;
                                    // Binding the value for each named parameter is left to the
                                    // subclass.
                                    AdicionaParametro(cmd, row, cc);
                                }
                            IDbDataParameter pid = cmd.CreateParameter();
                            pid.ParameterName = "@vs_oid";
                            pid.Value = item.OID;
                            // Inserts take no id parameter, so the new row's id comes from the
                            // database; the negative cache id is not sent.
                            if (item.status == FeatureCacheItem.OperacaoEdicao.Insert)
                                cmd.CommandText = "insert into " + Table + "(" + cols + ") values (" + vals + ")";
                            else if (item.status == FeatureCacheItem.OperacaoEdicao.Delete)
                                cmd.CommandText = "delete from " + Table + " where " + ObjectIdColumn + "=@vs_oid";
                            else if (sets != "")
                                cmd.CommandText = "update " + Table + " set " + sets + " where " + ObjectIdColumn + "=@vs_oid";
                            else
                                continue;
                            if (item.status != FeatureCacheItem.OperacaoEdicao.Insert)
                                cmd.Parameters.Add(pid);
                            // A statement touching no row counts as a failure, for example an
                            // update or delete whose id no longer exists.
                            if (cmd.ExecuteNonQuery() <= 0)
                                throw new Exception("Falhou ao executar o comando:" + cmd.CommandText);
                        }
                    }
                    tran.Commit();
                }
                catch (Exception ee)
                {
                    res = false;
                    // The message keeps the table name, error text and stack trace for
                    // MensagemErro; Rollback errors are swallowed.
                    _MensagemErro = "Erro ao actualizar " + this.Table + ":\n" + ee.Message + "\n" + ee.StackTrace;
                    if (tran != null) try { tran.Rollback(); }
                        catch (Exception)
                        {
                        }
                }
            return res;
        }

        /// <summary>
        /// Compared exactly with the reader's type name of the id column to choose between 32-bit
        /// and 64-bit reads; subclasses override it for their type name.
        /// </summary>
        public virtual string INTTYPE
        {
            get { return "int"; }
        }

        /// <summary>
        /// Must add a parameter named "@" plus the column name holding the row's value for that
        /// column.
        /// </summary>
        protected abstract void AdicionaParametro(IDbCommand cmd, FeatureDataRow row, System.Data.DataColumn dc);

        public string GetPRJstr()
        {
            // Goes through CoordinateSystem, which may call Open; if no coordinate system was
            // resolved, this throws NullReferenceException.
            return CoordinateSystem.WKT;
        }

        private IVSVectorLayer _Layer;
        public IVSVectorLayer Layer
        {
          get { return _Layer; }
          set { _Layer = value; }
        }

        /// <summary>
        ///  Em layers com colunas provenientes de JOINs com outras tabelas, pode-se usar este método
        ///  para indicar qual é o campo que identifica de forma ÚNICA cada registro de forma que 
        ///  esse campo seja utilizado para as operações de edição como UPDATE, DELETE.
        /// </summary>
        public string ColunaOID
        {
            // Reads and writes ObjectIdColumn itself, so changing it also changes the column used
            // by reads, the ID filter and write-back.
            get { return ObjectIdColumn; }
            set { ObjectIdColumn = value; }
        }

        /// <summary>
        /// Holds the text of the last failed write-back; a later successful write does not clear
        /// it.
        /// </summary>
        private string _MensagemErro = "";

        public string MensagemErro
        {
            get { return _MensagemErro; }
        }

		private ICoordinateSystem _CoordinateSystem = null;
		public ICoordinateSystem CoordinateSystem
		{
			get
			{
                // Opens only when the provider is closed, so after a failed lookup while open this
                // keeps returning null.
                if (_CoordinateSystem == null && !IsOpen) Open();
				return _CoordinateSystem;
			}
		}

        public event IVSEditavelEdicaoHandler OnBeforeInsert;
        public event IVSEditavelEdicaoHandler OnBeforeUpdate;
        public event IVSEditavelEdicaoHandler OnBeforeDelete;

        // Utilize no construtor do layer...
        protected DBProvider()
        { }

        /// <summary>
        /// Initializes a new provider for a spatial database table
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="geometryColumnName">spatial column name</param>
        /// <param name="identifierColumnName">unique integer column</param>
        protected DBProvider(string connectionString, string tableName, string geometryColumnName, string identifierColumnName, IVSLayerInfo layerInfo)
        {
            // Only stores the settings; no connection is made until a query or Open runs.
            this.ConnectionString = connectionString;
            this.Table = tableName;
            this.GeometryColumn = geometryColumnName;
            this.ObjectIdColumn = identifierColumnName;
            this.LayerInfo = layerInfo;

            // The parameterless constructor skips this, so a provider built through it has no
            // cache until LimpaCache runs.
            CriaCache();
        }
    }
}
