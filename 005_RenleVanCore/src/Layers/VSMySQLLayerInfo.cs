/*
 * Describes one MySQL spatial table: its connection string, schema, table, primary key column,
 * geometry column and SRID. An instance is filled by a constructor, by Init, or from a project XML
 * element through CarregaProjecto. VSDBFactory creates an empty instance, sets only
 * ConnectionString, and then calls Listar, which queries the database and returns one new instance
 * for each table that has a geometry column and a primary key. CreateDataSource hands the stored
 * names to a VSMySQLProvider, and GravaProjecto writes them back out to XML.
 */
using System;
using System.Collections.Generic;
using SharpMap.Layers;
using SharpMap.Data;
using System.Xml;
using RenleVan.Base;
using SharpMap.Data.Providers;

using MySql.Data.MySqlClient;




namespace RenleVan.Core.Layers
{
    public class VSMySQLLayerInfo : IVSLayerInfo2
    {
        /// <summary>
        /// Stays 0 unless a constructor, Init, CarregaProjecto or Listar assigns it. The provider
        /// receives it through CreateDataSource.
        /// </summary>
        private int _srid;
        /// <summary>
        /// Sets everything except the connection string and PathBD, so ConnectionString must be set
        /// separately.
        /// </summary>
        public void Init(string schema, string layerName, string pkColumnName, string geometryColumnName, int SRID)
        {
            _schema = schema;
            _LayerName = layerName;
            _oidColumn = pkColumnName;
            _geomColumn = geometryColumnName;
            _srid = SRID;

        }
        public string ConnectionString
        {
            get
            {
                return _dbConStr;
            }
            set
            {
                _dbConStr = value;
            }
        }

        /// <summary>
        /// Only the five-argument constructor sets this, from the TEMP environment variable, and
        /// the six-argument constructor reaches it by chaining. After the other constructors it
        /// stays "".
        /// </summary>
        private string _PathBD = "";
        private string _LayerName = "";
        private string _dbConStr = "";
        private string _geomColumn = "";
        private string _oidColumn = "";
        private string _schema = "";



        public VSMySQLLayerInfo()
        {

        }



        public VSMySQLLayerInfo(int srid, string schema, string LayerName, string DbConStr, string GeomColumn, string OidColumn)
            : this(schema, LayerName, DbConStr, GeomColumn, OidColumn)
        {
            _srid = srid;

        }
        public VSMySQLLayerInfo(string schema , string LayerName, string DbConStr, string GeomColumn, string OidColumn)
        {
            _LayerName = LayerName;
            _dbConStr = DbConStr;
            
            _geomColumn = GeomColumn;
            _oidColumn = OidColumn;
            _PathBD = Environment.GetEnvironmentVariable("TEMP");
            _schema = schema;
        }

        public int SRID
        {
            get
            {
                return _srid;
            }
        }
        public string PathBD
        {
            get
            {
                return _PathBD;
            }
        }
        public string LayerName
        {
            get
            {
                return _LayerName;
            }
        }
        public IVSProvider CreateDataSource()
        {
            // The provider receives this object both as its layerInfo argument and through
            // LayerInfo. Its SRID comes from this SRID.
            IVSProvider vprovider = new VSMySQLProvider(_dbConStr, _LayerName, _geomColumn, _oidColumn, this);
            vprovider.LayerInfo = this;
            vprovider.SRID = this.SRID;
            return vprovider;
        }
        /// <summary>
        /// Saves the connection, table and column names and the SRID, which the provider writes
        /// with each geometry. The schema is not written, so it is absent after CarregaProjecto.
        /// </summary>
        public void GravaProjecto(XmlWriter wr, IVSVectorLayer layer)
        {
            wr.WriteStartElement("LayerInfo");
            wr.WriteAttributeString("Tipo", this.GetType().FullName);
            wr.WriteAttributeString("DbConStr", _dbConStr);
            wr.WriteAttributeString("LayerName", _LayerName);
            wr.WriteAttributeString("OIDColumn", _oidColumn);
            wr.WriteAttributeString("GeometryColumn", _geomColumn);
            wr.WriteAttributeString("SRID", _srid.ToString());
            wr.WriteEndElement();
        }

