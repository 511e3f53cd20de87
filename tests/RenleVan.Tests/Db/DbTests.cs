using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OSGeo.OGR;
using RenleVan.Core.Exportadores;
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
        static List<IVSLayerInfo2> Listar(Servidor s)
        {
            return VSDBFactory.Listar(s.Tipo + ":" + s.ConStr);
        }

        [Theory, InlineData("PostGIS"), InlineData("MySQL")]
        public void TablesAreListedAndReadAsLayers(string nome)
        {
            Servidor.Teste(nome, s =>
            {
                List<IVSLayerInfo2> infos = Listar(s);
                Assert.Equal("linhas.gid.geom.3763 pontos.gid.geom.3763",
                    string.Join(" ", infos.Select(i => i.TableName + "." + i.PkColumnName + "." + i.GeometryColumnName + "." + i.SRID)));

                IVSProvider linhas = infos[0].CreateDataSource();
                linhas.Open();
                Assert.Equal(wkbGeometryType.wkbLineString, linhas.TipoGeometria);   // empty: the type comes from geometry_columns

                IVSProvider p = infos[1].CreateDataSource();
                p.Open();
                Assert.Equal(wkbGeometryType.wkbPoint, p.TipoGeometria);
                Assert.Equal("ETRS89 / Portugal TM06", p.CoordinateSystem.Name);
                Assert.Equal(new BoundingBox(10, 10, 30, 30), p.GetExtents());

                BoundingBox caixa = new BoundingBox(5, 5, 25, 25);
                FeatureDataSet ds = new FeatureDataSet();
                p.ExecuteIntersectionQuery(caixa, ds);
                Assert.Equal("a=1@10,10;b=2@20,20", Servidor.Texto(ds.Tables[0]));
                Assert.Equal(2, p.GetObjectIDsInView(caixa).Count);
                Assert.Equal(new Point(20, 20), infos[1].CreateDataSource().GetGeometryByID(p.GetObjectIDsInView(new BoundingBox(19, 19, 21, 21)).Single()));

                FeatureDataTable c = p.ExecuteSelect("valor = 3", "").Tables[0];
                Assert.Equal("c=3@30,30", Servidor.Texto(c));
                Assert.Equal(new Point(30, 30), infos[1].CreateDataSource().GetFeature(c[0].OID).Geometry);
            });
        }

        [Theory, InlineData("PostGIS"), InlineData("MySQL")]
        public void ShapefileLayerIsExportedToANewTable(string nome)
        {
            Servidor.Teste(nome, s =>
            {
                IVSVectorLayer origem = LayerFactory.CreateVSVectorLayer("exportados", null);
                origem.Iniciar(new VSShapeFileLayerInfo(Servidor.Shapefile("origem")), false);
                DadosExportacao d = new DadosExportacao(null) { Exportador = s.Exportador, LyrOrigem = origem, Progress = new ProgressBar { Maximum = 10000 } };
                d.LyrInfoDestino = d.Exportador.BrowseDestino(d);   // the dialog is answered with the test database
                Assert.Equal("exportados", d.LyrInfoDestino.LayerName);
                Assert.True(d.Executa());

                IVSLayerInfo2 info = Listar(s).Single(i => i.TableName == "exportados");
                Assert.Equal("oid.geom", info.PkColumnName + "." + info.GeometryColumnName);
                IVSProvider p = info.CreateDataSource();
                FeatureDataSet ds = new FeatureDataSet();
                p.ExecuteIntersectionQuery(p.GetExtents(), ds);
                Assert.Equal("d=4@40,40;e=5@50,50", Servidor.Texto(ds.Tables[0]));
            });
        }

        [Theory, InlineData("PostGIS"), InlineData("MySQL")]
        public void EditsAreSavedToTheTable(string nome)
        {
            Servidor.Teste(nome, s =>
            {
                IVSLayerInfo2 info = Listar(s).Single(i => i.TableName == "pontos");
                DBProvider p = (DBProvider)info.CreateDataSource();
                p.Open();
                FeatureDataSet ds = new FeatureDataSet();
                p.ExecuteIntersectionQuery(p.GetExtents(), ds);   // drawing loads the features into the cache
                FeatureDataRow a = ds.Tables[0].Rows.Cast<FeatureDataRow>().Single(r => (string)r["nome"] == "a");
                FeatureDataRow b = ds.Tables[0].Rows.Cast<FeatureDataRow>().Single(r => (string)r["nome"] == "b");

                p.EmEdicao = true;
                FeatureDataRow n = p.NewRow();
                n["nome"] = "d";
                n["valor"] = 4;
                Assert.NotNull(p.Insert(new Point(40, 40), n.ItemArray));
                a["valor"] = 10;
                Assert.True(p.Update(a.OID, new Point(11, 12), a.ItemArray));
                Assert.True(p.Delete(b.OID));
                Assert.True(p.GravaAlteracoesEmCache(), p.MensagemErro);
                p.LimpaCache();

                IVSProvider q = info.CreateDataSource();
                Assert.Equal("a=10@11,12;c=3@30,30;d=4@40,40", Servidor.Texto(q.ExecuteSelect("", "").Tables[0]));
                Assert.Equal(3763, System.Convert.ToInt32(Servidor.Exec(p.getCon(), "select SRID(geom) from pontos where nome = 'd'")));
            });
        }
    }
}
