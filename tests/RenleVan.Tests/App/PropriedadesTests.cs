/*
 * Each test opens the properties dialog from the TOC, sets one tab through a Responde callback and
 * presses Aplicar, then checks the layer's properties and the pixels the map draws. Most tests
 * then save the project with Grava and run the program a second time, reading the layer back with
 * Lido to check what the project kept. Controls are found by name with Ctl, tabs are chosen by
 * caption with Separador, and message boxes are read with Mensagem. Pixel and Escuros wait for the
 * map to finish drawing before sampling. Dialogs the tabs open (colour, unique values, lookups,
 * messages) are answered by the outros callback.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Parser;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.LayerFactory;
using RenleVan.LayerProperties;
using SharpMap.Data;
using Xunit;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Tests.App
{
    /// <summary>
    /// The layer properties dialog (FrmPropertiesLayer) as the TOC command LayerProperties opens
    /// it: each tab applied to a layer, seen on the map, and kept in the project.
    /// </summary>
    public class PropriedadesTests : AppTest
    {
        /// <summary>
        /// A responde for AppTest.Programa: the properties dialog is driven by tabs and closed;
        /// the dialogs the tabs open go to outros.
        /// </summary>
        static Func<Form, bool> Responde(Action<FrmPropertiesLayer> tabs, Func<Form, bool> outros = null)
        {
            return f =>
            {
                FrmPropertiesLayer p = f as FrmPropertiesLayer;
                // Any other form goes to outros. With no outros it is not handled, so false is
                // returned.
                if (p == null)
                    return outros != null && outros(f);
                // after the harness's timer tick, which does not tick again until it ends
                p.BeginInvoke((Action)(() =>
                {
                    // Close in finally ends the dialog even when a tab step or assertion throws,
                    // so the program run is not left waiting on an open modal dialog.
                    try { tabs(p); }
                    finally { p.Close(); }
                }));
                return true;
            };
        }

        /// <summary>
        /// Opens the dialog as the user does: the layer's row double-clicked in the TOC, whose
        /// default is the first TOC command, LayerProperties.
        /// </summary>
        static void Propriedades(ApplicationUI app, FrmMapa mapa, IVSLayer lyr)
        {
            // Single requires the layer to appear in the TOC exactly once.
            mapa.TOC.LayerActivo = mapa.TOC.lstLayers.Single(l => l.Vslyr == lyr);
            mapa.TOC.PerformDoubleClick();
        }

        /// <summary>The named control inside c (the tab's own, where several share a name).</summary>
        static T Ctl<T>(Control c, string nome) where T : Control
        {
            return c.Controls.Find(nome, true).OfType<T>().First();
        }

        static Control Separador(FrmPropertiesLayer f, string texto, string controlo)
        {
            TabControl tab = Ctl<TabControl>(f, "tabPropriedades");
            // Selects the page by its caption. DoEvents lets the tab change be processed before
            // the control is looked up.
            tab.SelectedTab = tab.TabPages.Cast<TabPage>().Single(p => p.Text == texto);
            Application.DoEvents();
            return Ctl<Control>(f, controlo);
        }

        static void Clica(Control c, string botao)
        {
            Ctl<Button>(c, botao).PerformClick();
        }

        /// <summary>The text of a message box (under Mono a form that draws its text).</summary>
        static string Mensagem(Form f)
        {
            return (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        }

        static int Pixel(FrmMapa mapa, double x, double y)
        {
            // a refresh asked for while the map draws is replayed by the map's 100 ms timer
            Espera(mapa);
            DateTime fim = DateTime.Now.AddMilliseconds(300);
            while (DateTime.Now < fim)
                Application.DoEvents();
            Espera(mapa);
            PointF p = mapa.MapImage.WorldToImage(new Point(x, y));
            // ARGB of the pixel under the world point, with the image position truncated to whole
            // pixels.
            return ((Bitmap)mapa.MapImage.Image).GetPixel((int)p.X, (int)p.Y).ToArgb();
        }

        /// <summary>Dark pixels (text) in 30x14 pixels about the point.</summary>
        static int Escuros(FrmMapa mapa, double x, double y)
        {
            // Called only to wait for the drawing, and its value is discarded.
            Pixel(mapa, x, y);
            PointF p = mapa.MapImage.WorldToImage(new Point(x, y));
            Bitmap b = (Bitmap)mapa.MapImage.Image;
            int n = 0;
            // i runs from -15 to 14 and j from -7 to 6, which gives 30×14 pixels. A pixel counts
            // as dark when R+G+B < 300: black text (0) counts and white (765) does not.
            for (int i = -15; i < 15; i++)
                for (int j = -7; j < 7; j++)
                {
                    Color c = b.GetPixel((int)p.X + i, (int)p.Y + j);
                    if (c.R + c.G + c.B < 300)
                        n++;
                }
            return n;
        }

        static void Grava(ApplicationUI app, string vsig)
        {
            // as ProjectSaveAs writes it
            using (XmlWriter wr = XmlWriter.Create(vsig, new XmlWriterSettings { Indent = true, CloseOutput = true }))
            {
                wr.WriteStartElement("RenleVan");
                app.GravaProjecto(wr);
                wr.WriteEndElement();
            }
        }

        /// <summary>The project's first layer, loaded back as the program opens a project.</summary>
        static T Lido<T>(ApplicationUI app, string vsig) where T : class, IVSLayer
        {
            Program.AbreProjecto(app, vsig);
            // The first TOC row of the map the project opened.
            return (T)((FrmMapa)app.mapaActivo).TOC.lstLayers[0].Vslyr;
        }

        [Fact]
        public void SymbolClassesOfUniqueValuesWithEditedColoursAreDrawnAndKept()
        {
            string vsig = Path.Combine(Dir, "p.vsig");
            string erro = null;
            // Red at 50% over the white map: G and B = 255·(1 − 128/255) = 127, while R stays 255.
            int vermelho50 = Color.FromArgb(255, 127, 127).ToArgb();
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, Squares(Dir));
                Propriedades(app, mapa, lyr);
                Legend leg = lyr.LyrLeg.Legends[0];
                Assert.Equal("NOME", leg.FieldName);
                Assert.Equal(new[] { "f0", "f1", "f2" }, leg.Breaks.Select(b => b.ValorInicial).ToArray());
                // 50% transparency is kept as alpha 128, and the outline width set in the colour
                // dialog is 3.
                Assert.Equal(Color.FromArgb(128, 255, 0, 0), leg.Breaks[1].StartColor);
                Assert.Equal(3, leg.Breaks[1].Width);
                Assert.Equal(vermelho50, Pixel(mapa, 25, 5));
                // The f0 square at (5, 5) keeps its own first class colour.
                Assert.Equal(leg.Breaks[0].StartColor.ToArgb(), Pixel(mapa, 5, 5));
                Grava(app, vsig);
            }, Responde(p =>
            {
                Control s = Separador(p, "Simbologia", "ctlSimbolo1");
                Ctl<ComboBox>(s, "cboCampo").SelectedItem = "NOME";
                Clica(s, "btnValores");
                // a class with no values is refused
                Clica(s, "btnAdicionar");
                // The empty class is refused, and the message box text lands in erro.
                Clica(s, "btnAplicar");
                // Controls[3] is the row added after the three unique-value rows f0, f1 and f2,
                // that is, the empty class.
                Clica(Ctl<Panel>(s, "pnlClasses").Controls[3], "btnRemover");
                // the second class's colours
                Control cor = Ctl<Panel>(s, "pnlClasses").Controls[1].Controls["cor"];
                // Raises OnClick on the colour swatch, which opens FrmColorDialog, answered in
                // outros.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cor, new object[] { EventArgs.Empty });
                Clica(s, "btnAplicar");
            }, f =>
            {
                if (f is FrmLstValoresUnicos)
                {
                    Clica(f, "btnSelecionarTodos");
                    Clica(f, "btnAdicionar");
                }
                else if (f is FrmColorDialog)
                {
                    // red at 50%, outline 3 pixels wide
                    Ctl<Button>(f, "btnCorFundoInicial").BackColor = Color.Red;
                    Ctl<NumericUpDown>(f, "nmTransparenciaFundo").Value = 50;
                    Ctl<NumericUpDown>(f, "nmEspessura").Value = 3;
                    Clica(f, "btnAplicar");
                }
                else
                {
                    erro = Mensagem(f);
                    f.Close();
                }
                return true;
            }));
            Assert.Equal(Mensagens.NecessarioPreencherTodosCampos, erro);

            Programa((app, mapa) =>
            {
                Legend leg = Lido<IVSVectorLayer>(app, vsig).LyrLeg.Legends[0];
                Assert.Equal("NOME", leg.FieldName);
                Assert.Equal(Color.FromArgb(128, 255, 0, 0), leg.Breaks[1].StartColor);
                // After reloading, the f1 square is still drawn 50% red.
                Assert.Equal(vermelho50, Pixel((FrmMapa)app.mapaActivo, 25, 5));
            });
        }

        [Fact]
        public void AttributesTabHidesAFieldFromTheTableAndGivesTheEditingFormALookupAndBothAreKept()
        {
            string vsig = Path.Combine(Dir, "p.vsig");
            string[] lista = null;
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, Squares(Dir));
                Propriedades(app, mapa, lyr);
                CampoInfo pop = lyr.ti.getCampo("POP");
                Assert.False(lyr.ti.getCampo("DATA").visivel);
                Assert.Equal("População", pop.descricao);
                Assert.Equal(new[] { "0=zero", "10=dez" }, pop.lookup.items.Select(i => i.Chave + "=" + i.Texto).ToArray());
                // a list in the editing form, which shows a lookup's values only in one
                Assert.Equal(3, pop.tipoShow);
                Grava(app, vsig);

                // the field hidden from the attribute table; the table's active row edited with
                // the lookup's values (EditarRegisto), greyed outside an editing session
                Clica(app, Comando<RenleVan.UI.AttributeTable>(app));
                Espera(mapa);
                CtlAttributeTable tabela = (CtlAttributeTable)lyr.TabelaAtributos;
                DataGridView grelha = Ctl<DataGridView>(tabela, "dataGridView1");
                Assert.False(grelha.Columns["DATA"].Visible);
                // Row 1 is f1, whose POP is 10.
                grelha.CurrentCell = grelha.Rows[1].Cells["NOME"];
                ContextMenuStrip menu = tabela.ctxMenu.getContextMenu();
                ToolStripItem editar = menu.Items.Cast<ToolStripItem>().Single(i => i.Tag is RenleVan.UI.EditarRegisto);
                menu.Show(grelha, System.Drawing.Point.Empty);
                // Editing a record is unavailable before an editing session starts.
                Assert.False(editar.Enabled);
                // Starts editing, after which the menu item enables and opens FrmEditar.
                Clica(app, Comando<RenleVan.Edicao.Botoes.EdicaoIniciar>(app));
                menu.Show(grelha, System.Drawing.Point.Empty);
                editar.PerformClick();
                menu.Close();
                // The combo lists the lookup texts zero and dez, followed by the row's current
                // value, shown as dez for POP 10.
                Assert.Equal(new[] { "zero", "dez", "dez" }, lista);
            }, Responde(p =>
            {
                Control a = Separador(p, "Atributos", "ctlListaAtributos1");
                Ctl<CheckBox>(Ctl<ctlAtributo>(a, "DATA"), "chkVisivel").Checked = false;
                Control pop = Ctl<ctlAtributo>(a, "POP");
                Ctl<TextBox>(pop, "txtDescricao").Text = "População";
                Clica(pop, "btnLookup");
                Clica(a, "btnAplicar");
            }, f =>
            {
                if (f is RenleVan.Edicao.FrmEditar)
                {
                    // POP's values, then the row's
                    ComboBox c = f.Controls.Find("pnlControls", true)[0].Controls.OfType<ComboBox>().Single();
                    // The combo's items come first, and its displayed text is appended last.
                    lista = c.Items.Cast<object>().Select(i => i.ToString()).Concat(new[] { c.Text }).ToArray();
                    f.Close();
                    return true;
                }
                // frmLookups: two values
                Clica(f, "btnMais");
                Clica(f, "btnMais");
                Clica(f, "btnMais");
                // Three added rows minus one removed leave exactly two lookup items.
                Clica(f, "btnMenos");
                LookItem[] itens = Ctl<FlowLayoutPanel>(f, "pnlItems").Controls.Cast<LookItem>().ToArray();
                itens[0].Chave = "0";
                itens[0].Texto = "zero";
                itens[1].Chave = "10";
                itens[1].Texto = "dez";
                Clica(f, "btnAplicar");
                return true;
            }));

            Programa((app, mapa) =>
            {
                TabelaInfo ti = Lido<IVSVectorLayer>(app, vsig).ti;
                Assert.False(ti.getCampo("DATA").visivel);
                Assert.Equal("dez", ti.getCampo("POP").lookup.Texto("10"));
                Assert.Equal(3, ti.getCampo("POP").tipoShow);
            });
        }

        [Fact]
        public void FilterTabLeavesOnlyTheMatchingFeaturesAndABadFilterShowsTheProvidersMessage()
        {
            string vsig = Path.Combine(Dir, "p.vsig");
            string erro = null;
            int fundo = 0, quadrado = 0;
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, Squares(Dir));
                // (15, 5) falls between squares, so it gives the background colour. (5, 5) gives a
                // square's colour.
                fundo = Pixel(mapa, 15, 5);
                quadrado = Pixel(mapa, 5, 5);
                Propriedades(app, mapa, lyr);
                // The valid filter replaces the rejected one. Only features with POP 10 remain:
                // the f0 square at (5, 5) disappears while (25, 5) keeps its colour.
                Assert.Equal("[POP] = 10", lyr.Filtro);
                Assert.Equal(fundo, Pixel(mapa, 5, 5));
                Assert.Equal(quadrado, Pixel(mapa, 25, 5));
                Grava(app, vsig);
            }, Responde(p =>
            {
                Control c = Separador(p, "Filtro", "ctlFiltro1");
                // An incomplete expression makes the provider refuse it. Its message, starting
                // "Expressão Inválida", is captured in erro.
                Ctl<TextBox>(c, "txtFiltro").Text = "[POP] >";
                Clica(c, "btnAplicar");
                Ctl<TextBox>(c, "txtFiltro").Text = "[POP] = 10";
                Clica(c, "btnAplicar");
            }, f =>
            {
                erro = Mensagem(f);
                f.Close();
                return true;
            }));
            Assert.StartsWith("Expressão Inválida", erro);

            Programa((app, mapa) =>
            {
                Assert.Equal("[POP] = 10", Lido<IVSVectorLayer>(app, vsig).Filtro);
                Assert.Equal(fundo, Pixel((FrmMapa)app.mapaActivo, 5, 5));
                Assert.Equal(quadrado, Pixel((FrmMapa)app.mapaActivo, 25, 5));
            });
        }

        [Fact]
        public void LabelsTabDrawsAFieldOrAnExpressionAndIsKept()
        {
            string vsig = Path.Combine(Dir, "p.vsig");
            // Counts the dialog openings: the first sets the label field and the second an
            // expression.
            int vez = 0;
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, Squares(Dir));
                // No label is drawn before the tab is applied.
                Assert.Equal(0, Escuros(mapa, 25, 5));
                Propriedades(app, mapa, lyr);
                int comCampo = Escuros(mapa, 25, 5);
                Assert.True(comCampo > 0);
                Assert.Equal("NOME", lyr.LayerRotulo.LabelColumn);
                Propriedades(app, mapa, lyr);
                // "f1 (10)", longer than "f1"
                Assert.True(Escuros(mapa, 25, 5) > comCampo);
                VSLabelLayer rot = lyr.LayerRotulo;
                Assert.True(rot.Activo);
                Assert.True(rot.ExpressaoActiva);
                FeatureDataRow row = (FeatureDataRow)lyr.DataSourceVS.ExecuteSelect("", "").Tables[0].Rows[1];
                // Row 1 is f1 with POP 10, so the expression gives "f1 (10)".
                Assert.Equal("f1 (10)", rot.LabelStringDelegate(row));
                Grava(app, vsig);
            }, Responde(p =>
            {
                Control r = Separador(p, "Rótulos", "ctlRotulo1");
                if (vez++ == 0)
                {
                    Ctl<CheckBox>(r, "chkActivo").Checked = true;
                    Ctl<ComboBox>(r, "cboCampo").SelectedItem = "NOME";
                }
                else
                {
                    Ctl<RadioButton>(r, "rbExpressao").Checked = true;
                    Ctl<TextBox>(r, "txtExpressao").Text = "row[\"NOME\"] + \" (\" + row[\"POP\"] + \")\"";
                }
                Clica(r, "btnAplicar");
            }));

            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Lido<IVSVectorLayer>(app, vsig);
                FeatureDataRow row = (FeatureDataRow)lyr.DataSourceVS.ExecuteSelect("", "").Tables[0].Rows[1];
                Assert.True(lyr.LayerRotulo.Activo);
                Assert.Equal("f1 (10)", lyr.LayerRotulo.LabelStringDelegate(row));
                Assert.True(Escuros((FrmMapa)app.mapaActivo, 25, 5) > 0);
            });
        }

        [Fact]
        public void RasterTabShowsTheImageInfoAndAppliesItsTransparency()
        {
            // tiny.tif lies in Core/Data beside the test assembly.
            string tif = Path.Combine(Path.GetDirectoryName(typeof(PropriedadesTests).Assembly.Location), "Core", "Data", "tiny.tif");
            string[] tabs = null;
            string info = null;
            Programa((app, mapa) =>
            {
                IVSRasterLayer r = (IVSRasterLayer)LayerFactory.GetLayerFromFile(tif, app);
                mapa.TOC.AddData(r, true);
                Color antes = Color.FromArgb(Pixel(mapa, -5.5, 38.5));
                Propriedades(app, mapa, r);
                // A raster layer's dialog shows only the Dados and Raster tabs.
                Assert.Equal(new[] { "Dados", "Raster" }, tabs);
                Assert.Contains("GeoTIFF", info);
                Assert.Equal(0.5f, r.Transparency);
                // half way to the white map
                Color depois = Color.FromArgb(Pixel(mapa, -5.5, 38.5));
                // Half transparency over white moves each channel halfway to 255, within ±2 for
                // rounding. For example, R = 100 becomes about 177.
                Assert.InRange(depois.R, (antes.R + 255) / 2 - 2, (antes.R + 255) / 2 + 2);
            }, Responde(p =>
            {
                tabs = Ctl<TabControl>(p, "tabPropriedades").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray();
                Control c = Separador(p, "Raster", "ctlRaster1");
                info = Ctl<TextBox>(c, "txtInfo").Text;
                Ctl<NumericUpDown>(c, "nmTransparencia").Value = 50;
                Clica(c, "btnAplicar");
            }));
        }

        [Fact]
        public void DataTabRenamesTheLayerTurnsOnItsTipsAndLimitsItsScalesAndABadRangeIsRefused()
        {
            string vsig = Path.Combine(Dir, "p.vsig");
            string shp = Squares(Dir);
            string erro = null, origem = null, sistema = null;
            double escala = 0;
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Adiciona(mapa, shp);
                int quadrado = Pixel(mapa, 25, 5);
                escala = mapa.MapImage.GetEscala();
                Propriedades(app, mapa, lyr);
                Assert.Equal(lyr.Caminho, origem);
                // The squares carry no coordinate system, so the tab shows the not-defined text.
                Assert.Equal(Mensagens.NaoDefinido, sistema);
                Assert.Equal("Quadrados", lyr.LayerName);
                // The smallest scale is set to twice the current scale, so at the current view the
                // layer falls outside its range and is not drawn.
                Assert.Equal(escala * 2, lyr.MinVisible, 3);
                // not drawn below its smallest scale
                Assert.NotEqual(quadrado, Pixel(mapa, 25, 5));
                Grava(app, vsig);
            }, Responde(p =>
            {
                Control d = Separador(p, "Dados", "ctlDados1");
                origem = Ctl<TextBox>(d, "txtOrigem").Text;
                sistema = Ctl<TextBox>(d, "txtSistema").Text;
                Ctl<TextBox>(d, "txtNome").Text = "Quadrados";
                Ctl<CheckBox>(d, "chkDicas").Checked = true;
                // A non-number is refused with the scale-values message before the valid value is
                // applied.
                Ctl<TextBox>(d, "txtEscalaMin").Text = "abc";
                Clica(d, "btnAplicar");
                Ctl<TextBox>(d, "txtEscalaMin").Text = (escala * 2).ToString();
                Clica(d, "btnAplicar");
            }, f =>
            {
                erro = Mensagem(f);
                f.Close();
                return true;
            }));
            Assert.Equal(Mensagens.ValoresDeEscalaIncorrectos, erro);

            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Lido<IVSVectorLayer>(app, vsig);
                Assert.Equal("Quadrados", lyr.LayerName);
                Assert.Equal(escala * 2, lyr.MinVisible, 3);
                // The tips checkbox from the Dados tab is kept in the project.
                Assert.True(lyr.MostraToolTip);
            });
        }
    }
}