        /// <summary>
        /// Each of these attributes but SRID must be present. A missing one makes the indexer
        /// return null, and reading its Value throws.
        /// </summary>
        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            _dbConStr = childnode.Attributes["DbConStr"].Value;
            _LayerName = childnode.Attributes["LayerName"].Value;
            _oidColumn = childnode.Attributes["OIDColumn"].Value;
            _geomColumn = childnode.Attributes["GeometryColumn"].Value;
            // A missing SRID attribute leaves the value at 0. The provider then omits the SRID
            // when it writes geometries.
            _srid = childnode.Attributes["SRID"] != null ? Base.Utils.LeNoInt(childnode.Attributes["SRID"].Value) : 0;

            // This method has no path that returns false, so a vector layer loaded with this info
            // is always added to the TOC.
            return true;
        }

        public List<IVSLayerInfo2> Listar()
        {
            MySqlDataReader dr = null;
            MySqlCommand cmd = null;
           
            
           // Listagem
            List<IVSLayerInfo2> ret = new List<IVSLayerInfo2>();
            // Open runs outside the try block, so a connection failure propagates to the caller.
            // VSDBFactory.Listar catches it and returns an empty list.
            using (MySqlConnection con = new MySqlConnection(_dbConStr))
            {
                con.Open();
                try
                {
                    cmd = con.CreateCommand();
                    // Joining on the PRIMARY key constraint keeps only tables that have a primary
                    // key. A composite key gives one row per key column, so the same table can
                    // appear more than once.
                    string sql = "select information_schema.KEY_COLUMN_USAGE.table_schema,information_schema.KEY_COLUMN_USAGE.table_name, geometry_column, column_name, srid from geometry_columns join information_schema.KEY_COLUMN_USAGE on geometry_columns.table_schema = information_schema.KEY_COLUMN_USAGE.table_schema and geometry_columns.table_name = information_schema.KEY_COLUMN_USAGE.table_name and information_schema.KEY_COLUMN_USAGE.CONSTRAINT_NAME='PRIMARY'";
                    sql += " order by information_schema.KEY_COLUMN_USAGE.table_name";
                    cmd.CommandText = sql;
                    dr = cmd.ExecuteReader();

                    while (dr.Read())
                    {

                        string schema = dr.GetValue(dr.GetOrdinal("table_schema")) + "";
                        string tabela = dr.GetValue(dr.GetOrdinal("table_name")) + "";
                        string geom = dr.GetValue(dr.GetOrdinal("geometry_column")) + "";
                        string pk = dr.GetValue(dr.GetOrdinal("column_name")) + "";
                        

                        // Each row's SRID is stored in this instance before the new info is built.
                        // After the loop, this object holds the SRID of the last row read.
                        _srid = dr.GetInt32(dr.GetOrdinal("srid"));
                        VSMySQLLayerInfo info = new VSMySQLLayerInfo(_srid, schema, tabela, _dbConStr, geom, pk);
                        ret.Add(info);

                    }
                }
                catch (Exception ex)
                {

                    // After an error the rows gathered so far are still returned, because ret is
                    // returned after the finally block.
                    FrmException.Show("Erro em ActualizaListaLayers", ex);
                }
                finally
                {
                    if (dr != null)
                        dr.Dispose();
                    if (cmd != null)
                        cmd.Dispose();

                }
            }

            return ret;
        }

        public string TableSchema
        {
            get { return _schema; }
        }

        public string TableName
        {
            get { return _LayerName; }
        }

        public string PkColumnName
        {
            get { return _oidColumn; }
        }

        public string GeometryColumnName
        {
            get { return _geomColumn; }
        }

        public string Caminho
        {
            // With schema "gis", table "roads" and geometry column "shape", this gives
            // "gis.roads.shape".
            get { return TableSchema + "." + TableName + "." + GeometryColumnName; }
        }
    }
}
