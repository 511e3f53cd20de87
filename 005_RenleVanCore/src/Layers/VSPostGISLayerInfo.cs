/*
 * Holds the connection string, table, schema, geometry and key columns and SRID that identify one
 * PostGIS layer, and turns them into a VSPostGISProvider through CreateDataSource. The fields come
 * from a constructor, from Init, or from CarregaProjecto reading back the LayerInfo element that
 * GravaProjecto writes. Those two methods must therefore keep the same attribute names. Listar
 * queries the database's geometry_columns catalog and builds a new instance for each row it can
 * read, and each of these shares this instance's connection string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RenleVan.Base;
using System.Windows.Forms;
using System.Data;
using ProjNet.CoordinateSystems;
using Npgsql;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Describes one PostGIS geometry table as a map layer. Schema and SRID are set by the
    /// six-argument constructor, Init or a saved project, so they stay empty and 0 otherwise.
    /// </summary>
    public class VSPostGISLayerInfo : IVSLayerInfo2
    {
        /// <summary>
        /// Spatial reference id, where 0 means none was given; the provider copies it and then
        /// builds its SQL without SetSRID or an SRID argument.
        /// </summary>
        private int _srid;
        public string ConnectionString
        {
            get { return _dbConStr; }
            set { _dbConStr = value; }
        }

        // Campos para criação da layer
        string _PathBD = "";
        /// <summary>
        /// The bare table name, also exposed as TableName; it is passed to the provider as its
        /// table and combined with schema and geometry column in Caminho.
        /// </summary>
        string _LayerName = "";
        string _dbConStr = "";
        string _geomColumn= "";
        /// <summary>
        /// Key column passed to the provider as its identifier column; Listar fills it with the
        /// primary key or, when the table has none, with its first column.
        /// </summary>
        string _oidColumn = "";
        string _schema = "";

        public VSPostGISLayerInfo() 
        {
        }

        /// <summary>
        /// Runs the four-argument constructor first, so the TEMP path and column names are set
        /// before schema and SRID.
        /// </summary>
        public VSPostGISLayerInfo(int srid, string schema, string LayerName, string DbConStr, string GeomColumn, string OidColumn):this(LayerName,DbConStr,GeomColumn,OidColumn)
        {
            _srid = srid;
            _schema = schema;
        }

        public VSPostGISLayerInfo(string LayerName, string DbConStr, string GeomColumn, string OidColumn)
        {
            _LayerName = LayerName;
            _dbConStr = DbConStr;
            _geomColumn= GeomColumn;
            _oidColumn = OidColumn;
            // PathBD is only set here; it is null when TEMP is unset, and it stays empty for
            // instances made with the parameterless constructor.
            _PathBD = Environment.GetEnvironmentVariable("TEMP");
        }

        #region IVSLayerInfo Members

        public string PathBD
        {
            get { return _PathBD; }
        }

        public string LayerName
        {
            get { return _LayerName; }
        }

        public IVSProvider CreateDataSource()
        {
            // The provider gets this instance both through its constructor and through LayerInfo,
            // and receives the SRID in use at the time of this call.
            IVSProvider provider = new VSPostGISProvider(_dbConStr, _LayerName, _geomColumn, _oidColumn, this);
            provider.LayerInfo = this;
            provider.SRID = this.SRID;
            return provider;
        }

        public void GravaProjecto(System.Xml.XmlWriter wr, IVSVectorLayer layer)
        {
            // Writes one empty element whose attribute names are exactly the ones CarregaProjecto
            // reads; Tipo holds the full type name, and SRID is written as its decimal text, e.g.
            // "4326".
            wr.WriteStartElement("LayerInfo");
            wr.WriteAttributeString("Tipo", this.GetType().FullName);
            wr.WriteAttributeString("DbConStr", _dbConStr);
            wr.WriteAttributeString("LayerName", _LayerName);
            wr.WriteAttributeString("OIDColumn", _oidColumn);
            wr.WriteAttributeString("GeometryColumn", _geomColumn);
            wr.WriteAttributeString("Schema", _schema);
            wr.WriteAttributeString("SRID", _srid.ToString());
            wr.WriteEndElement();
        }

        #endregion


        public bool CarregaProjecto(System.Xml.XmlNode childnode, IApplicationUI app)
        {
            // A missing attribute makes the indexer return null and this line throw, but for Schema
            // and SRID, which older projects lack. When the method does return, the result is
            // always true.
            _dbConStr = childnode.Attributes["DbConStr"].Value;
            _LayerName = childnode.Attributes["LayerName"].Value;
            _oidColumn = childnode.Attributes["OIDColumn"].Value;
            _geomColumn = childnode.Attributes["GeometryColumn"].Value;
            _schema = childnode.Attributes["Schema"] != null ? childnode.Attributes["Schema"].Value : "";
            _srid = childnode.Attributes["SRID"] != null ? Base.Utils.LeNoInt(childnode.Attributes["SRID"].Value) : 0;

            return true;
        }
        
        /// <summary>
        /// Lists every entry in geometry_columns reachable through this instance's connection
        /// string. The coalesce falls back to the table's first column when the table has no
        /// primary key.
        /// </summary>
        public List<IVSLayerInfo2> Listar()
        {
            NpgsqlCommand cmd = null;
            NpgsqlDataReader rdr = null;
            
            List<IVSLayerInfo2> list = new List<IVSLayerInfo2>();
            try
            {
                using (NpgsqlConnection con = new NpgsqlConnection(_dbConStr))
                {
                    con.Open();
                    cmd = con.CreateCommand();
                    // Each geometry column is left-joined to its table's primary-key columns and
                    // to its table's columns; the where clause keeps only the column at ordinal
                    // position 1. Example: a table roads with key gid yields column_name gid, and
                    // a keyless table yields its first column.
                    string sql = "select gc.f_table_schema, gc.f_table_name, gc.f_geometry_column, coalesce(kcu.column_name,c.column_name) as column_name,gc.srid  from geometry_columns gc ";
                    sql += " left join (information_schema.key_column_usage kcu join information_schema.table_constraints tc on tc.constraint_schema = kcu.constraint_schema and tc.constraint_name = kcu.constraint_name and tc.constraint_type = 'PRIMARY KEY')";
                    sql += " on gc.f_table_schema = kcu.table_schema and gc.f_table_name = kcu.table_name";
                    sql += " left join information_schema.columns c on gc.f_table_schema = c.table_schema and gc.f_table_name = c.table_name";
                    sql += " where c.ordinal_position=1";
                    sql += " order by f_table_name";

                    cmd.CommandText = sql;
                    rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // A row that fails to convert is reported through FrmException and
                        // skipped, and the loop goes on with the next row; e.g. a null srid
                        // becomes "" and Int32.Parse throws FormatException.
                        try
                        {
                            string schema = "" + rdr.GetValue(rdr.GetOrdinal("f_table_schema"));
                            string table = "" + rdr.GetValue(rdr.GetOrdinal("f_table_name"));
                            string geomColumn = "" + rdr.GetValue(rdr.GetOrdinal("f_geometry_column"));
                            string primaryKeyColumn = "" + rdr.GetValue(rdr.GetOrdinal("column_name"));
                            int srid = Int32.Parse("" + rdr.GetValue(rdr.GetOrdinal("srid")));
                            // Each listed layer reuses this instance's connection string, and its
                            // PathBD comes from TEMP through the chained constructor.
                            VSPostGISLayerInfo layerInfo = new VSPostGISLayerInfo(srid, schema, table, _dbConStr, geomColumn, primaryKeyColumn);
                            list.Add(layerInfo);
                            
                        }
                        catch (Exception ex)
                        {
                            FrmException.Show("Erro em ActualizaListaLayers", ex);
                        }
                    }
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
                if (cmd != null) cmd.Dispose();
            }
            return list;
        }

        #region IVSLayerInfo2 Members

        /// <summary>
        /// Sets every field except the connection string and PathBD, so those must already be
        /// assigned for the layer to be usable.
        /// </summary>
        public void Init(string schema, string layerName, string pkColumnName, 
            string geometryColumnName, int SRID)
        {
            this._schema = schema;
            this._LayerName = layerName;
            this._oidColumn = pkColumnName;
            this._geomColumn = geometryColumnName;
            this._srid = SRID;
        }

        public string TableSchema
        {
            get { return this._schema; }
        }

        public string TableName
        {
            get { return this._LayerName; }
            // TableName and LayerName share one field, so setting TableName also changes the table
            // the provider opens and the name GravaProjecto saves.
            set { this._LayerName = value; }
        }

        public string PkColumnName
        {
            get { return this._oidColumn; }
        }

        public string GeometryColumnName
        {
            get { return this._geomColumn; }
        }

        public int SRID
        {
            get { return this._srid; }
        }

        public string Caminho
        {
            // Example: schema public, table roads and geometry column geom give public.roads.geom;
            // with the schema unset, the result starts with a dot.
            get { return this.TableSchema + "." + this.TableName + "." + this.GeometryColumnName; }
        }

#endregion
    }
}
