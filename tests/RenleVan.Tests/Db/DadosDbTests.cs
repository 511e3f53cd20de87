/*
 * Drives the running program's database dialogs end to end against a test server: the export
 * wizard writing a shapefile layer into database tables, and the MySQL connection dialog listing
 * spatial tables and adding one. Each test starts the program through Programa and acts inside its
 * callback. Dialogs that appear are answered through DadosTests.Responde, whose outro handler
 * fills the database form and returns true only for the form it handles. The assertions after the
 * run read the written tables back through VSDBFactory, so they check what the database holds
 * rather than the program's in-memory layer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.VSDB;
using RenleVan.ExportarDados;
using RenleVan.MySQL;
using RenleVan.SqlServer;
using RenleVan.Tests.App;
using Xunit;

namespace RenleVan.Tests.Db
{
    /// <summary>The program's database jobs (the export wizard, the connection dialog) against the test servers.</summary>
    public class DadosDbTests : AppTest
    {
        [Theory, InlineData("PostGIS"), InlineData("MySQL")]
        public void LayerIsExportedByTheWizardToANewTable(string nome)
        {
            // s supplies the connection string, the exporter name and Destino, whose five entries
            // are typed into the form in the same order as rotulos below.
            Servidor s = Servidor.Novo(nome);
            if (nome == "MySQL")   // the first export into the database makes geometry_columns
                Servidor.Exec(new MySql.Data.MySqlClient.MySqlConnection(s.ConStr), "drop table geometry_columns");
            string shp = Servidor.Shapefile("exportados");
            // again into the table the first export made (its rows replaced), and into a new table named with its schema
            string[] tabelas = nome == "PostGIS" ? new[] { "exportados", "exportados", "public.copia" } : new[] { "exportados", "exportados" };
            // n is advanced by the form handler, which runs once per export, so the exports go to
            // tabelas[0], tabelas[1] and, on PostGIS, tabelas[2].
            int n = 0;
            // Every message text shown during the run lands here; the first assertion expects
            // exactly one file-choice prompt per export and nothing else.
            List<string> mensagens = new List<string>();
            // Each wizard run overwrites resumo, so only the last export's summary is checked.
            string resumo = null;
            Programa((app, mapa) =>
            {
                // the shapefile provider does not read the SRID from the .prj; the database exporters write the layer's
                Adiciona(mapa, shp).SRID = 3763;
                app.ActualizaEstadoInterface();
                foreach (string t in tabelas)
                    Clica(app, Comando<cmdExportarLayer>(app));
            }, DadosTests.Responde(mensagens, w => resumo = DadosTests.Exporta(w, s.Exportador.nome, Mensagens.Todos, null), outro: f =>
            {
                // Returning false leaves any other form to Responde's own handling.
                if (!(f is FrmDestinoBD))
                    return false;
                string[] rotulos = { "Servidor", "Porta", "Base de dados", "Utilizador", "Palavra-passe" };
                for (int i = 0; i < rotulos.Length; i++)
                    DadosTests.Campo(f, rotulos[i]).Text = s.Destino[i];
                DadosTests.Campo(f, "Tabela").Text = tabelas[n++];
                ((Button)f.AcceptButton).PerformClick();
                return true;
            }));

            Assert.Equal(tabelas.Select(t => Mensagens.EscolherFicheiroExportarLayer), mensagens);
            Assert.Contains("Resultado: " + Mensagens.Concluido, resumo);
            // Single fails if the two exports named exportados had produced two listed tables, so
            // it also shows the second export reused the table.
            IVSLayerInfo2 info = VSDBFactory.Listar(s.Tipo + ":" + s.ConStr).Single(i => i.TableName == "exportados");
            // The written table gets oid as its key and geom as its geometry column.
            Assert.Equal("oid.geom", info.PkColumnName + "." + info.GeometryColumnName);
            IVSProvider p = info.CreateDataSource();
            p.Open();
            SharpMap.Data.FeatureDataSet ds = new SharpMap.Data.FeatureDataSet();
            p.ExecuteIntersectionQuery(p.GetExtents(), ds);   // as the map draws it
            // Servidor.Texto prints each row as nome=valor@x,y joined by semicolons; two rows, not
            // four, is what the replacing export must leave.
            Assert.Equal("d=4@40,40;e=5@50,50", Servidor.Texto(ds.Tables[0]));
            // With the key and geometry columns filtered out, the shapefile's attribute columns
            // remain in their order.
            Assert.Equal(new[] { "nome", "valor", "data" }, p.GetNewTable().Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).Where(c => c != "oid" && c != "geom"));
            // The SRID set on the layer before exporting reaches the table's metadata, and the
            // provider resolves it to the named coordinate system.
            Assert.Equal(3763, info.SRID);
            Assert.Equal("ETRS89 / Portugal TM06", p.CoordinateSystem.Name);
            // ExecuteSelect with an empty filter and order reads the whole copy written to the
            // schema-qualified name.
            if (nome == "PostGIS")
                Assert.Equal("d=4@40,40;e=5@50,50", Servidor.Texto(VSDBFactory.Listar(s.Tipo + ":" + s.ConStr).Single(i => i.TableName == "copia").CreateDataSource().ExecuteSelect("", "").Tables[0]));
        }

        [Fact]
        public void MySQLConnectionListsTheSpatialTablesAndAddsTheChosenOne()
        {
            Servidor s = Servidor.Novo("MySQL");
            List<string> mensagens = new List<string>();
            Programa((app, mapa) =>
            {
                // The command opens FrmLigacaoBD, answered by the handler below; Espera waits for
                // the map to take the layer chosen there.
                Clica(app, Comando<LigaMySQL>(app));
                Espera(mapa);
                // Single also proves that only the checked table was added.
                IVSVectorLayer l = (IVSVectorLayer)mapa.TOC.lstLayers.Single().Vslyr;
                Assert.Equal("pontos", l.LayerName);
                Assert.Equal("a=1@10,10;b=2@20,20;c=3@30,30", Servidor.Texto(l.DataSourceVS.ExecuteSelect("", "").Tables[0]));
                // its attribute table opens, the geometry not among its columns
                Clica(app, Comando<RenleVan.UI.AttributeTable>(app));
                // The grid is found by its control name, searching nested controls.
                DataGridView grelha = (DataGridView)((Control)l.TabelaAtributos).Controls.Find("dataGridView1", true)[0];
                // Joining DataColumn objects uses their names, so the string lists every column of
                // the grid's table.
                Assert.Equal("gid nome valor", string.Join(" ", ((System.Data.DataTable)grelha.DataSource).Columns.Cast<System.Data.DataColumn>()));
            }, DadosTests.Responde(mensagens, outro: f =>
            {
                if (!(f is FrmLigacaoBD))
                    return false;
                // Only database, user and password are filled; server and port are left as the
                // dialog shows them.
                DadosTests.Campo(f, "Base de dados").Text = s.Destino[2];
                DadosTests.Campo(f, "Utilizador").Text = s.Destino[3];
                DadosTests.Campo(f, "Palavra-passe").Text = "errada";
                DadosTests.Clica(f, Mensagens.Ligar);   // the message, and the dialog stays
                // After the failed login the list of tables stays empty.
                CheckedListBox tabelas = DadosTests.Ctl<CheckedListBox>(f);
                Assert.Empty(tabelas.Items);
                DadosTests.Campo(f, "Palavra-passe").Text = s.Destino[4];
                DadosTests.Clica(f, Mensagens.Ligar);
                // linhas comes first, so index 1 checks pontos.
                Assert.Equal(new[] { "linhas", "pontos" }, tabelas.Items.Cast<IVSLayerInfo2>().Select(i => i.TableName));
                tabelas.SetItemChecked(1, true);
                DadosTests.Clica(f, "Adicionar");
                return true;
            }));
            // Single means only the failed login raised a message; it starts with the generic
            // error text and continues with the server's own authentication error.
            Assert.StartsWith(Mensagens.OcorreuErro + "\nAuthentication to host", mensagens.Single());
        }
    }
}
