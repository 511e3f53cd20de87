using System.Linq;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.VSDB;
using RenleVan.Edicao.Botoes;
using RenleVan.Tests.App;
using Xunit;
using E = RenleVan.Tests.App.EdicaoTests;

namespace RenleVan.Tests.Db
{
    /// <summary>
    /// Editing a PostGIS and a MySQL table of a project in the program, as a shapefile is edited
    /// (EdicaoTests), saved when editing stops.
    /// </summary>
    public class EdicaoDbTests : AppTest
    {
        [Theory, InlineData("PostGIS"), InlineData("MySQL")]
        public void InsertUpdateAndDeleteAreSavedToTheTable(string nome)
        {
            Servidor srv = null;
            Servidor.Teste(nome, s => srv = s);   // the test database, made anew
            if (nome == "PostGIS")   // a MULTI* column, as the export wizard makes
                Servidor.Exec(new Npgsql.NpgsqlConnection(srv.ConStr), "alter table pontos alter geom type geometry(MultiPoint, 3763) using multi(geom)");
            IVSLayerInfo2 info = VSDBFactory.Listar(srv.Tipo + ":" + srv.ConStr).Single(i => i.TableName == "pontos");
            string vsig = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "renlevan_db_" + System.Guid.NewGuid().ToString("N") + ".vsig");
            Programa((app, mapa) =>
            {
                // the table as a saved project opens it again
                mapa.TOC.AddData(info, true);
                Espera(mapa);
                using (System.Xml.XmlWriter wr = System.Xml.XmlWriter.Create(vsig))
                {
                    wr.WriteStartElement("RenleVan");
                    app.GravaProjecto(wr);
                    wr.WriteEndElement();
                }
                Program.AbreProjecto(app, vsig);
                System.IO.File.Delete(vsig);
                mapa = (FrmMapa)app.mapaActivo;
                mapa.TOC.LayerActivo = mapa.TOC.lstLayers.Single();
                Assert.Equal(3763, ((IVSVectorLayer)mapa.TOC.LayerActivo.Vslyr).DataSourceVS.SRID);   // kept in the project
                Clica(app, Comando<EdicaoIniciar>(app));
                E.Vista(mapa, -50, 100);
                Clica(app, Comando<NovaGeom>(app));
                E.Clique(mapa, 40, 40);                     // d
                E.Escolhe(app, mapa, 11, 12, 11, 12);       // a, moved
                Clica(app, Comando<Mover>(app));
                E.Arrasta(mapa, 10, 10, 10, -20);
                Clica(app, Comando<EditarAtributos>(app));  // a's valor
                E.Escolhe(app, mapa, 18, 19, 18, 19);       // b, deleted
                Clica(app, Comando<ApagaGeom>(app));
                E.Termina(app, mapa);
            }, E.Responde(true, null, f =>
            {
                if (!(f is RenleVan.Edicao.FrmEditarSeleccionados))
                    return E.Atributos("nome", "d", "valor", "4")(f);
                E.Campo(f, "valor").Text = "10";
                // from the form's own loop, so an error dialog fails the test instead of hanging it
                f.BeginInvoke((System.Action)(() =>
                {
                    E.Ctl<System.Windows.Forms.Button>(f, b => b.Text == "Gravar").PerformClick();
                    f.Close();
                }));
                return true;
            }));
            Assert.Equal("a=10@10,-20;c=3@30,30;d=4@40,40", Servidor.Texto(info.CreateDataSource().ExecuteSelect("", "").Tables[0]));
            Assert.Equal("3763 3763", Servidor.Exec(((DBProvider)info.CreateDataSource()).getCon(), "select concat(SRID(a.geom), ' ', SRID(d.geom)) from pontos a, pontos d where a.nome = 'a' and d.nome = 'd'"));
        }
    }
}
