/*
 * Checks that the program starts with one map and a ribbon holding every command, that commands
 * are enabled only when they can run, and that a project file keeps maps, layers, bookmarks and
 * queries. Each test runs the program through Programa and makes its checks inside the callback.
 * The project test uses two separate runs: the first writes the file and the second reads it back.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using GrayIris.Utilities.UI.Controls;
using OSGeo.OGR;
using RenleVan.Core;
using RenleVan.Core.UI;
using RenleVan.Edicao.Botoes;
using RenleVan.UI;
using Xunit;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Tests.App
{
    /// <summary>The program's start, its commands and the project file.</summary>
    public class StartTests : AppTest
    {
        [Fact]
        public void StartShowsOneMapAndEveryCommandOnTheRibbon()
        {
            Programa((app, mapa) =>
            {
                // At start the one map is both the active map and the only entry in Mapas, and it
                // sits on a YaTabPage.
                Assert.Same(mapa, app.mapaActivo);
                Assert.Equal(new IFrmMapa[] { mapa }, app.Mapas);
                Assert.IsType<YaTabPage>(mapa.Parent);
                Assert.Equal("Mapa 1", mapa.Nome);
                // the program's commands by class name, the editing buttons among them
                Assert.IsType<HistoricoAvancar>(app.allCommandsByClasse[typeof(HistoricoAvancar).FullName]);
                Assert.NotNull(Comando<EdicaoIniciar>(app));
                Assert.NotNull(Comando<ProjectOpen>(app));
                // Every command's ribbon item must have a ToolStrip owner, so a command created
                // but never placed on a tab fails here and is named in the message.
                foreach (ICommand c in app.allCommands)
                {
                    ToolStripItem item = ((RibbonItem)c.AssociatedComponent).ToolStripItem;
                    Assert.True(item.Owner != null, c.Name + " is not on the ribbon");
                }
                Assert.Equal(new[] { "Projecto", "Mapa", "Layer", "Selecção", "Edição", "Ferramentas" },
                    app.MainForm is Form ? ((Form)app.MainForm).Controls.OfType<TabControl>().Single(t => !(t is YaTabControl)).TabPages.Cast<TabPage>().Select(p => p.Text).ToArray() : null);
            });
        }

        [Fact]
        public void CommandsAreEnabledOnlyWhenTheyCanRun()
        {
            Programa((app, mapa) =>
            {
                AttributeTable tabela = Comando<AttributeTable>(app);
                EdicaoIniciar iniciar = Comando<EdicaoIniciar>(app);
                NovaGeom nova = Comando<NovaGeom>(app);
                // With no layer loaded, neither the table nor editing can run.
                Assert.False(tabela.Enabled);
                Assert.False(iniciar.Enabled);

                Adiciona(mapa, Squares(Dir));
                // The enabled state is read after ActualizaEstadoInterface recomputes it for the
                // newly added layer.
                app.ActualizaEstadoInterface();
                Assert.True(tabela.Enabled);
                Assert.True(((RibbonItem)tabela.AssociatedComponent).Enabled);
                Assert.True(iniciar.Enabled);
                // A new geometry needs editing to be started, so it stays disabled until
                // EdicaoIniciar is clicked.
                Assert.False(nova.Enabled);

                Clica(app, iniciar);
                Assert.True(mapa.mEdicao.EmEdicao);
                Assert.True(nova.Enabled);
                Assert.False(Comando<EditarAtributos>(app).Enabled);   // nothing chosen yet
            });
        }

        [Fact]
        public void ProjectSavedAndLoadedBackKeepsMapsLayersBookmarksAndQueries()
        {
            string shp = Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(1 2)", "POINT(3 4)");
            string vsig = Path.Combine(Dir, "p.vsig");
            // The first run builds the project and saves it, and the second run opens it in a
            // fresh program.
            Programa((app, mapa) =>
            {
                Adiciona(mapa, shp);
                mapa.Bookmarks.Add(new Bookmark(new Point(2, 3), "centro", 5));
                app.Queries["pontos"] = new System.Collections.Generic.List<Query> { new Query("q1", "[NOME] = 'f1'") };
                Clica(app, Comando<NewMap>(app));
                // NewMap adds a second map, which is renamed so that both map names can be checked
                // after loading.
                Assert.Equal(2, app.Mapas.Count);
                ((FrmMapa)app.Mapas[1]).Nome = "Segundo";

                // as ProjectSaveAs writes it
                XmlWriterSettings s = new XmlWriterSettings { Indent = true, CloseOutput = true };
                using (XmlWriter wr = XmlWriter.Create(vsig, s))
                {
                    wr.WriteStartElement("RenleVan");
                    app.GravaProjecto(wr);
                    wr.WriteEndElement();
                }
            });
            Programa((app, mapa) =>
            {
                Program.AbreProjecto(app, vsig);
                // Both maps come back in order and keep their names.
                Assert.Equal(new[] { "Mapa 1", "Segundo" }, app.Mapas.Select(m => m.Nome).ToArray());
                FrmMapa primeiro = (FrmMapa)app.Mapas[0];
                Assert.Equal(new[] { "pontos" }, primeiro.TOC.lstLayers.Select(l => l.Vslyr.LayerName).ToArray());
                Assert.Equal("centro", primeiro.Bookmarks.Single().nome);
                Assert.Equal(2, primeiro.Bookmarks[0].ponto.X);
                Assert.Equal("[NOME] = 'f1'", app.Queries["pontos"].Single().sql);
                // Opening a project puts its file name in the main window's title.
                Assert.Equal("RenleVan - p.vsig", ((Form)app.MainForm).Text);
            });
        }
    }
}
