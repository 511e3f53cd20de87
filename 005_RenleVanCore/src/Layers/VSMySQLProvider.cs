/*
 * Supplies the MySQL-specific SQL fragments, the connection and the command parameters that
 * DBProvider needs to read, filter and save features of one table. Geometries are read as WKB
 * under the alias vs_wkb_geom and written back through GeomFromWKB. Spatial filters are built as
 * MySQL spatial function calls around WKT text.
 */
using System;
using SharpMap.Layers;
using SharpMap.Data.Providers;
using SharpMap.Geometries;
using GeoAPI.Geometries;

using System.Data;
using SharpMap.Data;


using MySql.Data.MySqlClient;
namespace RenleVan.Core.Layers
{
    public class VSMySQLProvider : DBProvider
    {
        public VSMySQLProvider()
        { }
        public VSMySQLProvider(string connectionString, string tableName, string geometryColumnName, string identifierColumnName, IVSLayerInfo layerInfo)
            : base(connectionString, tableName, geometryColumnName, identifierColumnName, layerInfo)
        {
        }





        public override bool GravaAlteracoesEmCache()
        {
            // For SRID 4326 the template is "GeomFromWKB({0}, 4326)", and for SRID 0 or less it is
            // "GeomFromWKB({0})". The {0} placeholder is left for the overload that receives the
            // template.
            return GravaAlteracoesEmCache(SRID > 0 ? "GeomFromWKB({0}, " + SRID + ")" : "GeomFromWKB({0})");
        }

        public override IDbConnection getCon()
        {
            // The connection is returned already open, so the caller owns it and must dispose it.
            MySqlConnection con = new MySqlConnection(ConnectionString);
            con.Open();
            return con;
        }
        protected override string GetGeomAsBinaryExpression()
        {
            return " AsBinary(" + GeometryColumn + ") as vs_wkb_geom ";
        }


        protected override string GetIntersectGeomExpression(SharpMap.Geometries.Geometry geom)
        {
            // The geometry is written as WKT inside a GeomFromText literal, together with the
            // provider's SRID.
            return "ST_Intersects(" + GeometryColumn + ", GeomFromText('" +
                geom.AsText() + "', " + this.SRID + "))";
        }

        protected override string GetEnvelopeExpression()
        {
            // This returns one envelope row per feature, as WKT, from the table under the alias g.
            return "select astext(envelope(" + GeometryColumn + ")) FROM " + Table + " g ";
        }

        protected override string GetBoxFilterStr(SharpMap.Geometries.BoundingBox bbox)
        {
            // The ring lists five points and ends where it starts: (minX minY), (maxX minY), (maxX
            // maxY), (minX maxY), (minX minY). A box from (0,0) to (10,5) gives "Polygon((0 0, 10
            // 0, 10 5, 0 5,0 0))". Coordinates use the en-US number format, so decimals always use
            // a point.
            string whereClause1 = "MBRIntersects(" + this.GeometryColumn + ",GeomFromText('Polygon(({0} {1}, {2} {1}, {2} {3}, {0} {3},{0} {1}))'))";

            return string.Format(whereClause1, bbox.Min.X.ToString(SharpMap.Map.numberFormat_EnUS),
                   bbox.Min.Y.ToString(SharpMap.Map.numberFormat_EnUS),
                   bbox.Max.X.ToString(SharpMap.Map.numberFormat_EnUS),
                   bbox.Max.Y.ToString(SharpMap.Map.numberFormat_EnUS));
        }

        protected override void AdicionaParametro(IDbCommand cmd, SharpMap.Data.FeatureDataRow row, DataColumn cc)
        {

            MySqlCommand mySqlCmd = cmd as MySqlCommand;
            if (mySqlCmd != null)
            {
                Type type = cc.DataType;
                // Each parameter is named "@" plus the column name, so the SQL must use the same
                // names.
                string name = "@" + cc.ColumnName;
                    if (row.IsNull(cc))
                {
                    mySqlCmd.Parameters.AddWithValue(name, DBNull.Value);
                    return;
                }
                // Each cast unboxes the value as the column's declared DataType. Types not listed
                // below are passed through as plain objects.
                if (type.Equals(typeof(int)))
                {
                    mySqlCmd.Parameters.AddWithValue(name, (int)row[cc]);
                    return;
                }
                if (type.Equals(typeof(Int64)))
                {
                    mySqlCmd.Parameters.AddWithValue(name, (long)row[cc]);
                    return;
                }
                if (type.Equals(typeof(Int16)))
                {
                    mySqlCmd.Parameters.AddWithValue(name, (short)row[cc]);
                    return;
                }
                if (type.Equals(typeof(double)))
                {
                    mySqlCmd.Parameters.AddWithValue(name, (double)row[cc]);
                    return;
                }
                if (type.Equals(typeof(DateTime)))
                {
                    mySqlCmd.Parameters.AddWithValue(name, (DateTime)row[cc]);
                    return;
                }
                if (type.Equals(typeof(string)))
                {
                    mySqlCmd.Parameters.AddWithValue(name, (string)row[cc]);
                    return;
                }


                mySqlCmd.Parameters.AddWithValue(name, row[cc]);
                return;
            }

            // This is reached only when the command is not a MySqlCommand.
            throw new Exception("Não é possivel adicionar parametros a este comando");
        }



        #region DBProvider

        public override string GetOpenSQL_1()
        {
            return "select SRID,GEOMETRY_TYPE from geometry_columns g where table_name='" + EscapeLiteral(Table)
                     + "' and geometry_column='" +  EscapeLiteral(GeometryColumn) + "'";
        }

        public override string GetOpenSQL_2()
        {
            return "select SRID from geometry_columns g where table_name='" + EscapeLiteral(Table) + "' and geometry_column='" +  EscapeLiteral(GeometryColumn) + "'";
        }

        private static string EscapeLiteral(string value)
        {
            // Null is returned unchanged, so concatenating it adds nothing to the SQL. Backslashes
            // are doubled first and then quotes, so "O'Neil" becomes "O''Neil".
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion
    }
}
