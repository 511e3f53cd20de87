/*
 * Describes one SQL Server geometry layer by its connection string, schema, table, key column,
 * geometry column and SRID, and turns that description into a VSSqlServerProvider. The fields are
 * filled by a constructor or Init. They are written to and read back from a project's LayerInfo
 * XML element, and exposed through read-only properties. Listar queries the database catalog for
 * geometry tables and views that have a primary key and are registered in geometry_columns. It
 * returns one new instance per match, which a caller can then use to create a data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data.SqlClient;
using System.Data;

namespace RenleVan.Core.Layers
{
    public class VSSqlServerLayerInfo : IVSLayerInfo2, IVSLayerInfo
    {

        /// <summary>
        /// Spatial reference id handed to the provider; it stays 0 until the six-argument
        /// constructor, Init, CarregaProjecto or Listar sets it.
        /// </summary>
        private int _SRID;

        


        /// <summary>
        /// Sets the layer description but not the connection string, so ConnectionString must also
        /// be set before CreateDataSource or Listar use _dbConStr.
        /// </summary>
        public void Init(string schema, string layerName, string pkColumnName, string geometryColumnName, int SRID)
        {

            _schema = schema;
            _LayerName = layerName;
            _oidColumn = pkColumnName;
            _geomColumn = geometryColumnName;
            _SRID = SRID;
        }

        public string ConnectionString
        {
            get {return _dbConStr;}
            set { _dbConStr = value;}
        }
        private string _PathBD = "";
        private string _LayerName = "";
        private string _dbConStr = "";
        private string _geomColumn = "";
        private string _oidColumn = "";
        private string _schema = "";
        /// <summary>
        /// Written only by Listar, holding the table name of the row being read.
        /// </summary>
        private string table_name = "";

        private string RegKey = @"Software\Ralnotix\RenleVan\SQLServer2008";

        public VSSqlServerLayerInfo()
        {

        }

        public VSSqlServerLayerInfo(string LayerName, string DbConStr, string GeomColumn, string OidColumn)
        {
            _LayerName = LayerName;
            _dbConStr = DbConStr;
            _geomColumn = GeomColumn;
            _oidColumn = OidColumn;
            // _PathBD is filled only here, from the TEMP environment variable, which gives null if
            // that variable is not defined; the parameterless constructor leaves it empty.
            _PathBD = Environment.GetEnvironmentVariable("TEMP");
        }
        /// <summary>
        /// Chains to the four-argument constructor first, so schema and SRID are the only extra
        /// fields set here; Listar builds its results with this overload.
        /// </summary>
        public VSSqlServerLayerInfo(int SRID, string schema, string LayerName, string DbConStr, string GeomColumn, string OidColumn) : this (LayerName, DbConStr, GeomColumn, OidColumn)
        {
            _schema = schema;
            _SRID = SRID;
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

        /// <summary>
        /// The provider gets the SRID from this object, not from the database, so a layer restored
        /// from a project without one starts with SRID 0 unless Init or a constructor set it.
        /// </summary>
        public IVSProvider CreateDataSource()
        {
            IVSProvider ds = new VSSqlServerProvider(_dbConStr, _LayerName, _geomColumn, _oidColumn);
            ds.LayerInfo = this;
            ds.SRID = _SRID;
            return ds;
        }

        /// <summary>
        /// Writes the connection, layer name, key and geometry columns, schema and SRID.
        /// </summary>
        public void GravaProjecto(XmlWriter wr, IVSVectorLayer layer)
        {
            // Tipo stores this class's full type name beside the layer fields.
            wr.WriteStartElement("LayerInfo");
            wr.WriteAttributeString("Tipo", GetType().FullName);
            wr.WriteAttributeString("DbConStr", _dbConStr);
            wr.WriteAttributeString("LayerName", _LayerName);
            wr.WriteAttributeString("OIDColumn", _oidColumn);
            wr.WriteAttributeString("GeometryColumn", _geomColumn);
            wr.WriteAttributeString("Schema", _schema);
            wr.WriteAttributeString("SRID", _SRID.ToString());
            wr.WriteEndElement();
        }

        /// <summary>
        /// The first four attributes are read without a null check, so a LayerInfo element missing
        /// any of them throws instead of returning false; a project without Schema or SRID gives ""
        /// and 0.
        /// </summary>
        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            _dbConStr = childnode.Attributes["DbConStr"].Value;
            _LayerName = childnode.Attributes["LayerName"].Value;
            _oidColumn = childnode.Attributes["OIDColumn"].Value;
            _geomColumn = childnode.Attributes["GeometryColumn"].Value;
            _schema = childnode.Attributes["Schema"] != null ? childnode.Attributes["Schema"].Value : "";
            // LeNoInt turns the stored text into the SRID; a project written by GravaProjecto
            // always carries this attribute.
            _SRID = childnode.Attributes["SRID"] != null ? RenleVan.Base.Utils.LeNoInt(childnode.Attributes["SRID"].Value) : 0;

            return true;
        }

        #endregion


        #region IVSLayerInfo2 Members



        /// <summary>
        /// Needs _dbConStr to be set. Returns null, not an empty list, when the query yields no
        /// rows, so callers must check for null before iterating.
        /// </summary>
        public List<IVSLayerInfo2> Listar()
        {
            List<IVSLayerInfo2> result = new List<IVSLayerInfo2>();

            using (SqlConnection con = new SqlConnection(_dbConStr))
            {
            con.Open();
            using (SqlCommand cmd = con.CreateCommand())
            {
                // The inner query unions two sources: base tables with a geometry-typed column and
                // a primary key, and views with a geometry column that expose a primary-key column
                // of a table they read from; UNION also drops rows repeated between the two.
                string sql = "select x.table_schema, x.table_name, x.geometry_column, pk_column_name,SRID from (";
                sql += "select col.TABLE_SCHEMA,col.TABLE_NAME,col.COLUMN_NAME geometry_column,ku.column_name pk_column_name";
                    sql += " from INFORMATION_SCHEMA.COLUMNS col";
                    sql += " left join INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc on col.table_schema=tc.table_schema and col.table_name=tc.table_name";
                    sql += " INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS KU ON TC.CONSTRAINT_NAME = KU.CONSTRAINT_NAME";
                    sql += " where col.DATA_TYPE='geometry'";
                    sql += " and CONSTRAINT_TYPE = 'PRIMARY KEY'";
                    sql += " union";
                    sql += " select distinct col.TABLE_SCHEMA,col.TABLE_NAME,col.COLUMN_NAME geometry_column,ku.column_name pk_column_name";
                    sql += " from INFORMATION_SCHEMA.COLUMNS col";
                    sql += " inner join INFORMATION_SCHEMA.VIEW_COLUMN_USAGE vc on col.TABLE_SCHEMA=vc.VIEW_SCHEMA and col.TABLE_NAME=vc.VIEW_NAME";
                    sql += " inner join INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc on vc.table_schema=tc.table_schema and vc.table_name=tc.table_name ";
                    sql += " inner JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS KU ON TC.CONSTRAINT_NAME = KU.CONSTRAINT_NAME ";
                    sql += " inner JOIN INFORMATION_SCHEMA.COLUMNS col1 on col1.TABLE_SCHEMA=vc.VIEW_SCHEMA and col1.TABLE_NAME=vc.VIEW_NAME and col1.COLUMN_NAME=KU.COLUMN_NAME";
                    sql += " where col.DATA_TYPE='geometry' ";
                    // Only rows whose table name and geometry column match an entry in
                    // geometry_columns survive; this join does not compare schemas.
                    sql += " and CONSTRAINT_TYPE = 'PRIMARY KEY')x join geometry_columns g on x.table_name = g.TABLE_NAME and x.geometry_column = g.geometry_column";
                    sql += " ORDER BY g.table_name,pk_COLUMN_NAME";
                    cmd.CommandText = sql;

                using (IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // These reads overwrite this instance's _schema, table_name and _SRID, so
                        // after the loop they hold the last row's values rather than what this
                        // object described before.
                        _schema = dr.GetString(dr.GetOrdinal("table_schema"));
                        //esta sera a tabela que vai aparecer na lista de camadas.
                        table_name = dr.GetString(dr.GetOrdinal("table_name"));
                        string geom = dr.GetString(dr.GetOrdinal("geometry_column"));
                        string pk = dr.GetString(dr.GetOrdinal("pk_column_name"));
                        // The column is selected as SRID and looked up as srid;
                        // SqlDataReader.GetOrdinal falls back to a case-insensitive match, so the
                        // lookup finds it.
                        _SRID = dr.GetInt32(dr.GetOrdinal("srid"));
                        // Each match becomes a separate object sharing this connection string; for
                        // example the row dbo, Roads, Shape, Id, 4326 gives a layer whose Caminho
                        // is dbo.Roads.Shape.
                        VSSqlServerLayerInfo li = new VSSqlServerLayerInfo(_SRID,_schema, table_name, _dbConStr, geom, pk);
                        result.Add(li);
                    }
                }
            }
            }
            if (result.Count == 0)
                return null;
            return result;
        }
        public string TableSchema
        {
            get { return _schema; }
        }
        /// <summary>
        /// Returns the layer name, which Listar fills from table_name.
        /// </summary>
        public string TableName
        {
            get { return _LayerName ; }
        }
        public string PkColumnName
        {
            get { return _oidColumn; }
        }
        public string GeometryColumnName
        {
            get { return _geomColumn; }
        }

        public int SRID
        {
            get { return _SRID; }
        }

        public string Caminho
        {
            // Joins schema, table and geometry column with dots; an instance without a schema
            // gives a leading dot, as in .Roads.Shape.
            get { return TableSchema+"." + TableName + "." + GeometryColumnName ; }
        }

        #endregion
    }
}
