/*
 * Covers the sources a map can hold besides shapefiles. These are a DXF drawing split into point,
 * line, polygon and text layers, and an OpenFileGDB geodatabase read through OGR. Also covered are
 * a catalog layer driven by a tile index, a GeoTIFF raster, and coordinate-system lookup by SRID
 * code and proj4. Last is the round trip of layers through the project XML. Tests that need the
 * running program go through App.AppTest.Programa, which hands over the application and a map
 * form, and call Espera before asserting on anything drawn. Save turns what a writer callback
 * emits into an XML element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using OSGeo.OGR;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.CAD;
using RenleVan.Core.Layers.LayerFactory;
using RenleVan.Core.Layers.LayerInfoFactory;
using RenleVan.Core.proj4;
using SharpMap.CoordinateSystems;
using SharpMap.Data;
using SharpMap.Geometries;
using Xunit;
using Geometry = SharpMap.Geometries.Geometry;
using Point = SharpMap.Geometries.Point;
using Srid = RenleVan.Core.SRID.SRID;

namespace RenleVan.Tests.Core
{
    /// <summary>Drawings, rasters, coordinate systems and the project file.</summary>
    public class SourcesTests : App.AppTest
    {
        // One entity of each kind, each with its SubClasses markers (group 100).
        const string Dxf = "0\nSECTION\n2\nENTITIES\n"
            + "0\nPOINT\n8\n0\n100\nAcDbEntity\n100\nAcDbPoint\n10\n1\n20\n2\n30\n0\n"
            + "0\nLINE\n8\n0\n100\nAcDbEntity\n100\nAcDbLine\n10\n0\n20\n0\n30\n0\n11\n10\n21\n10\n31\n0\n"
            + "0\nLWPOLYLINE\n8\n0\n100\nAcDbEntity\n100\nAcDbPolyline\n90\n4\n70\n1\n10\n0\n20\n0\n10\n10\n20\n0\n10\n10\n20\n10\n10\n0\n20\n10\n"
            + "0\nTEXT\n8\n0\n100\nAcDbEntity\n100\nAcDbText\n10\n5\n20\n5\n30\n0\n40\n2.5\n1\nOla\n100\nAcDbText\n"
            + "0\nENDSEC\n0\nEOF\n";

        static string Tif
        {
            // The raster fixture is read from Core/Data beside the test assembly.
            get { return Path.Combine(Path.GetDirectoryName(typeof(SourcesTests).Assembly.Location), "Core", "Data", "tiny.tif"); }
        }

        static XmlElement Save(Action<XmlWriter> grava)
        {
            StringBuilder sb = new StringBuilder();
            // Disposing the writer flushes it, which has to happen before the text is parsed.
            using (XmlWriter wr = XmlWriter.Create(sb))
                grava(wr);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            return doc.DocumentElement;
        }

        [Fact]
        public void DrawingOpensAsPointLinePolygonAndTextLayers()
        {
            string dxf = Path.Combine(Dir, "planta.dxf");
            // Written to disk because the factory enumerates the drawing by path.
            File.WriteAllText(dxf, Dxf);
            List<IVSLayerInfo> infos = new List<IVSLayerInfo>();
            new DXFLayerInfoFactory().EnumerateDatabase(dxf, null, infos);

            // One layer info per entity kind, named file#Kind, in this order.
            Assert.Equal(new[] { "planta.dxf#Point", "planta.dxf#Line", "planta.dxf#Polygon", "planta.dxf#Text" }, infos.Select(i => i.LayerName));
            Geometry[] geoms = infos.Select(i =>
            {
                IVSProvider p = i.CreateDataSource();
                FeatureDataSet ds = new FeatureDataSet();
                // A box wide enough for every entity; each layer must yield exactly one row.
                p.ExecuteIntersectionQuery(new BoundingBox(-100, -100, 100, 100), ds);
                return ds.Tables[0].Rows.Cast<FeatureDataRow>().Single().Geometry;
            }).ToArray();
            Assert.Equal(new Point(1, 2), geoms[0]);
            Assert.Equal(2, ((LineString)geoms[1]).Vertices.Count);
            // The closed four-corner polyline becomes a polygon of area 10 by 10, which is 100.
            Assert.Equal(100, ((Polygon)geoms[2]).Area, 6);
            // The text entity is placed at its insertion point (5,5).
            Assert.Equal(new Point(5, 5), geoms[3]);
            // The polygon layer reports MultiPolygon as its type.
            Assert.Equal(wkbGeometryType.wkbMultiPolygon, infos[2].CreateDataSource().TipoGeometria);
        }

        [Fact]
        public void GeodatabaseListsItsLayersWhichOpenThroughOgr()
        {
            string gdb = Path.Combine(Dir, "base.gdb");
            // Two point layers, one feature each, are created through OGR's OpenFileGDB driver.
            // The using blocks close the datasource before the factory reads it.
            using (DataSource ds = Ogr.GetDriverByName("OpenFileGDB").CreateDataSource(gdb, new string[0]))
                foreach (string nome in new[] { "rios", "vilas" })
                    using (Layer l = ds.CreateLayer(nome, null, wkbGeometryType.wkbPoint, new string[0]))
                    using (Feature f = new Feature(l.GetLayerDefn()))
                    {
                        f.SetGeometry(OgrGeometry("POINT (3 4)"));
                        l.CreateFeature(f);
                    }

            // The .gdb folder is recognised as a database and not as a plain folder.
            Assert.True(LayerInfoFactory.IsDatabase(gdb));
            List<IVSLayerInfo> infos = LayerInfoFactory.EnumerateDatabase(gdb);
            // Sorted, since the enumeration order is not asserted.
            Assert.Equal(new[] { "rios", "vilas" }, infos.Select(i => i.LayerName).OrderBy(n => n));
            FeatureDataSet fds = new FeatureDataSet();
            infos[0].CreateDataSource().ExecuteIntersectionQuery(new BoundingBox(0, 0, 10, 10), fds);
            Assert.Equal(new SharpMap.Geometries.Point(3, 4), ((FeatureDataRow)fds.Tables[0].Rows[0]).Geometry);
        }

        [Fact]
        public void CatalogLayerOpensTheTilesItsIndexPlacesInView()
        {
            string tiles = NewDir(Path.Combine(Dir, "tiles"));
            Shapefile(tiles, "a", wkbGeometryType.wkbPoint, "POINT (5 5)");
            Shapefile(tiles, "b", wkbGeometryType.wkbPoint, "POINT (25 5)");
            string index;
            using (DataSource ds = Ogr.GetDriverByName("ESRI Shapefile").CreateDataSource(Dir, new string[0]))
            using (Layer l = ds.CreateLayer("indice", null, wkbGeometryType.wkbPolygon, new string[0]))
            {
                // The index's single text field, Location, holds each tile's path relative to the
                // index folder.
                l.CreateField(new FieldDefn("Location", FieldType.OFTString), 1);
                foreach (string[] t in new[] { new[] { "tiles/a.shp", "0" }, new[] { "tiles/b.shp", "20" } })
                    using (Feature f = new Feature(l.GetLayerDefn()))
                    {
                        f.SetField(0, t[0]);
                        // Each footprint is 10 wide starting at its offset: "0" gives x 0..10 and
                        // "20" gives x 20..30.
                        f.SetGeometry(OgrGeometry(string.Format("POLYGON(({0} 0,{0} 10,{1} 10,{1} 0,{0} 0))", t[1], int.Parse(t[1]) + 10)));
                        l.CreateFeature(f);
                    }
                index = Path.Combine(Dir, "indice.shp");
            }

            App.AppTest.Programa((app, mapa) =>
            {
                // the index as the explorer lists it and opens it
                CtlExplorer explorador = (CtlExplorer)mapa.Controls.Find("frmExplorer1", true).Single();
                explorador.MostraPasta(Dir);
                explorador.Abre(explorador.lstItems.Items.Cast<ListViewItem>().Single(i => i.Text == "indice"));
                VSCatalogLayer catalogo = (VSCatalogLayer)mapa.TOC.lstLayers.Single().Vslyr;

                // drawn on the map, the catalog opens the tiles its index places in the view
                mapa.MapImage.ZoomToBox(new BoundingBox(1, 1, 9, 9));
                App.AppTest.Espera(mapa);
                Assert.Equal(new[] { "a" }, catalogo.Layers.Select(t => t.LayerName));
                mapa.MapImage.ZoomToBox(new BoundingBox(0, 0, 30, 10));
                App.AppTest.Espera(mapa);
                Assert.Equal(new[] { "a", "b" }, catalogo.Layers.Select(t => t.LayerName));
            });
        }

        [Fact]
        public void GeoTiffOpensAsARasterLayer()
        {
            // The raster layer type is chosen from the file itself.
            VSRasterLayer r = (VSRasterLayer)LayerFactory.GetLayerFromFile(Tif, null);

            Assert.Equal("tiny", r.LayerName);
            // Envelope and coordinate system come from the GeoTIFF's own georeferencing.
            Assert.Equal(new BoundingBox(-9, 36, -1, 40), r.Envelope);
            Assert.Equal("WGS 84", r.CoordinateSystem.Name);
            Assert.Contains("GeoTIFF", r.GetInfo());
            // single 8-bit band: linear stretch of its 20..220 range
            Assert.Equal(new[] { 0, 127, 255 }, new[] { 20, 120, 220 }.Select(v => r.LstCurveLut[0][v]));
        }

        [Fact]
        public void SridCodesAndProj4StringsAreLookedUp()
        {
            ICoordinateSystem tm06 = Srid.GetCoordinateSystem(3763);
            Assert.Equal("ETRS89 / Portugal TM06", tm06.Name);
            Assert.Equal("WGS 84", Srid.GetCoordinateSystem("EPSG:4326").Name);
            // An unknown code gives null instead of throwing.
            Assert.Null(Srid.GetCoordinateSystem(999999));
            // a blank line in the table does not stop the codes after it
            string csv = Path.Combine(Path.GetDirectoryName(typeof(Srid).Assembly.Location), "SRID", "SRID.csv");
            string[] linhas = File.ReadAllLines(csv);
            // txtSRID is the private static copy of the table; setting it to null makes the next
            // lookup reread the CSV.
            FieldInfo tabela = typeof(Srid).GetField("txtSRID", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                // A blank line is put in front of every existing line of the table.
                File.WriteAllLines(csv, new[] { "" }.Concat(linhas));
                tabela.SetValue(null, null);
                Assert.Equal("ETRS89 / Portugal TM06", Srid.GetCoordinateSystem(3763).Name);
            }
            finally
            {
                // Restores the file and clears the copy again, so later lookups read the unchanged
                // table.
                File.WriteAllLines(csv, linhas);
                tabela.SetValue(null, null);
            }

            // A system the table names yields that table's proj4 string.
            Assert.StartsWith("+proj=tmerc +lat_0=39.6682583333333 +lon_0=-8.13310833333333", ListaProjecoes.GetProj4Str(tm06, null));
            // a system the table does not name goes through OSR
            ICoordinateSystem utm30 = new CoordinateSystemFactory().CreateFromWkt("PROJCS[\"UTM 30 norte\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\","
                + "SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],"
                + "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",-3],"
                + "PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]");
            // The table has no entry for this WKT's name, so the string comes from OSR, which
            // identifies UTM zone 30 on WGS84.
            Assert.StartsWith("+proj=utm +zone=30 +datum=WGS84", ListaProjecoes.GetProj4Str(utm30, null));
            // With no system, the default +init=epsg:4326 is returned.
            Assert.Equal("+init=epsg:4326", ListaProjecoes.GetProj4Str(null, null));
        }

        [Fact]
        public void LayersSaveAndLoadTheirProjectElements()
        {
            string shp = Squares(Dir);
            string dxf = Path.Combine(Dir, "planta.dxf");
            File.WriteAllText(dxf, Dxf);
            App.AppTest.Programa((app, mapa) =>
            {
                // one layer of each kind of source, written as the map writes them
                mapa.TOC.AddData(new VSShapeFileLayerInfo(shp, false), false);
                // The same shapefile is opened again through OGR, under the name quadrados, beside
                // the native provider.
                mapa.TOC.AddData(new VSOgrLayerInfo(shp, Dir, "quadrados"), false);
                mapa.TOC.AddData(new VSCADLayerInfo(dxf, CADSubType.Text), false);
                // The raster gets its own name and a MaxVisible, so the reload can be checked to
                // keep both.
                IVSLayer r = LayerFactory.GetLayerFromFile(Tif, app);
                r.LayerName = "ortofoto";
                r.MaxVisible = 5000;
                mapa.TOC.AddData(r, true);
                App.AppTest.Espera(mapa);
                // GravaProjecto writes one child element per layer, and the loop below relies on
                // that.
                XmlElement gravado = Save(wr => mapa.GravaProjecto(wr));

                // each element back through LayerFactory.CarregaProjecto, as FrmMapa.CarregaProjecto does
                FrmMapa outro = new FrmMapa();
                outro.Init(app);
                foreach (XmlNode no in gravado.ChildNodes)
                    Assert.NotNull(LayerFactory.CarregaProjecto(no, app, outro.TOC));
                App.AppTest.Espera(outro);
                IVSLayer[] lidos = outro.TOC.lstLayers.Select(l => l.Vslyr).ToArray();
                Assert.Equal(mapa.TOC.lstLayers.Select(l => l.Vslyr.LayerName), lidos.Select(l => l.LayerName));
                // The vector layers hold one text entity, then three squares in each of the two
                // shapefile layers.
                Assert.Equal(new[] { 1, 3, 3 }, lidos.OfType<IVSVectorLayer>().Select(l => Count(l.DataSourceVS)));
                Assert.IsType<VSOgrProvider>(((IVSVectorLayer)lidos[1]).DataSourceVS);
                // the OGR layer's fields keep their types: text, number, date
                Assert.Equal(new[] { 0, 1, 2 }, ((IVSVectorLayer)lidos[1]).ti.campos.Select(c => c.tipoDados));
                IVSRasterLayer lido = lidos.OfType<IVSRasterLayer>().Single();
                // The raster is reloaded from the same file path.
                Assert.Equal(Tif, lido.Caminho);
                Assert.Equal(5000, lido.MaxVisible);
            });
        }
    }
}
