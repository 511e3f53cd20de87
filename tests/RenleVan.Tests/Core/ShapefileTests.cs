/*
 * Tests the shapefile provider end to end on small files made by the CoreTest helpers. Squares,
 * for instance, gives three 10-unit squares, f0 to f2, spanning x 0 to 50. Covered are opening,
 * box queries through the .sidx spatial index, releasing file handles, attribute filters, the fast
 * sequential read path, unsaved edits held in the cache, export to a new shapefile, and rendering.
 * Query runs an intersection query and returns its first table. Names sorts the NOME column so
 * that assertions ignore read order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OSGeo.OGR;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;
using SharpMap.Data;
using SharpMap.Geometries;
using SharpMap.Layers;
using Xunit;
using Geometry = SharpMap.Geometries.Geometry;

namespace RenleVan.Tests.Core
{
    public class ShapefileTests : CoreTest
    {
        static FeatureDataTable Query(IVSProvider p, BoundingBox box)
        {
            FeatureDataSet ds = new FeatureDataSet();
            p.ExecuteIntersectionQuery(box, ds);
            // ExecuteIntersectionQuery fills the dataset, and its first table holds the rows found
            // in the box.
            return ds.Tables[0];
        }

        static Geometry Wkt(string wkt)
        {
            return SharpMap.Converters.WellKnownText.GeometryFromWKT.Parse(wkt);
        }

        static string[] Names(FeatureDataTable t)
        {
            // Sorted so the comparison does not depend on the order in which the provider returns
            // rows.
            return t.Rows.Cast<FeatureDataRow>().Select(r => (string)r["NOME"]).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ShapefilesOfPointsLinesAndPolygonsOpenWithGeometriesAndAttributes()
        {
            IVSVectorLayer pts = Open(Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(1 2)", "POINT(3 4)"));
            IVSVectorLayer lns = Open(Shapefile(Dir, "linhas", wkbGeometryType.wkbLineString, "LINESTRING(0 0,5 5,10 0)"));
            IVSVectorLayer pol = Open(Squares(Dir));

            Assert.Equal("pontos", pts.LayerName);
            Assert.Equal(wkbGeometryType.wkbPoint, pts.DataSourceVS.TipoGeometria);
            // A line shapefile reports MultiLineString, while point and polygon files keep their
            // single types.
            Assert.Equal(wkbGeometryType.wkbMultiLineString, lns.DataSourceVS.TipoGeometria);
            Assert.Equal(wkbGeometryType.wkbPolygon, pol.DataSourceVS.TipoGeometria);
            Assert.Equal(2, Count(pts.DataSourceVS));

            FeatureDataRow p = pts.DataSourceVS.GetFeature(1);
            Assert.Equal(new SharpMap.Geometries.Point(3, 4), p.Geometry);
            Assert.Equal("f1", p["NOME"]);
            Assert.Equal(10, p["POP"]);
            // Attributes come back typed: string, integer and DateTime.
            Assert.Equal(new DateTime(2020, 1, 2), p["DATA"]);

            FeatureDataRow l = Query(lns.DataSourceVS, lns.Envelope)[0];
            Assert.Equal(3, ((LineString)l.Geometry).Vertices.Count);
            FeatureDataTable polys = Query(pol.DataSourceVS, pol.Envelope);
            Assert.Equal(3, polys.Count);
            // The third square is 10 by 10, so its area is 100, checked to six decimals.
            Assert.Equal(100, ((Polygon)polys[2].Geometry).Area, 6);
            Assert.Equal(new BoundingBox(0, 0, 50, 10), pol.Envelope);
        }

        [Fact]
        public void BoxQueryGoesThroughTheSpatialIndexFile()
        {
            string shp = Squares(Dir);
            IVSProvider p = Open(shp).DataSourceVS;

            // A box from x 25 to 45 touches f1 (20..30) and f2 (40..50) but not f0.
            Assert.Equal(new[] { "f1", "f2" }, Names(Query(p, new BoundingBox(25, 5, 45, 6))));
            Assert.Equal(new long[] { 1 }, p.GetObjectIDsInView(new BoundingBox(22, 2, 23, 3)).ToArray());
            // The first query wrote the index beside the shapefile, as name.shp.sidx.
            Assert.True(File.Exists(shp + ".sidx"));

            // On reopen the index is read from the .sidx: one written for other data shows through.
            string outro = Shapefile(Dir, "outro", wkbGeometryType.wkbPoint, "POINT(100 200)", "POINT(300 400)");
            Open(outro).DataSource.Close();
            // The squares' index is overwritten with one built for two points at (100,200) and
            // (300,400).
            File.Copy(outro + ".sidx", shp + ".sidx", true);
            // The extents now come from the copied index, which shows that on reopen the provider
            // reads the existing .sidx instead of rebuilding it.
            Assert.Equal(new BoundingBox(100, 200, 300, 400), Open(shp).DataSource.GetExtents());
        }

        [Fact]
        public void BoxQueryFindsTheRightFeaturesAfterARecordWithoutGeometry()
        {
            // The middle record has no geometry, so record numbers and index entries must stay
            // aligned past it: f2 must still be the feature at (5,5).
            string shp = Shapefile(Dir, "buracos", wkbGeometryType.wkbPoint, "POINT(1 1)", null, "POINT(5 5)");
            IVSProvider p = Open(shp).DataSourceVS;

            Assert.Equal(new[] { "f2" }, Names(Query(p, new BoundingBox(4, 4, 6, 6))));
            // The record without a shape, f1, is not returned even by a box covering every point.
            Assert.Equal(new[] { "f0", "f2" }, Names(Query(p, new BoundingBox(0, 0, 6, 6))));

            // an index written before the file lost that geometry elsewhere still lists the record
            string antes = Shapefile(NewDir(Path.Combine(Dir, "antes")), "buracos", wkbGeometryType.wkbPoint, "POINT(1 1)", "POINT(3 3)", "POINT(5 5)");
            Open(antes).DataSource.Close();
            // This index still has an entry at (3,3) for the second record; the query over it
            // still returns only f0 and f2.
            File.Copy(antes + ".sidx", shp + ".sidx", true);
            Assert.Equal(new[] { "f0", "f2" }, Names(Query(Open(shp).DataSourceVS, new BoundingBox(0, 0, 6, 6))));
        }

        [Fact]
        public void ListingOrClosingAShapefileLeavesItsFilesFree()
        {
            string shp = Squares(Dir);

            // as the explorer lists the folder, then a layer opened and closed
            new VSShapeFileLayerInfo(shp).GetExplorerItem(null);
            Open(shp).DataSource.Close();

            foreach (string ext in new[] { ".shp", ".shx", ".dbf" })
                File.Open(Path.ChangeExtension(shp, ext), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        }

        [Fact]
        public void FilterExpressionLimitsReadsAndSelects()
        {
            IVSVectorLayer layer = Open(Squares(Dir));
            IVSProvider p = layer.DataSourceVS;

            string[] filtrados = Run(() =>
            {
                // Setting Filtro restricts what the provider reads, so a box query over the whole
                // envelope returns only f1.
                layer.Filtro = "[POP] > 0 AND [NOME] <> 'f2'";
                return Names(Query(p, layer.Envelope));
            });
            Assert.Equal(new[] { "f1" }, filtrados);

            string[] seleccionados = Run(() =>
            {
                // The layer filter is cleared so that only the select's own where clause applies;
                // the third select also runs with it empty.
                layer.Filtro = "";
                return Names(p.ExecuteSelect("[POP] >= 20 OR [NOME] = 'f0'", "").Tables[0]);
            });
            Assert.Equal(new[] { "f0", "f2" }, seleccionados);
            Assert.Equal(new[] { "f2" }, Run(() => Names(p.ExecuteSelect("[NOME] LIKE '%2'", "").Tables[0])));
        }

        [Fact]
        public void FastQueryServesEachFeatureOnceAndKeepsToItsWhereClause()
        {
            IVSVectorLayer layer = Open(Squares(Dir));
            VSShapeFileProvider3 p = (VSShapeFileProvider3)layer.DataSourceVS;
            // Loading feature 0 places it in the cache, which the fast query serves first.
            p.GetFeature(0);

            // the first pass serves what is cached (f0), the second reads the rest from the file
            Func<string, string[]> fast = where =>
            {
                // A pass follows a fixed order. FastExecuteIntersectionQuery opens it, then
                // FastRead refills the one reused row until it returns false. FastCloseQuery must
                // end the pass before the next one opens.
                Assert.True(p.FastExecuteIntersectionQuery(null, where, "", layer.Envelope));
                FeatureDataRow dr = p.GetNewTable().NewRow();
                List<string> nomes = new List<string>();
                while (p.FastRead(dr))
                    nomes.Add((string)dr["NOME"]);
                p.FastCloseQuery();
                return nomes.ToArray();
            };
            // The cached f0 comes first, then f1 and f2 from the file, each only once even though
            // f0 is also on disk.
            Assert.Equal(new[] { "f0", "f1", "f2" }, fast(""));
            // The where clause also drops the cached f0, so the cache path applies the same filter
            // as the file path.
            Assert.Equal(new[] { "f1", "f2" }, Run(() => fast("[POP] > 0")));
        }

        [Fact]
        public void EditsShowInReadsBeforeTheyAreSaved()
        {
            // Saving (GravaAlteracoesEmCache) goes through the program: EdicaoTests stops editing with "yes".
            IVSEditavel p = (IVSEditavel)Open(Squares(Dir)).DataSourceVS;
            // Editing mode is switched on before any change. With LimitarCache off, the cache
            // keeps every item taken in.
            p.EmEdicao = true;
            p.LimitarCache = false;

            // as the edit engine does: a feature is taken into the cache (GetCacheItem) before it is changed
            FeatureCacheItem novo = p.Insert(Wkt("POLYGON((60 0,60 10,70 10,70 0,60 0))"), new object[] { "novo", 99, DBNull.Value });
            // GetCacheItem loads feature 1 into the cache and returns it before Update changes it.
            Assert.Equal(1, p.GetCacheItem(1).OID);
            Assert.True(p.Update(1, Wkt("POLYGON((0 20,0 30,10 30,10 20,0 20))"), new object[] { "f1b", 11, DBNull.Value }));
            p.GetCacheItem(2);
            Assert.True(p.Delete(2));

            // The first inserted feature gets OID -1, apart from the file's record numbers, which
            // start at 0.
            Assert.Equal(-1, novo.OID);
            // An unfiltered select sees the inserted and updated rows but not the deleted f2,
            // although nothing has been written to the file.
            Assert.Equal(new[] { "f0", "f1b", "novo" }, Names(p.ExecuteSelect("", "").Tables[0]));
            Assert.Equal(new[] { "f0", "novo" }, Names(Query(p, new BoundingBox(0, 0, 70, 10))));
            // f1b is found at its new place, x 0..10 and y 20..30, and no longer in the row at y
            // 0..10.
            Assert.Equal(new[] { "f1b" }, Names(Query(p, new BoundingBox(5, 25, 6, 26))));
            // A deleted feature reads as null.
            Assert.Null(p.GetFeature(2));
        }

        [Fact]
        public void LayerExportsToANewShapefile()
        {
            IVSVectorLayer origem = Open(Squares(Dir));
            string destino = Path.Combine(NewDir(Path.Combine(Dir, "copia")), "copia.shp");

            // as cmdExportarLayer and its wizard steps fill it
            DadosExportacao dados = new DadosExportacao(null);
            dados.LyrOrigem = origem;
            dados.Exportador = new ExportadorSHP();
            dados.LyrInfoDestino = new VSShapeFileLayerInfo(destino);
            // Code 3763 is the system SourcesTests checks as ETRS89 / Portugal TM06, and the copy
            // is expected to carry it.
            dados.Projeccao = RenleVan.Core.SRID.SRID.GetCoordinateSystem(3763).WKT;
            dados.Progress = new ProgressBar();
            // Executa returns true when the export completes.
            Assert.True(Run(() => dados.Executa()));

            IVSProvider copia = new VSShapeFileLayerInfo(destino).CreateDataSource();
            copia.Open();
            FeatureDataTable t = Query(copia, copia.GetExtents());
            Assert.Equal(new[] { "f0", "f1", "f2" }, Names(t));
            FeatureDataRow r = t.Rows.Cast<FeatureDataRow>().Single(x => (string)x["NOME"] == "f2");
            Assert.Equal(20, r["POP"]);
            Assert.Equal(new BoundingBox(40, 0, 50, 10), r.Geometry.GetBoundingBox());
            // dates come back as text (only string, int and double keep their type)
            Assert.Equal(new DateTime(2020, 1, 3), Convert.ToDateTime(r["DATA"]));
            // The copy's coordinate system, read back from the new files, has a name containing
            // Portugal_TM06.
            Assert.Contains("Portugal_TM06", copia.CoordinateSystem.Name);

            // without a progress bar, nor the program's status bar, it exports all the same
            dados.Progress = null;
            // A fresh folder, so that the second export does not meet the first copy.
            dados.LyrInfoDestino = new VSShapeFileLayerInfo(Path.Combine(NewDir(Path.Combine(Dir, "sem_barra")), "copia.shp"));
            Assert.True(Run(() => dados.Executa()));
        }

        [Fact]
        public void MapOfALayerRendersItsFeatures()
        {
            IVSVectorLayer layer = Open(Squares(Dir));
            LayerCollection layers = new LayerCollection();
            layers.Add(layer);

            // 120 by 60 pixels over a 60 by 30 box gives two pixels per map unit.
            Bitmap bmp = new VSMapRenderer().RenderLayers(layers, new Size(120, 60), new BoundingBox(-5, -10, 55, 20), Color.White);

            // two pixels per map unit, y downwards from 20
            Func<int, int, Color> pixel = (x, y) => bmp.GetPixel((x + 5) * 2, (20 - y) * 2);
            Assert.NotEqual(Color.White.ToArgb(), pixel(5, 5).ToArgb());
            Assert.NotEqual(Color.White.ToArgb(), pixel(45, 5).ToArgb());
            // x 15 lies in the gap between f0 and f1, and y 15 lies above every square, so both
            // pixels stay background white.
            Assert.Equal(Color.White.ToArgb(), pixel(15, 5).ToArgb());
            Assert.Equal(Color.White.ToArgb(), pixel(25, 15).ToArgb());
        }
    }
}
