/*
 * Adapts DBProvider to PostgreSQL with PostGIS. getCon opens Npgsql connections, and the overrides
 * supply the SQL fragments: the WKB geometry select, the bounding-box filter, the envelope query
 * and the geometry_columns lookups. The SRID taken from the layer info decides whether geometries
 * and boxes carry an explicit SRID. GravaAlteracoesEmCache reads the column type from
 * geometry_columns before saving, so that MULTI* columns get multi().
 */
using System;
using System.Data;
using RenleVan.Base;
using Npgsql;
using SharpMap.Geometries;
using SharpMap.Data;

namespace RenleVan.Core.Layers
{
    public class VSPostGISProvider : DBProvider
    {
        public VSPostGISProvider()
        {
        }

        public VSPostGISProvider(string connectionString, string tableName, string geometryColumnName, string identifierColumnName, IVSLayerInfo layerInfo)
            : base(connectionString, tableName, geometryColumnName, identifierColumnName, layerInfo)
        {
        }

        public override string INTTYPE
        {
            // int4 is the PostgreSQL name of the 32-bit integer type.
            get { return "int4"; }
        }

        /// <summary>
        /// A MULTI* column (its type in geometry_columns) takes each geometry through multi(), as
        /// ExportadorPostGIS writes them.
        /// </summary>
        public override bool GravaAlteracoesEmCache()
        {
            // Example: SRID 4326 gives GeomFromWKB({0}, 4326), and SRID 0 gives GeomFromWKB({0});
            // the {0} placeholder is left for the overload called at the end.
            string geom = SRID > 0 ? "GeomFromWKB({0}, " + SRID + ")" : "GeomFromWKB({0})";
            using (IDbConnection con = getCon())
            using (IDbCommand cmd = con.CreateCommand())
            {
                // Only the first matching geometry_columns row is read, and its column 1 is the
                // type; with no row, the expression stays as built above. Example: MULTIPOLYGON
                // turns it into multi(GeomFromWKB({0}, 4326)).
                cmd.CommandText = GetOpenSQL_1();
                using (IDataReader dr = cmd.ExecuteReader())
                    if (dr.Read() && dr.GetString(1).StartsWith("MULTI"))
                        geom = "multi(" + geom + ")";
            }
            return GravaAlteracoesEmCache(geom);
        }

        public override IDbConnection getCon()
        {
            // The connection is returned already open, and the caller owns it and must dispose it.
            NpgsqlConnection con = new NpgsqlConnection(ConnectionString);
            con.Open();
            return con;
        }

        protected override string GetGeomAsBinaryExpression()
        {
            return "AsBinary(" + GeometryColumn + ") as vs_wkb_geom";
        }

        protected override string GetIntersectGeomExpression(SharpMap.Geometries.Geometry geom)
        {
            // Only the bounding box is used, so this matches features whose boxes overlap the
            // geometry's box, not only features that truly intersect it.
            return GetBoxFilterStr(geom.GetBoundingBox());
        }

        
        protected override string GetBoxFilterStr(SharpMap.Geometries.BoundingBox bbox)
        {
            // Example: box (1,2)-(3,4) with SRID 4326 and column geom yields geom &&
            // SetSRID(box2d('BOX3D(1 2,3 4)'::box3d),4326). The en-US format keeps decimals
            // written with a point, so they cannot clash with the comma between the corners.
            string format = "box2d('BOX3D({0} {1},{2} {3})'::box3d)";
            string res = string.Format(format, bbox.Min.X.ToString(SharpMap.Map.numberFormat_EnUS),
                bbox.Min.Y.ToString(SharpMap.Map.numberFormat_EnUS),
                bbox.Max.X.ToString(SharpMap.Map.numberFormat_EnUS),
                bbox.Max.Y.ToString(SharpMap.Map.numberFormat_EnUS));

            if (SRID > 0)
            {
                res = string.Format(SharpMap.Map.numberFormat_EnUS, "SetSRID({0},{1})", res, SRID);
            }

            return GeometryColumn + " && " + res;
        }

        protected override string GetEnvelopeExpression()
        {
            return "select astext(envelope(" + GeometryColumn + ")) FROM " + Table + " g ";
        }

        protected override void AdicionaParametro(IDbCommand cmd1, FeatureDataRow row, DataColumn cc)
        {
            // cmd1 must be an NpgsqlCommand, or the as-cast yields null and the first AddWithValue
            // throws. Parameter names are @ plus the column name, so the SQL placeholders must use
            // the same names.
            NpgsqlCommand cmd = cmd1 as NpgsqlCommand;
            System.Type t = cc.DataType;
            string nome = "@" + cc.ColumnName;
            if (row.IsNull(cc)) { cmd.Parameters.AddWithValue(nome, DBNull.Value); return; }
            // The typed casts hand AddWithValue a value of the column's CLR type, from which
            // Npgsql infers the database type; any other type is passed as a plain object.
            if (t.Equals(typeof(int))) { cmd.Parameters.AddWithValue(nome, (int)row[cc]); return; }
            if (t.Equals(typeof(long))) { cmd.Parameters.AddWithValue(nome, (long)row[cc]); return; }
            if (t.Equals(typeof(short))) { cmd.Parameters.AddWithValue(nome, (short)row[cc]); return; }
            if (t.Equals(typeof(double))) { cmd.Parameters.AddWithValue(nome, (double)row[cc]); return; }
            if (t.Equals(typeof(DateTime))) { cmd.Parameters.AddWithValue(nome, (DateTime)row[cc]); return; }
            if (t.Equals(typeof(string))) { cmd.Parameters.AddWithValue(nome, (string)row[cc]); return; }
            cmd.Parameters.AddWithValue(nome, row[cc]);
        }

        public override string GetOpenSQL_1()
        {
            // Column 1 of this result is the geometry type that GravaAlteracoesEmCache reads; the
            // match is on table and geometry column names only, not on schema.
            return "select SRID,type from geometry_columns g where f_table_name='" + EscapeLiteral(Table) + "' and f_geometry_column='" + EscapeLiteral(GeometryColumn) + "'";
        }

        public override string GetOpenSQL_2()
        {
            return "select SRID from geometry_columns g where f_table_name='" + EscapeLiteral(Table) + "' and f_geometry_column='" + EscapeLiteral(GeometryColumn) + "'";
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles each single quote so the name can sit inside a quoted SQL literal; null
            // becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

    }

}
