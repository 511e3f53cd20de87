/*
 * Reads PostGIS and MySQL tables through the layer classes: listing spatial tables, opening
 * providers, querying by box, filter, ID and where clause, and editing through DBProvider.
 * Servidor.Teste runs each body against the server of the given kind, whose pontos table holds a,
 * b and c at (10,10), (20,20) and (30,30) with valores 1 to 3. Several assertions open a second
 * provider from the same layer info, so a value must come from the database rather than from the
 * first provider's state.
 */
using System.Collections.Generic;
using System.Linq;
using OSGeo.OGR;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.LayerFactory;
using RenleVan.Core.Layers.VSDB;
using SharpMap.Data;
using SharpMap.Geometries;
using Xunit;

namespace RenleVan.Tests.Db
{
    /// <summary>
    /// PostGIS and MySQL tables as layers, against the servers .ci/run starts (a server that can't be reached fails).
    /// </summary>
    public class DbTests
    {
        /// <summary>
        /// The listing takes one string: the server type and the connection string joined by a
        /// colon.
        /// </summary>
        static List<IVSLayerInfo2> Listar(Servidor s)
        {
            return VSDBFactory.Listar(s.Tipo + ":" + s.ConStr);
        }

        [Theory, InlineData("PostGIS"), InlineData("MySQL")]
        public void TablesAreListedAndReadAsLayers(string nome)
        {
            Servidor.Teste(nome, s =>
            {
                if (nome == "PostGIS")   // a unique key beside the primary key, and a table in a coordinate system not in SRID.csv
                    Servidor.Exec(new Npgsql.NpgsqlConnection(s.ConStr), "alter table pontos add unique (nome)",
                        "create table utm (gid serial primary key, geom geometry(Point, 25829))");
                // utm is left out so both server kinds give the same list.
                List<IVSLayerInfo2> infos = Listar(s).Where(i => i.TableName != "utm").ToList();
                // Each table reports gid as key, geom as geometry and SRID 3763, and linhas
                // precedes pontos, which fixes infos[0] and infos[1] below.
                Assert.Equal("linhas.gid.geom.3763 pontos.gid.geom.3763",
                    string.Join(" ", infos.Select(i => i.TableName + "." + i.PkColumnName + "." + i.GeometryColumnName + "." + i.SRID)));

                IVSProvider linhas = infos[0].CreateDataSource();
                linhas.Open();
                Assert.Equal(wkbGeometryType.wkbLineString, linhas.TipoGeometria);   // empty: the type comes from geometry_columns

                // as the program adds it: its legend reads the type from the rows before anything opens the provider
                IVSVectorLayer camada = LayerFactory.CreateVSVectorLayer("pontos", null);
                // Iniciar with false, and the coordinate system is read through the layer's
                // provider without calling Open on it first.
                camada.Iniciar(infos[1], false);
                Assert.Equal("ETRS89 / Portugal TM06", camada.DataSourceVS.CoordinateSystem.Name);

                IVSProvider p = infos[1].CreateDataSource();
                p.Open();
                Assert.Equal(wkbGeometryType.wkbPoint, p.TipoGeometria);
                Assert.Equal("ETRS89 / Portugal TM06", p.CoordinateSystem.Name);
                // The extents are the bounding box of the three points.
                Assert.Equal(new BoundingBox(10, 10, 30, 30), p.GetExtents());

                // The box from 5,5 to 25,25 covers a and b but not c at 30,30.
                BoundingBox caixa = new BoundingBox(5, 5, 25, 25);
                FeatureDataSet ds = new FeatureDataSet();
                p.ExecuteIntersectionQuery(caixa, ds);
                Assert.Equal("a=1@10,10;b=2@20,20", Servidor.Texto(ds.Tables[0]));
                // The ID query agrees with the feature query on the same box.
                Assert.Equal(2, p.GetObjectIDsInView(caixa).Count);
                // Only b lies in the box from 19,19 to 21,21; its ID is resolved to a geometry by
                // a fresh provider.
                Assert.Equal(new Point(20, 20), infos[1].CreateDataSource().GetGeometryByID(p.GetObjectIDsInView(new BoundingBox(19, 19, 21, 21)).Single()));

                // ExecuteSelect takes a where clause and an order suffix; valor = 3 picks only c.
                FeatureDataTable c = p.ExecuteSelect("valor = 3", "").Tables[0];
                Assert.Equal("c=3@30,30", Servidor.Texto(c));
                Assert.Equal(new Point(30, 30), infos[1].CreateDataSource().GetFeature(c[0].OID).Geometry);
                if (nome == "PostGIS")   // as the export's destination dialog makes it, without the SRID
                    Assert.Equal("ETRS89 / UTM zone 29N", new VSPostGISLayerInfo("utm", s.ConStr, "geom", "gid").CreateDataSource().CoordinateSystem.Name);
            });
        }

