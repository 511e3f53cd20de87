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

                // as the program adds it: its legend reads the type from the rows before anything opens the provider
                IVSVectorLayer camada = LayerFactory.CreateVSVectorLayer("pontos", null);
                camada.Iniciar(infos[1], false);
                Assert.Equal("ETRS89 / Portugal TM06", camada.DataSourceVS.CoordinateSystem.Name);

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
    }
}
