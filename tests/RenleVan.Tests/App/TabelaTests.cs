/*
 * Drives the attribute table, select by query, saved and exported queries, and copy and paste of
 * features through the program's own commands and controls. Private UI events are raised by
 * reflection, and message boxes and file dialogs are answered from inside the callback passed to
 * Programa. The helpers at the end find controls by name, read a layer's selection as OIDs, click
 * row headers, and read back the rendered map. Squares gives three features f0, f1 and f2, with
 * POP 0, 10 and 20 and square geometries; feature 2, for example, is centred on (45, 5).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using OSGeo.OGR;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.UI;
using RenleVan.Edicao.Botoes;
using RenleVan.LayerProperties;
using RenleVan.UI;
using SharpMap.Data;
using SharpMap.Geometries;
using Xunit;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Tests.App
{
    /// <summary>The attribute table, its row actions, select by query, saved queries, copy and paste of features.</summary>
    public class TabelaTests : AppTest
    {
        [Fact]
        public void TableListsTheRowsAndItsSelectionShowsOnTheMap()
        {
            string shp = Squares(Dir);
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, shp);
                // The zoom box is chosen so that all three squares are on screen, and the pixels
                // sampled below fall inside them.
                mapa.MapImage.ZoomToBox(new BoundingBox(-5, -20, 55, 30));
                Clica(app, Comando<AttributeTable>(app));
                // The map's redraw is awaited before the table's page and grid are inspected.
                Espera(mapa);
                CtlAttributeTable tabela = (CtlAttributeTable)lyr.TabelaAtributos;
                Control pagina = tabela.Parent;
                Assert.Same(mapa.tcDados.SelectedTab, pagina);
                DataGridView grelha = Controlo<DataGridView>(tabela, "dataGridView1");
                Assert.Equal(new object[] { "f0", "f1", "f2" }, grelha.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["NOME"].Value).ToArray());

                // (25, 5) lies inside feature 1's square, and (45, 5) lies inside feature 2's.
                // Selecting row 1 must change only the first pixel.
                Color antes = Pixel(mapa, 25, 5);
                ClicaCabecalho(grelha, 1);
                Assert.Equal(new long[] { 1 }, Seleccao(lyr));
                Desenha(mapa);
                Assert.NotEqual(antes, Pixel(mapa, 25, 5));
                Assert.Equal(antes, Pixel(mapa, 45, 5));
                ClicaCabecalho(grelha, 0);   // a plain click replaces the selection
                Assert.Equal(new long[] { 0 }, Seleccao(lyr));

                // dragging over the row headers adds the rows passed over
                Invoca(grelha, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, Meio(grelha, 2), 0));
                // The selection began as row 0, and moving the pressed mouse to row 2's header
                // adds row 2.
                Assert.Equal(new long[] { 0, 2 }, Seleccao(lyr));

                // Index 1 of cbMostra shows only the selected rows, so the two selected features 0
                // and 2 are left in the grid.
                Controlo<ComboBox>(tabela, "cbMostra").SelectedIndex = 1;
                Assert.Equal(2, grelha.Rows.Count);

                Item<SeleccaoLimpar>(tabela).PerformClick();
                Assert.Empty(Seleccao(lyr));
                // The label shows the count after clearing.
                Assert.Equal(Mensagens.Seleccionados + " 0", Controlo<Label>(tabela, "lblRegSelecionado").Text);
                Desenha(mapa);

                // Clicking the table command a second time closes the table, clears the layer's
                // reference to it and removes its page from the data tabs.
                Clica(app, Comando<AttributeTable>(app));
                Assert.Null(lyr.TabelaAtributos);
                Assert.False(mapa.tcDados.Controls.Contains(pagina));
            });
        }

        [Fact]
        public void RowActionsCentreAndZoomTheMapAndShowTheSelectedFeatures()
        {
            string shp = Squares(Dir);
            List<string> vistos = new List<string>();
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, shp);
                Clica(app, Comando<AttributeTable>(app));
                Espera(mapa);
                CtlAttributeTable tabela = (CtlAttributeTable)lyr.TabelaAtributos;
                DataGridView grelha = Controlo<DataGridView>(tabela, "dataGridView1");
                // Making a cell of row 2 current is what makes feature 2 the active feature.
                grelha.CurrentCell = grelha.Rows[2].Cells[0];
                Assert.Equal(2, tabela.GetFeatureActiva().OID);

                Item<PanRegistoActivo>(tabela).PerformClick();
                Espera(mapa);
                // Panning centres the map on feature 2's square, whose centre is (45, 5), with 6
                // decimal digits of tolerance.
                Assert.Equal(45, mapa.MapImage.Center.X, 6);
                Assert.Equal(5, mapa.MapImage.Center.Y, 6);

                Item<ZoomRegistoActivo>(tabela).PerformClick();
                Espera(mapa);
                BoundingBox caixa = mapa.MapImage.Envelope;
                // The zoom must show all of feature 2's 10 by 10 square, and its shorter side may
                // be at most slightly over 10 units.
                Assert.True(caixa.Contains(new BoundingBox(40, 0, 50, 10)) && Math.Min(caixa.Width, caixa.Height) < 10.01, caixa.ToString());

                lyr.Seleciona("[POP] <= 10", ComportamentoSelecao.Limpa);
                Espera(mapa);
                Item<ZoomSeleccionado>(tabela).PerformClick();
                Espera(mapa);
                caixa = mapa.MapImage.Envelope;
                // POP <= 10 selects features 0 and 1. Their squares together span x 0 to 30 and y
                // 0 to 10, so the zoomed view must contain that box and be less than 30.01 wide.
                Assert.True(caixa.Contains(new BoundingBox(0, 0, 30, 10)) && caixa.Width < 30.01, caixa.ToString());

                Item<IdentifySeleccionados>(tabela).PerformClick();

                // with the selection shown and none, there is no active row
                lyr.LimpaSeleccao();
                // The selection is empty and only selected rows are shown, so the grid has no
                // rows. Panning then reports that there is no active row.
                Controlo<ComboBox>(tabela, "cbMostra").SelectedIndex = 1;
                Item<PanRegistoActivo>(tabela).PerformClick();
                Espera(mapa);
            }, f =>
            {
                // The identify form's tree is flattened into its node texts, and any other form is
                // read as a message box. Every form is closed so the run can go on.
                if (f.Text == Mensagens.IdentificarSelecao)
                    vistos.AddRange(Nos(f.Controls.OfType<TreeView>().Single().Nodes));
                else
                    vistos.Add(Mensagem(f));
                f.Close();
                return true;
            });
            // The identify tree lists each feature as "layer - NOME", followed by its attributes.
            Assert.Equal(new[] { "quadrados - f0", "NOME: f0", "POP: 0" }, vistos.Take(3));
            Assert.Equal("quadrados - f1", vistos.Single(s => s.StartsWith("quadrados - f1")));
            Assert.Equal(Mensagens.NaoExisteRegistoActivo, vistos.Last());
        }

        [Fact]
        public void ExcelFileHoldsTheRowsShownAndThePictureOfTheMap()
        {
            string shp = Squares(Dir);
            string xls = Path.Combine(Dir, "tabela.xls");
            Size imagem = Size.Empty;
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, shp);
                Clica(app, Comando<AttributeTable>(app));
                CtlAttributeTable tabela = (CtlAttributeTable)lyr.TabelaAtributos;
                // POP >= 10 selects f1 and f2, and only these selected rows are shown, so only
                // they are exported.
                lyr.Seleciona("[POP] >= 10", ComportamentoSelecao.Limpa);
                Espera(mapa);
                Controlo<ComboBox>(tabela, "cbMostra").SelectedIndex = 1;
                // The map image's size is kept to compare with the picture embedded in the
                // workbook.
                imagem = mapa.MapImage.Image.Size;
                // a layer not open to editing is exported all the same
                ((IVSEditavel)lyr.DataSourceVS).Editavel = false;
                // The item's enabled state is checked while the context menu is open, as a user
                // would see it, and the menu is closed before the item is clicked.
                tabela.ctxMenu.getContextMenu().Show(tabela, System.Drawing.Point.Empty);
                Assert.True(Item<ExportaTabelaXLS>(tabela).Enabled);
                tabela.ctxMenu.getContextMenu().Close();
                Item<ExportaTabelaXLS>(tabela).PerformClick();
            }, f => Ficheiro(f, xls));

            using (FileStream fs = File.OpenRead(xls))
            {
                HSSFWorkbook livro = new HSSFWorkbook(fs);
                NPOI.SS.UserModel.ISheet folha = livro.GetSheet("quadrados");
                // The sheet is named after the layer, and row 0 holds the field names.
                Assert.Equal(new[] { "NOME", "POP", "DATA" }, folha.GetRow(0).Cells.Select(c => c.StringCellValue));
                // LastRowNum is zero-based, so 2 means the header plus the two exported rows, f1
                // and f2.
                Assert.Equal(2, folha.LastRowNum);
                Assert.Equal("f1", folha.GetRow(1).GetCell(0).StringCellValue);
                Assert.Equal(20, folha.GetRow(2).GetCell(1).NumericCellValue);
                // The one picture in the workbook is the map image in PNG, with the same size the
                // map had.
                HSSFPictureData foto = (HSSFPictureData)livro.GetAllPictures().Cast<object>().Single();
                Assert.Equal("image/png", foto.MimeType);
                using (Image img = Image.FromStream(new MemoryStream(foto.Data)))
                    Assert.Equal(imagem, img.Size);
            }
        }

        [Fact]
        public void QuerySelectsAddsToAndRemovesFromTheSelection()
        {
            string shp = Squares(Dir);
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, shp);
                ComQuery(app, qb =>
                {
                    TextBox texto = Controlo<TextBox>(qb, "txtSqlQuery");
                    ComboBox accao = Controlo<ComboBox>(qb, "comboBoxAccao");
                    Button aplicar = Controlo<Button>(qb, "btnAplicar");

                    // the field list and the operator buttons write the query
                    ListBox campos = Controlo<ListBox>(qb, "lstCampos");
                    campos.SelectedIndex = 1;
                    // Double-clicking field 1 inserts " [POP]" into the query text, and the
                    // operator button appends ">=".
                    Invoca(campos, "OnDoubleClick", EventArgs.Empty);
                    Controlo<Button>(qb, "btnMaiorIgual").PerformClick();
                    texto.Text += " 10";
                    Assert.Equal(" [POP] >= 10", texto.Text);
                    aplicar.PerformClick();
                    Assert.Equal(new long[] { 1, 2 }, Seleccao(lyr));

                    // Action index 1 adds to the selection: POP = 0 adds feature 0 to 1 and 2. The
                    // order is sorted because the order of additions is not part of the check.
                    accao.SelectedIndex = 1;
                    texto.Text = "[POP] = 0";
                    aplicar.PerformClick();
                    Assert.Equal(new long[] { 0, 1, 2 }, Seleccao(lyr).OrderBy(o => o));

                    // Action index 2 removes from the selection: NOME = 'f1' removes feature 1,
                    // which leaves 0 and 2.
                    accao.SelectedIndex = 2;
                    texto.Text = "[NOME] = 'f1'";
                    aplicar.PerformClick();
                    Assert.Equal(new long[] { 0, 2 }, Seleccao(lyr).OrderBy(o => o));
                });
                Espera(mapa);
            }, f => f is FrmQueryBuilder);
        }

        [Fact]
        public void QueryKeepsToTheLayersFilterAndSelectsWithNoActiveMap()
        {
            string shp = Squares(Dir);
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, shp);
                // f0 edited and not saved yet, then hidden by the filter
                IVSEditavel p = (IVSEditavel)lyr.DataSourceVS;
                p.EmEdicao = true;
                // Feature 0 is updated while being edited and the change is not saved. The filter
                // then hides it, so POP = 0 must not select it, and only feature 2 (POP 20) is
                // selected.
                Assert.True(p.Update(0, p.GetCacheItem(0).Geometry, new object[] { "f0", 0, DBNull.Value }));
                lyr.Filtro = "[NOME] <> 'f0'";
                lyr.Seleciona("[POP] = 0 OR [POP] = 20", ComportamentoSelecao.Limpa);
                Assert.Equal(new long[] { 2 }, Seleccao(lyr));

                // With no active map, selecting still works. Adiciona appends feature 1 after 2,
                // so the selection keeps the order {2, 1}.
                app.mapaActivo = null;
                lyr.Seleciona("[POP] = 10", ComportamentoSelecao.Adiciona);
                Assert.Equal(new long[] { 2, 1 }, Seleccao(lyr));
            });
        }

        [Fact]
        public void UniqueValuesAskToGoOnAtTheThousandthRow()
        {
            // There are 1001 points, one more than the thousand rows after which the unique-values
            // search asks whether to go on.
            string shp = Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, Enumerable.Range(0, 1001).Select(i => "POINT(" + i + " 0)").ToArray());
            string pergunta = null;
            string[] valores = null;
            Programa((app, mapa) =>
            {
                Adiciona(mapa, shp);
                ComQuery(app, qb =>
                {
                    Controlo<ListBox>(qb, "lstCampos").SelectedIndex = 0;
                    Controlo<Button>(qb, "btnValoresUnicos").PerformClick();
                    valores = Controlo<ListBox>(qb, "lstValoresUnicos").Items.Cast<string>().ToArray();
                });
            }, f =>
            {
                if (f is FrmQueryBuilder)
                    return true;
                pergunta = Mensagem(f);
                // Answering Yes lets the search go past the question and collect every value, 1001
                // in all.
                f.DialogResult = DialogResult.Yes;
                return true;
            });
            Assert.StartsWith("'1000'", pergunta);
            Assert.Equal(1001, valores.Length);
            Assert.Contains("\"f0\"", valores);
        }

        [Fact]
        public void SavedQueryComesBackWithTheProjectAndAQueryFileIsExportedAndImported()
        {
            string shp = Squares(Dir);
            string vsig = Path.Combine(Dir, "p.vsig"), vsqry = Path.Combine(Dir, "q.vsqry");
            // The file dialogs are answered in the order they appear: the query export first, then
            // the project's Save As.
            Queue<string> ficheiros = new Queue<string>(new[] { vsqry, vsig });
            Func<Form, bool> responde = f =>
            {
                if (f is FrmQueryBuilder)
                    return true;
                if (f is FrmQueryGrava)
                {
                    // The save-query form is given the name "grandes" and saved. The query is then
                    // stored under the layer's name in app.Queries.
                    Controlo<TextBox>(f, "txtNome").Text = "grandes";
                    Controlo<Button>(f, "btnGravar").PerformClick();
                    return true;
                }
                return Ficheiro(f, ficheiros.Dequeue());
            };
            Programa((app, mapa) =>
            {
                Adiciona(mapa, shp);
                ComQuery(app, qb =>
                {
                    Controlo<TextBox>(qb, "txtSqlQuery").Text = "[POP] > 5";
                    Controlo<Button>(qb, "btnGravar").PerformClick();
                    Assert.Equal("grandes", app.Queries["quadrados"].Single().nome);
                    Controlo<Button>(qb, "btnExportar").PerformClick();
                });
                Clica(app, Comando<ProjectSaveAs>(app));
            }, responde);
            // The exported query file holds only the SQL text.
            Assert.Equal("[POP] > 5", File.ReadAllText(vsqry));

            bool apaga = false;
            Programa((app, mapa) =>
            {
                Program.AbreProjecto(app, vsig);
                Espera(app.mapaActivo);
                ComQuery(app, qb =>
                {
                    TextBox texto = Controlo<TextBox>(qb, "txtSqlQuery");
                    Controlo<Button>(qb, "btnCarregar").PerformClick();
                    Assert.Equal("[POP] > 5", texto.Text);

                    texto.Clear();
                    // The import's open dialog takes the query file that was exported in the first
                    // run.
                    ficheiros.Enqueue(vsqry);
                    Controlo<Button>(qb, "btnImportar").PerformClick();
                    Assert.Equal("[POP] > 5", texto.Text);

                    apaga = true;
                    Controlo<Button>(qb, "btnCarregar").PerformClick();
                    // On the last load the stored query is deleted rather than loaded, which
                    // leaves the layer's list empty.
                    Assert.Empty(app.Queries["quadrados"]);
                });
            }, f =>
            {
                // Every form except the load-query form goes to the first run's handler, and the
                // load form either loads or, once apaga is set, deletes and closes.
                if (!(f is FrmQueryCarrega))
                    return responde(f);
                if (apaga)
                {
                    Controlo<Button>(f, "btnApagar").PerformClick();
                    Controlo<Button>(f, "btnFechar").PerformClick();
                }
                else
                    Controlo<Button>(f, "btnCarregar").PerformClick();
                return true;
            });
        }

        [Fact]
        public void CopiedFeaturesArePastedIntoTheLayerBeingEditedAsNewAndAsAnUpdate()
        {
            string origem = Squares(Dir);
            string destino = Shapefile(NewDir(Path.Combine(Dir, "d")), "destino", wkbGeometryType.wkbPolygon, "POLYGON((60 0,60 10,70 10,70 0,60 0))");
            List<string> vistos = new List<string>();
            Action<Form> cola = null;
            Programa((app, mapa) =>
            {
                IVSVectorLayer dst = Adiciona(mapa, destino);
                CtlLayerTOC itemDestino = mapa.TOC.LayerActivo;
                IVSVectorLayer org = Adiciona(mapa, origem);
                // Feature 1 of the source, the square from 20 to 30 with POP 10, is selected and
                // copied.
                org.Seleciona(1, ComportamentoSelecao.Limpa);
                app.ActualizaEstadoInterface();
                Clica(app, Comando<ClipboardCopyRows>(app));

                // nothing is being edited: the paste cannot be confirmed
                cola = f => vistos.Add("OK " + Controlo<Button>(f, "btnOK").Enabled);
                Clica(app, Comando<ClipboardPasteEdit>(app));

                mapa.TOC.LayerActivo = itemDestino;
                Clica(app, Comando<EdicaoIniciar>(app));
                // Pasting geometry and attributes adds a new feature to the destination, alongside
                // its existing feature 0.
                cola = f => Controlo<RadioButton>(f, "rbGeometriaAtributos").Checked = true;
                Clica(app, Comando<ClipboardPasteEdit>(app));
                FeatureDataRow nova = Linhas(dst).Single(r => r.OID != 0);
                Assert.Equal(new BoundingBox(20, 0, 30, 10), nova.Geometry.GetBoundingBox());
                Assert.Equal(10, Convert.ToInt32(nova["POP"]));
                // NOME came across empty while POP was copied.
                Assert.Equal(DBNull.Value, nova["NOME"]);   // the primary key is not copied

                dst.Seleciona(0, ComportamentoSelecao.Limpa);
                app.ActualizaEstadoInterface();
                cola = f =>
                {
                    // Updating with attributes only changes the selected feature 0's POP to 10. It
                    // keeps its NOME and its own square from 60 to 70.
                    Controlo<RadioButton>(f, "rbActualizar").Checked = true;
                    Controlo<RadioButton>(f, "rbAtributos").Checked = true;
                };
                Clica(app, Comando<ClipboardPasteEdit>(app));
                FeatureDataRow antiga = Linhas(dst).Single(r => r.OID == 0);
                Assert.Equal(10, Convert.ToInt32(antiga["POP"]));
                Assert.Equal("f0", antiga["NOME"]);
                Assert.Equal(new BoundingBox(60, 0, 70, 10), antiga.Geometry.GetBoundingBox());

                // EdicaoIniciar here ends the editing. The save question is answered No, so the
                // pasted changes are not saved.
                Clica(app, Comando<EdicaoIniciar>(app));   // ends the editing without saving
                Espera(mapa);
            }, f =>
            {
                if (f is FrmColar)
                {
                    cola(f);
                    Button ok = Controlo<Button>(f, "btnOK");
                    if (ok.Enabled)
                        f.BeginInvoke((Action)(() => ok.PerformClick()));
                    else
                        f.Close();
                    return true;
                }
                vistos.Add(Mensagem(f));
                // Only the save question is answered No; any other message is answered OK.
                f.DialogResult = Mensagem(f) == Mensagens.DesejaGravarAlteracoes ? DialogResult.No : DialogResult.OK;
                return true;
            });
            // The messages come in order: the disabled paste, one confirmation for each of the two
            // pastes, and the save question when editing ends.
            Assert.Equal(new[] { "OK False", Mensagens.Concluido, Mensagens.Concluido, Mensagens.DesejaGravarAlteracoes }, vistos);
        }

        /// <summary>Opens the query form of the active layer (SeleccaoQuery) for job, and closes it.</summary>
        static void ComQuery(ApplicationUI app, Action<FrmQueryBuilder> job)
        {
            Clica(app, Comando<SeleccaoQuery>(app));
            FrmQueryBuilder qb = Application.OpenForms.OfType<FrmQueryBuilder>().Single();
            // The query form is closed even when an assertion in job fails, so it does not stay
            // open.
            try
            {
                job(qb);
            }
            finally
            {
                qb.Close();
            }
        }

        static T Controlo<T>(Control c, string nome) where T : Control
        {
            // The search goes through all nested controls. Single throws when there is no control
            // with the name, or more than one.
            return (T)c.Controls.Find(nome, true).Single();
        }

        static ToolStripItem Item<T>(CtlAttributeTable tabela) where T : ICommand
        {
            // Each context-menu item is matched by the type of the command stored in its Tag.
            return tabela.ctxMenu.getContextMenu().Items.Cast<ToolStripItem>().Single(i => i.Tag is T);
        }

        static long[] Seleccao(IVSVectorLayer lyr)
        {
            // The OIDs are returned in the order of the selection table's rows, which is the order
            // features were added.
            return lyr.Seleccao.DataTable.Rows.Cast<FeatureDataRow>().Select(r => r.OID).ToArray();
        }

        static FeatureDataRow[] Linhas(IVSVectorLayer lyr)
        {
            // Returns the rows that ExecuteSelect gives for empty arguments, read from the data
            // source and not from the map.
            return lyr.DataSourceVS.ExecuteSelect("", "").Tables[0].Rows.Cast<FeatureDataRow>().ToArray();
        }

        static void Invoca(Control c, string metodo, EventArgs e)
        {
            // The non-public instance handler is looked up by name and by the exact runtime type
            // of e. If there is no such method, GetMethod returns null and the Invoke call throws.
            c.GetType().GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        static int Meio(DataGridView grelha, int linha)
        {
            Rectangle r = grelha.GetRowDisplayRectangle(linha, false);
            // The vertical middle of the row as displayed: a row at Y 40 with height 22 gives 51.
            return r.Y + r.Height / 2;
        }

        /// <summary>Presses and releases the mouse on the row's header.</summary>
        static void ClicaCabecalho(DataGridView grelha, int linha)
        {
            // An x of 5 puts the mouse inside the row header column. The down, up and click events
            // are raised in the order a real click produces them.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, Meio(grelha, linha), 0);
            Invoca(grelha, "OnMouseDown", e);
            Invoca(grelha, "OnMouseUp", e);
            Invoca(grelha, "OnMouseClick", e);
        }

        /// <summary>Waits for the redraw the table asks for a moment later.</summary>
        static void Desenha(FrmMapa mapa)
        {
            // Messages are pumped for half a second so that the delayed redraw request gets
            // handled before Espera waits for the drawing.
            DateTime fim = DateTime.Now.AddMilliseconds(500);
            while (DateTime.Now < fim)
                Application.DoEvents();
            Espera(mapa);
        }

        static Color Pixel(FrmMapa mapa, double x, double y)
        {
            PointF p = mapa.MapImage.WorldToImage(new Point(x, y));
            // The world point is converted to image coordinates and truncated to whole pixels
            // before the rendered bitmap is read.
            return ((Bitmap)mapa.MapImage.Image).GetPixel((int)p.X, (int)p.Y);
        }

        static IEnumerable<string> Nos(TreeNodeCollection nos)
        {
            // Depth-first: each node's text comes before the texts of its children.
            foreach (TreeNode n in nos)
            {
                yield return n.Text;
                foreach (string s in Nos(n.Nodes))
                    yield return s;
            }
        }

        /// <summary>The text of a message box (Mono draws it; it is no control).</summary>
        static string Mensagem(Form f)
        {
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A message box keeps its text in the private msgbox_text field. Any form without that
            // field is read through Textos instead.
            return fi != null ? (string)fi.GetValue(f) : Textos(f);
        }

        /// <summary>Answers a file dialog (Mono's) with the path.</summary>
        static bool Ficheiro(Form f, string caminho)
        {
            // The file dialog is recognised by an editable name box and a Save or Open button. It
            // returns false for any other form, leaving that form unanswered.
            ComboBox nome = f.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            Button ok = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Save" || b.Text == "Open");
            if (nome == null || ok == null)
                return false;
            nome.Text = caminho;
            ok.PerformClick();
            return true;
        }
    }
}