        [Theory, InlineData("PostGIS"), InlineData("MySQL")]
        public void QueriesReadEditsFromTheCacheOnce(string nome)
        {
            Servidor.Teste(nome, s =>
            {
                // Index 1 is pontos, by the listing order checked in the previous test; the cast
                // gives access to the Fast and ODS streaming methods.
                DBProvider p = (DBProvider)Listar(s)[1].CreateDataSource();
                FeatureDataTable t = p.GetNewTable();
                // Rows come from GetNewTable, so they carry every table column even when a query
                // reads fewer.
                FeatureDataRow a = t.NewRow(), c = t.NewRow();
                // two streamed queries of other columns, each row read from the table
                Assert.True(p.FastExecuteIntersectionQuery(null, "valor = 3", "", null) && p.FastRead(c) && p.FastCloseQuery());
                // Only gid and nome are read for a, so its valor prints empty while its geometry
                // is still filled.
                Assert.True(p.FastExecuteIntersectionQuery("gid, nome", "valor = 1", "", null) && p.FastRead(a) && p.FastCloseQuery());
                t.AddRow(a);
                t.AddRow(c);
                Assert.Equal("a=@10,10;c=3@30,30", Servidor.Texto(t));

                // The second filter replaces the first instead of adding to it, leaving only c.
                p.SetFeatureIDFilter(new List<int> { (int)a.OID });
                p.SetFeatureIDFilter(new List<int> { (int)c.OID });
                Assert.Equal("c=3@30,30", Servidor.Texto(p.ExecuteSelect("", "").Tables[0]));
                p.SetFeatureIDFilter(new List<int>());   // no filter
                // Ordering by nome gives r[0] = a, r[1] = b and r[2] = c.
                FeatureDataRow[] r = p.ExecuteSelect("", "order by nome").Tables[0].Rows.Cast<FeatureDataRow>().ToArray();

                // a moved and changed, b deleted, d inserted without a geometry yet
                p.Update(r[0].OID, new Point(12, 12), new object[] { r[0][0], "a", 10 });
                p.Delete(r[1].OID);
                // The key is left null and the geometry is null.
                p.Insert(null, new object[] { null, "d", 4 });
                BoundingBox caixa = new BoundingBox(5, 5, 35, 35);
                FeatureDataSet ds = new FeatureDataSet();
                p.ExecuteIntersectionQuery(caixa, ds);
                // b is gone, and d, having no geometry, is not returned by the box query.
                Assert.Equal("a=10@12,12;c=3@30,30", Servidor.Texto(ds.Tables[0]));
                t.Clear();
                byte[] wkb;
                // The ODS path fills attributes into the row and hands the geometry out as WKB for
                // the caller to parse; the loop ends when ODSRead returns false, and the same text
                // shows this path sees the edits too.
                Assert.True(p.ODSExecuteIntersectionQuery(null, null, "", caixa));
                for (FeatureDataRow l = t.NewRow(); p.ODSRead(l, out wkb); l = t.NewRow())
                {
                    l.Geometry = SharpMap.Converters.WellKnownBinary.GeometryFromWKB.Parse(wkb);
                    t.AddRow(l);
                }
                p.ODSCloseQuery();
                Assert.Equal("a=10@12,12;c=3@30,30", Servidor.Texto(t));
            });
        }

        [Fact]
        public void CorexPostGISProviderReadsTheTable()
        {
            Servidor.Teste("PostGIS", s =>
            {
                // one connection in the pool: each query needs the last one's back
                var p = new RenleVan.Corex.Layers.VSPostGISProvider(s.ConStr + ";Maximum Pool Size=1;Timeout=3", "pontos", "geom", "gid", null);
                p.Open();
                FeatureDataSet ds = new FeatureDataSet();
                // A line from 5,5 to 25,25 passes through a and b but stops short of c.
                p.ExecuteIntersectionQuery(new LineString(new[] { new Point(5, 5), new Point(25, 25) }), ds);
                Assert.Equal("a=1@10,10;b=2@20,20", Servidor.Texto(ds.Tables[0]));
                // ID 3 is c at 30,30.
                Assert.Equal(new Point(30, 30), p.GetGeometryByID(3));
                // As with DBProvider, the second filter replaces the first.
                p.SetFeatureIDFilter(new List<int> { 1 });
                p.SetFeatureIDFilter(new List<int> { 3 });
                Assert.Equal("c=3@30,30", Servidor.Texto(p.ExecuteSelect("", "").Tables[0]));
            });
        }
    }
}
