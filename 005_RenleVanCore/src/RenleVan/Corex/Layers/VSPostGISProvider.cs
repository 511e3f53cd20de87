/*
 * Serves the features of one PostGIS table to map and editing layers. It merges rows read through
 * Npgsql with an in-memory LRU cache that holds both fetched features and pending edits. The
 * constructor resolves the geometry and id columns, and Open, called lazily by TipoGeometria and
 * CoordinateSystem, reads the SRID and geometry type from geometry_columns. Query methods build
 * SQL by concatenation and hand it to ExecuteQueries or to the Fast* sequence, both of which
 * prefer cached rows, skip ids with pending edits and append edited, non-deleted items. Insert,
 * Update and Delete change only the cache. The Fast* methods share fast* fields and must run as
 * FastExecuteIntersectionQuery, then repeated FastRead, then FastCloseQuery.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Npgsql;
using SharpMap.Converters.WellKnownBinary;
using SharpMap.Converters.WellKnownText;
using SharpMap.CoordinateSystems;
using SharpMap.Data;

using SharpMap.Geometries;

using SharpMap;
using SharpMap.CoordinateSystems.Transformations;
using System.Diagnostics;
using RenleVan.Core.Layers;

using RenleVan.Core.SRID;
using OSGeo.OGR;

using Parser;
using Geometry = SharpMap.Geometries.Geometry;
namespace RenleVan.Corex.Layers
{
	/// <summary>
	/// Data provider for PostGIS tables
	/// </summary>
	public class VSPostGISProvider : IVSProvider, SharpMap.Data.Providers.IFastProvider, SharpMap.Data.Providers.IProvider, IDisposable
	{
		/// <summary>
		/// Set by Open and cleared by Close; CoordinateSystem checks it so a failed Open is not
		/// retried on every read.
		/// </summary>
		private bool _IsOpen = false;


		bool disposed;
		string _ConnectionString;
		string _Table;
		string _GeometryColumn;
		string _ObjectIdColumn;

		/// <summary>
		/// Column names left out of every built table. The first query of either kind fills the
		/// list once, and that list then holds for all later queries: the geometry column, plus, in
		/// the fast path, every column whose type name contains "geometry".
		/// </summary>
		List<string> colunas_excluir;

		
		/// <summary>
		/// Keyed by feature OID and shared by every read and edit method. ListaEditados holds the
		/// pending inserts, updates and deletes.
		/// </summary>
		LRUCache<long, FeatureCacheItem> _Cache;

		IVSLayerInfo _layerInfo;

		ICoordinateSystem _CoordinateSystem;
		/// <summary>
		/// Empty schema table built once by GetNewTable; every call returns a clone of it.
		/// </summary>
		FeatureDataTable baseTable;


		IVSVectorLayer _Layer;




		/// <summary>
		/// A null geometry column is taken from geometry_columns and a null identifier column
		/// becomes the table's first column in information_schema. Each lookup opens its own
		/// connection through getCon, and both match on the bare table name only. If no row
		/// matches, ExecuteScalar gives null and the column name stays null.
		/// </summary>
		public VSPostGISProvider(string connectionString, string tableName, string geometryColumnName, string identifierColumnName, IVSLayerInfo layerInfo)
		{

			this.ConnectionString = connectionString;
			this.Table = tableName;
			this.LayerInfo = layerInfo;
			
			if (geometryColumnName != null)
				this.GeometryColumn = geometryColumnName;
			else
			{
				using (NpgsqlConnection conn = getCon())
				{
					using (NpgsqlCommand command = conn.CreateCommand())
					{
						command.CommandText = "select f_geometry_column from geometry_columns where f_table_name=@table";
						command.Parameters.AddWithValue("@table", tableName);
						GeometryColumn = (string) command.ExecuteScalar();
					}
				}

			}

			if (identifierColumnName != null)
				this.ObjectIdColumn = identifierColumnName;
			else
			{
				using (NpgsqlConnection conn = getCon())
				{
					using (NpgsqlCommand command = conn.CreateCommand())
					{
						command.CommandText = "select column_name from information_schema.columns where table_name=@table and ordinal_position=1";
						command.Parameters.AddWithValue("@table", tableName);
						ObjectIdColumn = (string) command.ExecuteScalar();
					}
				}
			}

			// Every read and edit method touches _Cache, so the cache has to exist before the
			// object is used.
			CriaCache();

		}


		public bool IsOpen
		{
			get { return _IsOpen; }
		}

		/// <summary>
		/// Null means no id filter; SetFeatureIDFilter sets it to a clause such as "gid in (3,7)".
		/// </summary>
		private string _FeatureIDFilterClause;
		private string _GeometryExpression = "{0}";
		/// <summary>
		/// "*" selects every column. Each query then appends AsBinary(geometry) as VSGeom, so the
		/// WKB always arrives as the last reader column.
		/// </summary>
		private string _FeatureColumns = "*";
		private string _DefinitionQuery = String.Empty;
		private string _OrderQuery = String.Empty;

		public RenleVan.Core.Layers.IVSVectorLayer Layer
		{
			get { return _Layer; }
			set { _Layer = value; }
		}



		/// <summary>
		/// Runs the lookup only while the geometry type is still wkbNone. If geometry_columns has
		/// no matching row, the type stays wkbNone, and the next TipoGeometria read calls Open
		/// again.
		/// </summary>
		public void Open()
		{
			_IsOpen = true;


			if (_TipoGeometria == wkbGeometryType.wkbNone)
			{
				try
				{
					using (NpgsqlConnection conn = getCon())
					using (NpgsqlCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = "select SRID,TYPE from geometry_columns g where f_table_name=@table and f_geometry_column=@column";
						cmd.Parameters.AddWithValue("@table", Table);
						cmd.Parameters.AddWithValue("@column", GeometryColumn);

					
						
						using (NpgsqlDataReader dr = cmd.ExecuteReader())
						{
							if (dr.Read())
							{
								int srid	  = dr.GetInt32(0);
								string geomType = dr.GetString(1);
								if (!string.IsNullOrEmpty(geomType))
								{
									geomType = geomType.ToLower();

									// Multi types are tested before their single forms because
									// "multipoint" also contains "point". For example,
									// "MULTILINESTRING" lowercases to "multilinestring", misses
									// both point tests and matches the multilinestring test, while
									// "LINESTRING" falls through to the "line" test and becomes
									// wkbLineString.
									if (geomType.Contains("multipoint"))
										_TipoGeometria = wkbGeometryType.wkbMultiPoint;
									else if (geomType.Contains("point"))
										_TipoGeometria = wkbGeometryType.wkbPoint;
									else if (geomType.Contains("multilinestring"))
										_TipoGeometria = wkbGeometryType.wkbMultiLineString;
									else if (geomType.Contains("line"))
										_TipoGeometria = wkbGeometryType.wkbLineString;
									else if (geomType.Contains("multipolygon"))
										_TipoGeometria = wkbGeometryType.wkbMultiPolygon;
									else if (geomType.Contains("polygon"))
										_TipoGeometria = wkbGeometryType.wkbPolygon;
									else
										_TipoGeometria = wkbGeometryType.wkbUnknown;
								}

								// The SRID read here is used only to build the coordinate system.
								// The SRID property runs its own lookup.
								this._CoordinateSystem = RenleVan.Core.SRID.SRID.GetCoordinateSystem(srid);
							}
						}
					}
					
				}
				catch (Exception)
				{
					// Any failure, including a connection error, leaves a null coordinate system.
					// Because IsOpen is already true, CoordinateSystem will not try again.
					_CoordinateSystem = null;
				}
			}



		}

		/// <summary>
		/// Clears the flag only; the class keeps no connection open between calls outside the Fast*
		/// sequence.
		/// </summary>
		public void Close()
		{
			_IsOpen = false;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				this.disposed = true;	
			}
		}



		~VSPostGISProvider()
		{
			Dispose();
		}



		public string ConnectionString
		{
			get
			{
				return _ConnectionString;
			}
			set
			{
				_ConnectionString = value;
			}
		}


		public string Table
		{
			get { return _Table; }
			set { _Table = value;}
		}

		public string GeometryColumn
		{
			get { return _GeometryColumn; }
			set { _GeometryColumn = value; }
		}

		public string GeometryExpression
		{
			get { return _GeometryExpression; }
			set { _GeometryExpression = value; }
		}

		public string FeatureColumns
		{
			get { return _FeatureColumns; }
			set { _FeatureColumns = value; }
		}

		public string ObjectIdColumn
		{
			get { return _ObjectIdColumn; }
			set { _ObjectIdColumn = value; }
		}

		public string DefinitionQuery
		{
			get { return _DefinitionQuery; }
			set { _DefinitionQuery = value; }
		}




		/// <summary>
		/// Replaces square brackets with spaces, so a definition written as "[kind] = 1" reaches
		/// PostgreSQL as " kind  = 1". A null definition gives an empty string, although callers
		/// check for emptiness first.
		/// </summary>
		private string GetSQLDefinitionQuery()
		{

			if (_DefinitionQuery != null)
				return _DefinitionQuery.Replace('[', ' ').Replace(']', ' ');

			return "";

		}





		public string OrderQuery
		{
			get { return _OrderQuery; }
			set { _OrderQuery = value; }
		}

		#region IProvider Members

		/// <summary>
		/// Returns all geometries within the view box
		/// </summary>
		/// <returns>Collection of geometries</returns>
		public Collection<Geometry> GetGeometriesInView(SharpMap.Geometries.BoundingBox bbox)
		{
			//Use the other method and ignore the attributes
			FeatureDataSet ds = new FeatureDataSet();
			// Goes through the bounding-box query, so pending edits inside the box are included
			// and deleted features are left out.
			ExecuteIntersectionQuery(bbox, ds);

			Collection<Geometry> features = new Collection<Geometry>();
			// ExecuteQueries adds exactly one table to the fresh data set.
			foreach (FeatureDataRow row in ds.Tables[0])
				features.Add(row.Geometry);
			return features;
		}

		/// <summary>
		/// Returns the geometry with the specified object ID
		/// </summary>
		/// <param name="oid"></param>
		/// <returns></returns>
		public SharpMap.Geometries.Geometry GetGeometryByID(long oid)
		{
			SharpMap.Geometries.Geometry retGeom = null;
			// Da prioridade no cache porque pode ter sofrido operacao de edicao sem commit
			if (_Cache.containsKey(oid))
			{
				return _Cache.get(oid).Geometry;
			}

			// The id is written into the SQL as a quoted literal. If several rows match, the last
			// non-null geometry wins; if none match, the result is null.
			using (NpgsqlConnection conn = new NpgsqlConnection(_ConnectionString))
			{
				string strSQL = "SELECT " +
					"AsBinary(" + GeometryColumn + ") AS Geom FROM " + this.Table + " WHERE " + this.ObjectIdColumn + "='" + oid.ToString() + "'";
				conn.Open();
				using (NpgsqlCommand command = new NpgsqlCommand(strSQL, conn))
				{
					using (NpgsqlDataReader dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							if (dr[0] != DBNull.Value)
							{
								retGeom = GeometryFromWKB.Parse((byte[])dr[0]);
							}
						}
					}
				}

				conn.Close();
			}
			return retGeom;
		}

		/// <summary>
		/// Returns geometry Object IDs whose bounding box intersects 'bbox'
		/// </summary>
		/// <param name="bbox"></param>
		/// <returns></returns>
		public Collection<long> GetObjectIDsInView(SharpMap.Geometries.BoundingBox bbox)
		{
			// Filters only with the && bounding-box operator plus the definition and order
			// clauses. Ids come from the database alone: the cache and pending inserts are not
			// consulted, and null ids are skipped.
			Collection<long> objectlist = new Collection<long>();

			using (NpgsqlConnection conn = new NpgsqlConnection(_ConnectionString))
			{
				string strSQL = "SELECT " + ObjectIdColumn + " FROM " + Table + " where " + GetBoxFilterStr(bbox);
				if (!string.IsNullOrEmpty(DefinitionQuery))
					strSQL += " and " + GetSQLDefinitionQuery();
				if (!String.IsNullOrEmpty(OrderQuery))
					strSQL += " ORDER BY " + OrderQuery;

				using (NpgsqlCommand command = new NpgsqlCommand(strSQL, conn))
				{
					conn.Open();
					using (NpgsqlDataReader dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							if (dr[0] != DBNull.Value)
							{
								// Convert.ToInt64 accepts both int4 and int8 id columns.
								long id = Convert.ToInt64(dr[0]);
								objectlist.Add(id);
							}
						}
					}
					conn.Close();
				}
			}
			return objectlist;
		}

		/// <summary>
		/// Returns features that intersect 'geom'
		/// </summary>
		/// <param name="geom"></param>
		/// <param name="ds"></param>
		/// <remarks>
		/// Please note that using this method can be very time consuming.
		/// </remarks>
		/// <returns>FeatureDataTable</returns>
		public void ExecuteIntersectionQuery(SharpMap.Geometries.Geometry geom, FeatureDataSet ds)
		{
			// Tests exact intersection against the WKT of geom in the layer SRID. Reading the SRID
			// property may trigger its one-time lookup. Unlike the bounding-box overload, this
			// query does not apply _FeatureIDFilterClause.
			string filter = "ST_Intersects(" + GeometryColumn + ", GeomFromText('" +
				geom.AsText() + "', " + this.SRID + "))";

			string strSQL = "SELECT " + FeatureColumns + ",AsBinary(" + GeometryColumn + ") as VSGeom";

			strSQL += " FROM " + Table + " where " + filter;


			// filtro para evitar linha nulo entre os resultados
			strSQL += " and not " + GeometryColumn + " is null ";

			if (!string.IsNullOrEmpty(DefinitionQuery))
				strSQL += " and " + GetSQLDefinitionQuery();

			if (!String.IsNullOrEmpty(OrderQuery))
				strSQL += " ORDER BY " + OrderQuery;
			// Only the bounding box of geom is passed on, so edited cache items are kept when
			// their box meets that box, not when they meet geom exactly.
			ExecuteQueries(strSQL, ds, geom.GetBoundingBox());
		}

		/// <summary>
		/// Counts database rows only; pending inserts and deletes in the cache are not reflected.
		/// </summary>
		public int GetFeatureCount()
		{
			int retVal = 0;
			using (NpgsqlConnection conn = new NpgsqlConnection(_ConnectionString))
			{
				string strSQL = "SELECT COUNT(*) FROM " + Table;
				if (!string.IsNullOrEmpty(DefinitionQuery))
					strSQL += " WHERE " + GetSQLDefinitionQuery();
				using (NpgsqlCommand command = new NpgsqlCommand(strSQL, conn))
				{
					conn.Open();
					retVal = Convert.ToInt32(command.ExecuteScalar());

					conn.Close();
				}
			}
			return retVal;
		}




		/// <summary>
		/// -2 means not looked up yet and -1 means the lookup failed. Either result is then kept
		/// for the object's lifetime unless the setter changes it.
		/// </summary>
		int _srid = -2;
		public int SRID
		{
			get
			{
				if (_srid == -2)
				{
					// A qualified name is split at its first dot: "public.roads" becomes schema
					// "public" and table "roads". A bare name matches any schema.
					int point = Table.IndexOf(".");

					string strSQL = "";
					string schema = null;
					string novoTable = Table;
					if (point == -1)
					{
						strSQL = "select SRID from GEOMETRY_COLUMNS WHERE F_TABLE_NAME=@table";
					}
					else { 
					schema = Table.Substring(0, point);
					novoTable = Table.Substring(point + 1);
					strSQL = "select SRID from GEOMETRY_COLUMNS WHERE F_TABLE_SCHEMA=@schema AND F_TABLE_NAME=@table";
					}
					using (NpgsqlConnection conn = getCon())
					{
						using (NpgsqlCommand command = new NpgsqlCommand(strSQL, conn))
						{
							command.Parameters.AddWithValue("@table", novoTable);
							if (schema != null)
								command.Parameters.AddWithValue("@schema", schema);
							try
							{
								// A missing row gives null, and the int cast then throws, so the
								// catch records -1.
								_srid = (int)command.ExecuteScalar();
								conn.Close();
							}
							catch
							{
								_srid = -1;
							}


						}
					}


				}
				return _srid;
			}
			set
			{
				_srid = value;
			}
		}

		/// <summary>
		/// Returns the feature with the specified primary key
		/// </summary>
		/// <param name="RowID">Primary key</param>
		/// <returns>feature</returns>
		public FeatureDataRow GetFeature(long RowID)
		{
			// A cache hit is copied into a fresh row from NewRow, which runs an empty schema
			// query. Otherwise the row is read by id through ExecuteQueries, which also caches it.
			// Returns null when nothing matches.
			FeatureDataRow row;
			if (_Cache.containsKey(RowID))
			{
				row = NewRow();
				_Cache.get(RowID).FillRow(row);
				return row;
			}

			FeatureDataSet ds = new FeatureDataSet();

			string strSQL = "select " + FeatureColumns + ",AsBinary(" + GeometryColumn + ") as VSGeom from " + Table;
			strSQL += " where " + ObjectIdColumn + "=" + RowID;

			ExecuteQueries(strSQL, ds, null);

			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				return (FeatureDataRow)ds.Tables[0].Rows[0];
			else
				return null;
		}

		/// <summary>
		/// Gets the extents of the featurelayer.
		/// </summary>
		/// <returns></returns>
		public SharpMap.Geometries.BoundingBox GetExtents()
		{
			// Reads each feature's envelope as WKT and joins the boxes. For example, envelopes
			// (0,0)-(1,1) and (2,2)-(3,3) join to (0,0)-(3,3). An empty table, or one with only
			// null geometries, gives null. Pending edits are not included.
			using (NpgsqlConnection conn = getCon())
			{
				string strSQL = "SELECT astext(envelope(" + GeometryColumn + ")) FROM " + Table;
				if (!String.IsNullOrEmpty(_DefinitionQuery))
					strSQL += " WHERE " + GetSQLDefinitionQuery();

				using (NpgsqlCommand command = new NpgsqlCommand(strSQL, conn))
				{
					BoundingBox box = null;
					NpgsqlDataReader dr = command.ExecuteReader();
					while (dr.Read())
					{
						if (!dr.IsDBNull(0))
						{
							string wkt = dr.GetString(0);
							Geometry aggBoundingGeom = GeometryFromWKT.Parse(wkt);

							BoundingBox aggBoundingBox = aggBoundingGeom.GetBoundingBox();

							if (box == null) box = aggBoundingBox;
							box = box.Join(aggBoundingBox);
						}
					}
					dr.Close();
					conn.Close();
					return box;
				}
			}
		}

		/// <summary>
		/// Returns the connection ID of the datasource
		/// </summary>
		/// <returns></returns>
		public string ConnectionID
		{
			get { return _ConnectionString; }
		}
		#endregion

		/// <summary>
		/// Does the actual gathering of PostGIS data
		/// </summary>
		/// <param name="query"></param>
		/// <param name="ds"></param>
		/// <param name="bbox"></param>
		private void ExecuteQueries(string query, FeatureDataSet ds, BoundingBox bbox)
		{
			Stopwatch cron = new Stopwatch();
			cron.Start();


			List<SharpMap.Geometries.Geometry> geoms = new List<SharpMap.Geometries.Geometry>();


			using (NpgsqlConnection conn = new NpgsqlConnection(ConnectionString))
			{
				conn.Open();

				using (NpgsqlCommand command = conn.CreateCommand())
				{
					command.CommandText = query;
					NpgsqlDataReader dr = command.ExecuteReader();

					#region Schema setup

					// The table gets every reader column except the excluded ones. referencia maps
					// each table ordinal to its reader ordinal. For reader columns gid, name,
					// geom, vsgeom with geom excluded, the table is gid, name, vsgeom and
					// referencia starts 0, 1, 3. PostgreSQL folds the unquoted alias VSGeom to
					// lower case.
					FeatureDataTable dt = new FeatureDataTable();
					int[] referencia = new int[dr.FieldCount];
					if (colunas_excluir == null)
					{
						colunas_excluir = new List<string>();
						colunas_excluir.Add(GeometryColumn);
					}

					for (int i = 0; i < dr.FieldCount; i++)
					{
						String nomeColuna = dr.GetName(i);

						if (!colunas_excluir.Contains(nomeColuna))
						{
							dt.Columns.Add(nomeColuna, dr.GetFieldType(i));

							referencia[dt.Columns[nomeColuna].Ordinal] = i;
						}

					}


					// int4 ids are read with GetInt32 and widened to long; any other type is read
					// with GetInt64.
					int idxObjIdColumn = dr.GetOrdinal(ObjectIdColumn);
					bool oid32 = dr.GetDataTypeName(idxObjIdColumn) == "int4";

					#endregion

					#region Table rows

					// The WKB is always the last reader column because every query ends its select
					// list with AsBinary(...) as VSGeom.
					int idxGeometry = dr.FieldCount - 1;

					while (dr.Read())
					{
						FeatureDataRow row = dt.NewRow();


						long oid = oid32 ? dr.GetInt32(idxObjIdColumn) : dr.GetInt64(idxObjIdColumn);

						// An edited feature comes from the edit list below, a deleted one not at all.
						if (_Cache.ListaEditados.ContainsKey(oid))
							continue;
						// Rows already cached are filled from the cache instead of being copied
						// from the reader and re-parsed.
						if (_Cache.containsKey(oid))
						{
							_Cache.get(oid).FillRow(row);
						}
						else
						{


							// only the table's columns: Npgsql reads no geometry column
							for (int i = 0; i < dt.Columns.Count; i++)
							{

								row[i] = dr.GetValue(referencia[i]);
							}

							if (!dr.IsDBNull(idxGeometry))
							{
								try
								{
									row.Geometry = GeometryFromWKB.Parse((byte[])dr.GetValue(idxGeometry));
								}
								catch (Exception ex) { throw ex; }
							}

							row.OID = oid;
							// Newly read rows enter the cache under their OID, up to the LRU
							// capacity set in CriaCache.
							_Cache.add(oid, new FeatureCacheItem(row));
						} // else nao esta na cache


						dt.AddRow(row);

					}

					//adiciona as que nao estao em banco mas na edicao
					foreach (KeyValuePair<long, FeatureCacheItem> dado in _Cache.ListaEditados)
					{
						// After the database rows, pending inserts and updates are appended and
						// deletes are skipped. With a box, only items whose geometry box meets it
						// are kept. Without a box, as in GetFeature and ExecuteSelect, every item
						// is appended whatever the where clause says.
						if (dado.Value.status != FeatureCacheItem.OperacaoEdicao.Delete)
						{
							if (bbox == null || (dado.Value.Geometry != null && dado.Value.Geometry.GetBoundingBox().Intersects(bbox)))
							{
								FeatureDataRow row = dt.NewRow();
								dado.Value.FillRow(row);
								dt.AddRow(row);
							}
						}

					}

					ds.Tables.Add(dt);
					#endregion
				}
			}

		}

		/// <summary>
		/// Builds a "geom &amp;&amp; box" test with coordinates formatted by Map.numberFormat_EnUS
		/// rather than the current culture. For bbox (1.5,2)-(3,4) it gives "geom &amp;&amp;
		/// box2d('BOX3D(1.5 2,3 4)'::box3d)".
		/// </summary>
		private string GetBoxFilterStr(BoundingBox bbox)
		{
			string strBbox = String.Format("box2d('BOX3D({0} {1},{2} {3})'::box3d)",
				bbox.Min.X.ToString(Map.numberFormat_EnUS),
				bbox.Min.Y.ToString(Map.numberFormat_EnUS),
				bbox.Max.X.ToString(Map.numberFormat_EnUS),
				bbox.Max.Y.ToString(Map.numberFormat_EnUS));

			// Only a positive SRID is attached, so a failed lookup (-1) leaves the box without an
			// SRID.
			if (SRID > 0)
				strBbox = String.Format(Map.numberFormat_EnUS, "SetSRID({0},{1})", strBbox, SRID);

			return GeometryColumn + " && " + strBbox;
		}



		/// <summary>
		/// Returns the features intersecting 'bbox'
		/// </summary>
		/// <param name="bbox">BoundingBox</param>
		/// <param name="ds">FeatureDataSet to fill data into</param>
		public void ExecuteIntersectionQuery(SharpMap.Geometries.BoundingBox bbox, FeatureDataSet ds)
		{
			// The definition and id filters are each wrapped in parentheses so that an OR inside
			// them stays grouped. The box is passed so that edited items outside it are left out.
			long tempo1 = Environment.TickCount;
			string strBbox = GetBoxFilterStr(bbox);

			string strSQL = "SELECT " + FeatureColumns + ",AsBinary(" + GeometryColumn + ") as VSGeom";
			strSQL += " FROM " + Table;
			strSQL += " where " + strBbox;

			if (!string.IsNullOrEmpty(DefinitionQuery))
				strSQL += " and (" + GetSQLDefinitionQuery() + ")";

			if (!string.IsNullOrEmpty(_FeatureIDFilterClause))
				strSQL += " and (" + _FeatureIDFilterClause + ")";

			if (!String.IsNullOrEmpty(OrderQuery))
				strSQL += " ORDER BY " + OrderQuery;
			ExecuteQueries(strSQL, ds, bbox);
		}

		private String BuildSpatialQuerySuffix()
		{
			string schema;
			string novoTable = Table;
			int curIdx = novoTable.IndexOf('.');
			if (curIdx == -1)
				schema = "dbo";
			else
			{
				schema = novoTable.Substring(0, curIdx);
				novoTable = novoTable.Substring(curIdx + 1);
			}
			return "#" + schema + "#" + novoTable + "#" + GeometryColumn;
		}


		/// <summary>
		/// Creates the cache only when none exists. It is called by the constructor and by
		/// LimpaCache.
		/// </summary>
		private void CriaCache()
		{
			if (_Cache == null)
			{
				_Cache = new LRUCache<long, FeatureCacheItem>(50000);
			}
		}


		/// <summary>
		/// whereClause and resto are inserted as raw SQL; resto goes after all filters, for example
		/// "ORDER BY name". Rows with a null geometry are excluded. With "1=0" the database returns
		/// nothing, but the table still carries the column schema, and pending edits are still
		/// appended because no box is passed.
		/// </summary>
		public FeatureDataSet ExecuteSelect(string whereClause, string resto)
		{
			long tempo1 = Environment.TickCount;

			FeatureDataSet ds = new FeatureDataSet();

			string strSQL = "select " + FeatureColumns + ",AsBinary(" + GeometryColumn + ") as VSGeom";
			strSQL += " from " + Table;
			strSQL += " where not " + GeometryColumn + " is null ";

			if (!String.IsNullOrEmpty(whereClause))
				strSQL += " and (" + whereClause + ")";

			if (!string.IsNullOrEmpty(DefinitionQuery))
				strSQL += " and (" + GetSQLDefinitionQuery() + ")";

			if (!string.IsNullOrEmpty(_FeatureIDFilterClause))
				strSQL += " and (" + _FeatureIDFilterClause + ")";

			strSQL += " " + resto;

			ExecuteQueries(strSQL, ds, null);


			return ds;
		}

		public string DriverName
		{
			get { return "SqlServer"; }
		}

		public char CaracterString
		{
			get { return (char)39; }
		}

		public string Caminho
		{
			// Builds a path-like identifier such as "<connection>\roads.geom" from the connection
			// string, table and geometry column.
			get { return ConnectionString + "\\" + Table + "." + GeometryColumn; }
		}

		#region IVSProvider Members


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
		/// Runs an empty select only to get the column schema, then builds the TabelaInfo through
		/// UtilsTI. The id column becomes a non-editable key, and the first field serves as
		/// description when none was set.
		/// </summary>
		public TabelaInfo GetTabelaInfo()
		{

			TabelaInfo tabela = null;

			CacheTabelaInfo cache = new CacheTabelaInfo();

			using (FeatureDataSet ds = ExecuteSelect("1=0", ""))
			{
				FeatureDataTable dt = ds.Tables[0];
				using (IDataReader dr = dt.CreateDataReader())
				{
					tabela = UtilsTI.GetTabelaInfo(cache, this.Table, dr);
				}
				tabela.campoPK = tabela.getCampo(ObjectIdColumn);
				tabela.campoPK.editavel = false;

				//preenche campoDesc
				if (tabela.campoDesc == null)
				{
					tabela.campoDesc = tabela.getCampo(0);
				}

			}



			return tabela;
		}

		public string ColunaOID
		{
			get
			{
				return ObjectIdColumn;
			}
			set
			{
				ObjectIdColumn = value;
			}
		}

		private bool _Editavel = true;
		public bool Editavel
		{
			get
			{
				return _Editavel;
			}
			set
			{
				_Editavel = value;
			}
		}


		/// <summary>
		/// Counts down from -1, so inserted features receive -1, -2, -3 in order. LimpaCache does
		/// not reset it.
		/// </summary>
		long insert_oid = -1;
		/// <summary>
		/// Adds the item to the cache with status Insert and writes nothing to the database.
		/// Returns null if the cache add throws.
		/// </summary>
		public FeatureCacheItem Insert(Geometry Geom, object[] ItemArray)
		{
			do
			{
			
			
				FeatureCacheItem item = new FeatureCacheItem(insert_oid--, Geom, ItemArray);

				try
				{
					item.status = FeatureCacheItem.OperacaoEdicao.Insert;
					_Cache.add(item.OID, item);

				}
				catch (Exception)
				{
					return null;
				}
				return item;
			} while (true);
		}

		string _MensagemErro = "";
		public string MensagemErro
		{
			get { return _MensagemErro; }
		}

		/// <summary>
		/// Works only on an OID present in the cache and replaces its values and geometry in place.
		/// Returns false when the OID is not cached; otherwise it returns whatever alteraStatus
		/// reports.
		/// </summary>
		public bool Update(long OID, Geometry Geom, object[] ItemArray)
		{
			bool ret = false;
			if (_Cache.containsKey(OID))
			{
				//puxa da cache
				FeatureCacheItem item = _Cache.get(OID);
				//altera valores
				item.ItemArray = ItemArray;
				item.Geometry = Geom;
			
				 ret = _Cache.alteraStatus(item.OID, FeatureCacheItem.OperacaoEdicao.Update);
			}
			return ret;
		}

		private void AdicionaParametro(NpgsqlCommand cmd, FeatureDataRow row, DataColumn cc)
		{

			System.Type type = cc.DataType;
			String col = "@" + cc.ColumnName;
			if (row.IsNull(cc))
			{
				cmd.Parameters.AddWithValue(col, DBNull.Value);
			}
			else if (type.Equals(typeof(int)))
			{
				cmd.Parameters.AddWithValue(col, (int)row[cc]);
			}
			else if (type.Equals(typeof(long)))
			{
				cmd.Parameters.AddWithValue(col, (long)row[cc]);
			}
			else if (type.Equals(typeof(Int16)))
			{
				cmd.Parameters.AddWithValue(col, (Int16)row[cc]);
			}
			else if (type.Equals(typeof(double)))
			{
				cmd.Parameters.AddWithValue(col, (double)row[cc]);
			}
			else if (type.Equals(typeof(DateTime)))
			{
				cmd.Parameters.AddWithValue(col, (DateTime)row[cc]);
			}
			else if (type.Equals(typeof(string)))
			{
				cmd.Parameters.AddWithValue(col, (string)row[cc]);
			}
			else
			{
				cmd.Parameters.AddWithValue(col, row[cc]);
			}




		}


		/// <summary>
		/// Marks a cached feature for deletion, after which ExecuteQueries and FastRead leave it
		/// out. Returns false when the OID is not cached.
		/// </summary>
		public bool Delete(long OID)
		{
			bool ret = false;

			if (_Cache.containsKey(OID))
			{
				ret = _Cache.alteraStatus(OID, FeatureCacheItem.OperacaoEdicao.Delete);
			}
			return ret;
		}


		/// <summary>
		/// Takes its columns from an empty schema query and presets an empty Point, Polygon or
		/// LineString. Multi types and other types leave the geometry unset. Reading TipoGeometria
		/// may call Open.
		/// </summary>
		public FeatureDataRow NewRow()
		{
			FeatureDataSet featureDataSet = ExecuteSelect("1=0", "");
			FeatureDataRow newRow = featureDataSet.Tables[0].NewRow();
			switch( TipoGeometria)
			{
				case wkbGeometryType.wkbPoint:
					newRow.Geometry= new Point();
					break;
				case wkbGeometryType.wkbPolygon:
					newRow.Geometry = new Polygon();
					break;
				case wkbGeometryType.wkbLineString:
					newRow.Geometry = new LineString();
					break;

			
			}
			return newRow;
		}




		/// <summary>
		/// wkbNone means the type has not been read yet; TipoGeometria calls Open while it stays
		/// so.
		/// </summary>
		public wkbGeometryType _TipoGeometria = wkbGeometryType.wkbNone;
		public wkbGeometryType TipoGeometria
		{
			get
			{

				if (_TipoGeometria == wkbGeometryType.wkbNone)
					Open();
				return _TipoGeometria;
			}
		}


		#endregion

		/// <summary>
		/// Returns an already opened connection that the caller owns; every caller here disposes it
		/// with using.
		/// </summary>
		public NpgsqlConnection getCon()
		{
			NpgsqlConnection conn = new NpgsqlConnection(ConnectionString);
			conn.Open();
			return conn;
		}


		/// <summary>
		/// Open is attempted only while the system is null and Open has not yet run. After a failed
		/// Open, the property keeps returning null until a new provider is created.
		/// </summary>
		public ICoordinateSystem CoordinateSystem
		{
			get 
			{
				// Se estah aberto ignora
				if (_CoordinateSystem == null && !IsOpen)
					Open();
				return _CoordinateSystem; 
			}
		}


		/// <summary>
		/// Clears the lookup's SQL items and reloads them from LookSQL, passing the first two
		/// columns of each row as strings. Rows whose addItem call throws are skipped silently.
		/// </summary>
		public void CarregaLookupSQL(CampoInfo cp)
		{
			if (cp.lookup != null)
			{
				cp.lookup.ApagaItensSQL();
				if (!string.IsNullOrEmpty(cp.lookup.LookSQL))
				{
					using (NpgsqlConnection con = getCon())
					using (NpgsqlCommand cmd = con.CreateCommand())
					{
						cmd.CommandText = cp.lookup.LookSQL;
						using (NpgsqlDataReader dr = cmd.ExecuteReader())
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
				}
			}
		}

		/// <summary>
		/// DataTable.Clone copies structure only, so each caller gets an empty table with the
		/// provider's columns.
		/// </summary>
		public FeatureDataTable GetNewTable()
		{
			if (baseTable == null)
			{
				FeatureDataSet ds = ExecuteSelect("1=0", "");


				baseTable = ds.Tables[0];
			}
			return baseTable.Clone();
		}

		/// <summary>
		/// Copies by position over newRow's column count, so oldRow needs at least those columns in
		/// the same order. The OID and the geometry reference are carried over as well.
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
		/// Drops every cached feature and every pending edit, then starts a new empty cache.
		/// </summary>
		public void LimpaCache()
		{
			_Cache = null;
			GC.Collect();
			GC.Collect();
			CriaCache();
		}

		/// <summary>
		/// Gives direct access to a cached item, including one with a pending edit.
		/// </summary>
		public FeatureCacheItem GetCacheItem(long OID)
		{
			return _Cache.get(OID);
		}

		/// <summary>
		/// Passes straight through to the cache, so it must not be used after the cache has been
		/// dropped.
		/// </summary>
		public bool LimitarCache
		{
			get { return _Cache.LimitarCache; }
			set { _Cache.LimitarCache = value; }
		}

		#region IVSProvider Members
		/// <summary>
		/// State of the single fast query in progress. FastCloseQuery clears the connection, reader
		/// and box, but fastFDT and fastreferencia survive and are reused, so the column layout is
		/// fixed by the first fast query.
		/// </summary>
		private NpgsqlConnection fastConn = null;
		private NpgsqlDataReader fastReader = null;
		private FeatureDataTable fastFDT = null;
		private int[] fastreferencia;
		private BoundingBox fastBbox = null;

		/// <summary>
		/// Enumerator over the pending edits, taken when the query starts and walked by FastRead
		/// once the database rows run out.
		/// </summary>
		private Dictionary<long, FeatureCacheItem>.Enumerator fastCacheEnum;


		int fastidxObjIdColumn;
		bool fastoid32;

		/// <summary>
		/// Fills the caller's row with the next feature and returns true, or returns false when no
		/// query is open or nothing is left. Database rows come first, skipping OIDs with pending
		/// edits and preferring cached copies. After them come the pending non-deleted edits whose
		/// geometry box meets fastBbox.
		/// </summary>
		public bool FastRead(FeatureDataRow fdr)
		{
			bool ret = false;
			if (fastConn != null && fastReader != null)
			{

				// Le do banco
				while (fastReader.Read())
				{

					long oid = fastoid32 ? fastReader.GetInt32(fastidxObjIdColumn) : fastReader.GetInt64(fastidxObjIdColumn);
					// An edited feature comes from the edit list below, a deleted one not at all.
					if (_Cache.ListaEditados.ContainsKey(oid))
						continue;

					if (_Cache.containsKey(oid))
					{
						_Cache.get(oid).FillRow(fdr);
						ret = true;
					}
					else
					{

						// Stops one short of the last column, which holds the trailing WKB. Values
						// are written by position, so fdr must share fastFDT's column order.
						for (int i = 0; i < (fastFDT.Columns.Count - 1); i++)
						{

							fdr[i] = fastReader.GetValue(fastreferencia[i]);

						}

						int idxGeometry = fastReader.FieldCount - 1;


						if (!fastReader.IsDBNull(idxGeometry))
						{
							fdr.Geometry = SharpMap.Converters.WellKnownBinary.GeometryFromWKB.Parse((byte[])fastReader.GetValue(idxGeometry));
						}

						fdr.OID = oid;
						ret = true;

						_Cache.add(oid, new FeatureCacheItem(fdr));
					}

					// Returns after the first usable database row; the next call resumes the same
					// reader.
					return ret;

				}

				// SE NAO achou no banco, le da cache
				while (fastCacheEnum.MoveNext())
				{
					// Skips deleted items and items outside the box, and returns false once the
					// enumerator is exhausted.
					FeatureCacheItem item = fastCacheEnum.Current.Value;

					if (item.status != FeatureCacheItem.OperacaoEdicao.Delete)
					{
						if (fastBbox == null || (item.Geometry != null && item.Geometry.GetBoundingBox().Intersects(fastBbox)))
						{
							item.FillRow(fdr);
							ret = true;
							break;
						}

					}
					ret = false;
				}


			}
			return ret;
		}

		/// <summary>
		/// Opens a connection that stays open after the method returns and runs the bounding-box
		/// query with null geometries excluded. whereClause, the definition query and the id filter
		/// are each added in parentheses, and resto goes last. On any failure the connection is
		/// disposed, the fast state is cleared and the method returns false.
		/// </summary>
		public bool FastExecuteIntersectionQuery(string campos, string whereClause, string resto, BoundingBox bbox)
		{
			Stopwatch cron = new Stopwatch();
			cron.Start();


			List<SharpMap.Geometries.Geometry> geoms = new List<SharpMap.Geometries.Geometry>();
			bool ret = true;

			try
			{
				fastConn = new NpgsqlConnection(ConnectionString);
				fastConn.Open();

				string strSQL = "select " + FeatureColumns + ",AsBinary(" + GeometryColumn + ") as VSGeom" ;
				strSQL += "  from " + Table;
				strSQL += " where " + GetBoxFilterStr(bbox) + " and not " + GeometryColumn + " is null ";

				if (whereClause != null && whereClause.Length > 0)
					strSQL += " and (" + whereClause + ")";

				if (!string.IsNullOrEmpty(DefinitionQuery))
					strSQL += " and (" + GetSQLDefinitionQuery() + ")";

				if (!string.IsNullOrEmpty(_FeatureIDFilterClause))
					strSQL += " and (" + _FeatureIDFilterClause + ")";

				strSQL += " " + resto;

				
				

				using (NpgsqlCommand command = fastConn.CreateCommand())
				{

					command.CommandText = strSQL;

					// The reader outlives the command's using block; FastRead consumes it until
					// FastCloseQuery closes the connection.
					fastReader = command.ExecuteReader();

					#region Schema setup

				
					// The id ordinal and its int4 flag are computed only on the first fast query
					// and kept for later ones.
					if (fastreferencia == null)
					{
						fastreferencia = new int[fastReader.FieldCount];
						fastidxObjIdColumn = fastReader.GetOrdinal(ObjectIdColumn);
						fastoid32 = fastReader.GetDataTypeName(fastidxObjIdColumn) == "int4";
					}
					// When ExecuteQueries has not run first, this path builds the exclusion list
					// and drops every geometry-typed column, not only the named one.
					if (colunas_excluir == null)
					{
						colunas_excluir = new List<string>();
						colunas_excluir.Add(GeometryColumn);

						for (int i = 0; i < fastReader.FieldCount; i++)
						{
							String tipoColuna = fastReader.GetDataTypeName(i);
							if (tipoColuna.Contains("geometry"))
							{
								String nomeColuna = fastReader.GetName(i);
								colunas_excluir.Add(nomeColuna);
							}
						}
					}
					if (fastFDT == null)
					{
						fastFDT = new FeatureDataTable();

						for (int i = 0; i < fastReader.FieldCount; i++)
						{
							String nomeColuna = fastReader.GetName(i);

							if (!colunas_excluir.Contains(nomeColuna))
							{
								fastFDT.Columns.Add(nomeColuna, fastReader.GetFieldType(i));

								fastreferencia[fastFDT.Columns[nomeColuna].Ordinal] = i;
							}

						}
					}
					
					#endregion




				}
				// Saved for FastRead: the box filters pending edits, and the enumerator starts at
				// the first one.
				fastBbox = bbox;
				fastCacheEnum = _Cache.ListaEditados.GetEnumerator();
				ret = true;
			}
			catch (Exception)
			{

				if (fastConn != null)
					fastConn.Dispose();
				fastConn = null;
				fastReader = null;
				fastFDT = null;
				fastreferencia = null;
				fastBbox = null;
				ret = false;

			}

			return ret;
		}

		

		/// <summary>
		/// Returns true unless closing throws. The connection, reader and box are cleared either
		/// way, while the table layout is kept for the next query.
		/// </summary>
		public bool FastCloseQuery()
		{
			bool ret = false;
			try
			{
				if (fastConn != null)
				{
					fastConn.Close();
					fastConn.Dispose();
				}
				ret = true;
			}
			catch (Exception)
			{
				ret = false;
			}
			fastConn = null;
			fastReader = null;
			fastBbox = null;
			return ret;
		}

		/// <summary>
		/// Builds an IN clause on the id column: [3,7,9] gives "gid in (3,7,9)" for an id column
		/// named gid. An empty list clears the filter, and a null list throws. The clause applies
		/// to the bounding-box query, ExecuteSelect and the fast query.
		/// </summary>
		public void SetFeatureIDFilter(List<int> filtro)
		{
			_FeatureIDFilterClause = null;
			if (filtro.Count > 0)
			{

				// The first id is written without a comma because the clause is still null; each
				// later id adds ",id".
				foreach (int j in filtro)
					_FeatureIDFilterClause += (_FeatureIDFilterClause != null ? "," : "") + j.ToString();


				_FeatureIDFilterClause = ColunaOID + " in (" + _FeatureIDFilterClause + ")";
			}


		}

		#endregion




	}
}
