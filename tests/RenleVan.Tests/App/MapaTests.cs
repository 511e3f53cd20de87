/*
 * Drives the running map program through its map window, layer list (TOC), explorer, ribbon
 * commands and dialogs, and checks each action by what the map, the TOC or the project holds
 * afterwards. Each test runs inside Programa from AppTest, which hands it the application and the
 * active FrmMapa. An optional second callback answers the dialogs the actions open, returning true
 * for each form it handles. User input is imitated by invoking the controls' protected On...
 * methods through reflection and by pumping the message loop, because drawing, tooltips, GPS
 * readings and the zoom history all settle later than the call that starts them. Espera is called
 * after each view change before anything is read back from the map.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.CSharp;
using OSGeo.OGR;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;
using RenleVan.Core.UI;
using RenleVan.Toolbox;
using RenleVan.UI;
using Xunit;
using BoundingBox = SharpMap.Geometries.BoundingBox;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Tests.App
{
    /// <summary>The map window and its commands.</summary>
    public class MapaTests : AppTest
    {
        /// <summary>Pumps the message loop for a while (the zoom history records a view once it rests).</summary>
        static void Aguarda(int ms)
        {
            // Waits by the wall clock rather than by a count of passes, so the delay is at least
            // ms even when DoEvents runs long. With ms = 500 the loop makes at most about fifty
            // passes of DoEvents plus a 10 ms sleep.
            DateTime fim = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fim)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static T Controlo<T>(Control c, string nome) where T : Control
        {
            // Find searches every descendant. Single throws when the name is missing or appears
            // twice, so a renamed or duplicated control fails the test at once.
            return (T)c.Controls.Find(nome, true).Single();
        }

        /// <summary>Calls a control's protected event method, as Windows Forms does for a user's action.</summary>
        static void Evento(object c, string metodo, EventArgs e)
        {
            // The method is found by name and by the exact runtime type of e, so a MouseEventArgs
            // selects the overload that takes a MouseEventArgs and a KeyEventArgs the one that
            // takes a KeyEventArgs. A null e would throw at GetType.
            c.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        static void Rato(Control c, string metodo, PointF p)
        {
            // The coordinates are truncated to whole pixels, and the event is always one
            // left-button click with no wheel delta.
            Evento(c, metodo, new MouseEventArgs(MouseButtons.Left, 1, (int)p.X, (int)p.Y, 0));
        }

        /// <summary>
        /// Sets a view as a separate history entry: zoom, wait for the drawing, then rest 500 ms so
        /// the history records this view before the next one.
        /// </summary>
        static void Vista(FrmMapa mapa, BoundingBox b)
        {
            mapa.MapImage.ZoomToBox(b);
            Espera(mapa);
            Aguarda(500);
        }

        static void MesmaVista(BoundingBox esperada, BoundingBox b)
        {
            // Each edge is compared within 1e-6 rather than exactly, because a view restored from
            // history passes through conversions again. The assertion message shows both boxes.
            Assert.True(Math.Abs(esperada.Left - b.Left) < 1e-6 && Math.Abs(esperada.Right - b.Right) < 1e-6
                && Math.Abs(esperada.Bottom - b.Bottom) < 1e-6 && Math.Abs(esperada.Top - b.Top) < 1e-6, esperada + " <> " + b);
        }

        [Fact]
        public void ExplorerListsTheFolderAndAddsWhatIsOpenedOrDropped()
        {
            // The folder gets a point shapefile and a DXF drawing with one line. The explorer
            // splits the drawing into one entry per geometry kind and lists those before the
            // shapefile.
            Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(1 2)");
            using (DataSource ds = Ogr.GetDriverByName("DXF").CreateDataSource(Path.Combine(Dir, "planta.dxf"), new string[0]))
            using (Layer l = ds.CreateLayer("entities", null, wkbGeometryType.wkbUnknown, new string[0]))
            using (Feature f = new Feature(l.GetLayerDefn()))
            {
                f.SetGeometry(OgrGeometry("LINESTRING(0 0,10 10)"));
                l.CreateFeature(f);
            }
            Programa((app, mapa) =>
            {
                CtlExplorer explorador = Controlo<CtlExplorer>(mapa, "frmExplorer1");
                explorador.MostraPasta(Dir);
                ListViewItem[] itens = explorador.lstItems.Items.Cast<ListViewItem>().ToArray();
                // Only the #Line entry holds the drawing's line, and its type column reads
                // LineString.
                Assert.Equal(new[] { "planta.dxf#Point", "planta.dxf#Line", "planta.dxf#Polygon", "planta.dxf#Text", "pontos" }, itens.Select(i => i.Text));
                Assert.Equal("LineString", itens[1].SubItems[1].Text);

                // the shapefile by a double click, the drawing's lines dropped on the layer list
                itens[4].Selected = true;
                Evento(explorador.lstItems, "OnDoubleClick", EventArgs.Empty);
                // The DataObject wraps the ListViewItem itself, which is what the TOC's drop
                // handler unpacks. The double click and the drop are two separate ways of adding a
                // layer.
                Evento(mapa.TOC, "OnDragDrop", new DragEventArgs(new DataObject(itens[1]), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Espera(mapa);
                // The TOC order is checked exactly. The map's layers are only checked to contain
                // both names, because that collection can also hold label layers (see the desenho
                // filter in the TOC test).
                Assert.Equal(new[] { "planta.dxf#Line", "pontos" }, mapa.TOC.lstLayers.Select(l => l.Vslyr.LayerName));
                Assert.Subset(new HashSet<string>(mapa.MapImage.Layers.Select(l => l.LayerName)), new HashSet<string> { "planta.dxf#Line", "pontos" });
            });
        }

        [Fact]
        public void ZoomHistoryStepsBackAndForwardAndANewViewDropsTheViewsAhead()
        {
            // Views A, then B. Back returns to A and enables forward, and forward returns to B.
            // Going back to A and then setting a new view C must drop B, so forward is off and
            // back leads to A.
            Programa((app, mapa) =>
            {
                Adiciona(mapa, Squares(Dir));
                HistoricoRetroceder atras = Comando<HistoricoRetroceder>(app);
                HistoricoAvancar frente = Comando<HistoricoAvancar>(app);
                Vista(mapa, new BoundingBox(0, 0, 10, 10));
                BoundingBox a = mapa.MapImage.Envelope;
                Vista(mapa, new BoundingBox(20, 0, 30, 10));
                BoundingBox b = mapa.MapImage.Envelope;
                Assert.True(atras.Enabled);
                Assert.False(frente.Enabled);

                Clica(app, atras);
                Espera(mapa);
                MesmaVista(a, mapa.MapImage.Envelope);
                Assert.True(frente.Enabled);
                Clica(app, frente);
                Espera(mapa);
                MesmaVista(b, mapa.MapImage.Envelope);
                Assert.False(frente.Enabled);

                Clica(app, atras);
                Espera(mapa);
                // Lets the restored view A rest before C is set, so C is recorded as following A.
                Aguarda(500);
                Vista(mapa, new BoundingBox(40, 0, 50, 10));
                Assert.False(frente.Enabled);
                Clica(app, atras);
                Espera(mapa);
                // Back from C lands on A, not B, which shows the new view replaced the entries
                // ahead of it.
                MesmaVista(a, mapa.MapImage.Envelope);
            });
        }

        [Fact]
        public void BookmarkAddedIsSavedWithTheProjectAndJumpedTo()
        {
            // Two runs of the program. The first adds a bookmark named meio through FrmBookmarks
            // and saves the project to b.vsig. The second opens that project, zooms out wide, and
            // jumps to the bookmark from the ribbon.
            string vsig = Path.Combine(Dir, "b.vsig");
            // Carry the bookmarked view's centre and width from the first run into the second
            // run's assertions.
            Point centro = null;
            double largura = 0;
            Programa((app, mapa) =>
            {
                Adiciona(mapa, Squares(Dir));
                Vista(mapa, new BoundingBox(20, 0, 30, 10));
                centro = mapa.MapImage.Center;
                largura = mapa.MapImage.Envelope.Width;
                Clica(app, Comando<BookmarkGerir>(app));
                // Only one bookmark exists although Adicionar was clicked twice, because the first
                // click came before a name was typed.
                Assert.Equal(new[] { "meio" }, mapa.Bookmarks.Select(b => b.nome));

                using (XmlWriter wr = XmlWriter.Create(vsig))
                {
                    // GravaProjecto writes only the content under the root, so the root element is
                    // opened and closed here.
                    wr.WriteStartElement("RenleVan");
                    app.GravaProjecto(wr);
                    wr.WriteEndElement();
                }
            }, f =>
            {
                if (!(f is FrmBookmarks))
                    return false;
                // no bookmark without a name
                Controlo<Button>(f, "btnAdicionar").PerformClick();
                Controlo<TextBox>(f, "txtNome").Text = "meio";
                Controlo<Button>(f, "btnAdicionar").PerformClick();
                return true;
            });
            Programa((app, mapa) =>
            {
                // Loads the project into app and makes its map the active one, read back on the
                // next line.
                Program.AbreProjecto(app, vsig);
                FrmMapa m = (FrmMapa)app.mapaActivo;
                Vista(m, new BoundingBox(0, 0, 50, 10));

                RibbonButton rb = (RibbonButton)Comando<BookmarkConsultar>(app).AssociatedComponent;
                // The pointer enters the ribbon button before its dropdown is read, as it would
                // for a user opening it.
                Evento(rb.ToolStripItem, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(new[] { "meio" }, rb.DropDownItems.Select(i => i.Text));
                rb.DropDownItems[0].ToolStripItem.PerformClick();
                Espera(m);
                Assert.Equal(centro, m.MapImage.Center);
                // The centre must match exactly, while the width is compared to six decimal
                // places.
                Assert.Equal(largura, m.MapImage.Envelope.Width, 6);
            });
        }

        [Fact]
        public void MapTipShowsTheDescriptionOfTheFeatureUnderTheCursor()
        {
            Programa((app, mapa) =>
            {
                IVSVectorLayer q = Adiciona(mapa, Squares(Dir));
                q.MostraToolTip = true;
                string dica = null;
                // With OwnerDraw the tooltip raises Draw, which the test uses to capture the exact
                // text that would be shown.
                mapa.MapTip.OwnerDraw = true;
                mapa.MapTip.Draw += (s, e) => dica = e.ToolTipText;

                Clica(app, Comando<Dicas>(app));
                // World point (25, 5) lies in the square whose NOME is f1. The expected text is
                // the layer name, a newline, " - ", the field's description, " : f1" and a
                // newline.
                Rato((Control)mapa.MapImage, "OnMouseMove", mapa.MapImage.WorldToImage(new Point(25, 5)));
                Aguarda(300);
                Assert.Equal("quadrados\n - " + q.ti.campoDesc.descricao + " : f1\n", dica);
            });
        }

        [Fact]
        public void MeasureReportsTheLineDrawnByClicksAfterAnEscape()
        {
            Programa((app, mapa) =>
            {
                Adiciona(mapa, Squares(Dir));
                GDIMapControl c = (GDIMapControl)mapa.MapImage;
                double[] medida = null;
                // MapMeasured reports the last segment, the running total, and the area and
                // perimeter of the closed shape.
                c.MapMeasured += (m, segmento, total, area, perimetro) => medida = new[] { segmento, total, area, perimetro };
                // A(100,300), B(400,300) and C(400,100) form a right angle at B: AB is 300 pixels
                // across and BC is 200 pixels up. In world units the area is therefore AB·BC/2 and
                // the perimeter is AB+BC+CA.
                PointF[] px = { new PointF(100, 300), new PointF(400, 300), new PointF(400, 100) };
                Point[] w = px.Select(p => c.ImageToWorld(p)).ToArray();
                double ab = w[0].Distance(w[1]), bc = w[1].Distance(w[2]);

                // an Escape over the map while nothing is measured cancels no later measure
                Evento(c, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Clica(app, Comando<Medir>(app));
                // runs while the line is tracked: the release of the first press, two clicks, a double click
                c.BeginInvoke((MethodInvoker)delegate
                {
                    Rato(c, "OnMouseUp", px[0]);
                    Rato(c, "OnMouseMove", px[1]);
                    Rato(c, "OnMouseUp", px[1]);
                    Rato(c, "OnMouseMove", px[2]);
                    Rato(c, "OnMouseUp", px[2]);
                    // A second release at C, as the second press of a double click produces.
                    Rato(c, "OnMouseUp", px[2]);
                    Evento(c, "OnDoubleClick", EventArgs.Empty);
                });
                // Starts the measure at A. Because this call does not return before the queued
                // double click ends tracking, the assertions below already see the finished
                // measure.
                Rato(c, "OnMouseDown", px[0]);

                Assert.False(c.IsTracking);
                // The last segment is BC, the one ended by the double click.
                Assert.Equal(bc, medida[0], 6);
                Assert.Equal(ab + bc, medida[1], 6);
                Assert.Equal(ab * bc / 2, medida[2], 6);
                Assert.Equal(ab + bc + w[2].Distance(w[0]), medida[3], 6);
                // The status bar shows the total with two decimals.
                Assert.Contains((ab + bc).ToString("F2"), ((FrmMain)app.MainForm).lblMedidas.Text);
            });
        }

        [Fact]
        public void MapPropertiesApplyTheSelectionColourTheNameTheOrderAndTheRibbon()
        {
            IVSVectorLayer q = null;
            // Set inside the FrmMapProps callback and checked back in the map callback once the
            // dialog has closed.
            Exception descer = null;
            Programa((app, mapa) =>
            {
                q = Adiciona(mapa, Squares(Dir));
                Clica(app, Comando<NewMap>(app));
                FrmMapa segundo = (FrmMapa)app.Mapas[1];
                app.mapaActivo = mapa;
                // Opens FrmMapProps. The dialog callback runs before PerformClick returns, so
                // every assertion below sees its changes.
                mapa.ctxMapa.Items["propriedadesToolStripMenuItem"].PerformClick();

                Assert.Null(descer);
                // The second map was moved up, so it now comes first in app.Mapas.
                Assert.Equal(new IFrmMapa[] { segundo, mapa }, app.Mapas);
                Assert.Equal("Vista", segundo.Nome);
                // Red at opacity 50 becomes alpha 128 in the first map's selection colour, held by
                // the layer's first legend.
                Assert.Equal(Color.FromArgb(128, Color.Red).ToArgb(), q.LyrLeg.Legends[0].corSel.ToArgb());
                // Unticking the Dicas node in the interface tree hides that command's ribbon item.
                Assert.False(((RibbonItem)Comando<Dicas>(app).AssociatedComponent).ToolStripItem.Visible);
            }, f =>
            {
                if (!(f is FrmMapProps))
                    return false;
                // the interface: hide a command
                TreeView comandos = Controlo<TabPage>(f, "tpConfigUI").Controls.OfType<FrmConfigUI>().Single().Controls.OfType<TreeView>().Single();
                // Groups sit at the first level of the tree and commands beneath them, each node
                // tagged with its command object. Single picks the one for Dicas.
                comandos.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Tag is Dicas).Checked = false;
                // the maps: the first one's selection colour, then the second one up and renamed
                Controlo<TabControl>(f, "tcConfig").SelectedTab = Controlo<TabPage>(f, "tpMapas");
                ListBox mapas = Controlo<ListBox>(f, "lstMapas");
                // SelectedIndex -1 leaves no map chosen for the move-down button.
                mapas.SelectedIndex = -1;
                descer = Record.Exception(() => Controlo<Button>(f, "btnMapDown").PerformClick());   // no map chosen: none moves
                mapas.SelectedIndex = 0;
                Controlo<Panel>(f, "pnlCorSeleccao").BackColor = Color.Red;
                Controlo<NumericUpDown>(f, "nmOpacidade").Value = 50;
                // Applies the colour to map 0 before the selection changes, so only the first
                // map's layers get it.
                Controlo<Button>(f, "btnAplicarMapas").PerformClick();
                mapas.SelectedIndex = 1;
                Controlo<Button>(f, "btnMapUp").PerformClick();
                // The name goes to the map selected at that moment, the second one, now in first
                // place.
                Controlo<TextBox>(f, "txtNomeMapa").Text = "Vista";
                Controlo<Button>(f, "btnOKMapas").PerformClick();
                return true;
            });
        }

        [Fact]
        public void TocCommandsMoveZoomToDuplicateAndRemoveTheActiveLayer()
        {
            Programa((app, mapa) =>
            {
                Adiciona(mapa, Squares(Dir));
                Adiciona(mapa, Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(1 2)", "POINT(3 4)"));
                ContextMenuStrip menu = mapa.TOC.ContextMenuStrip;
                Action<string> escolhe = texto =>
                {
                    menu.Show(mapa.TOC, new System.Drawing.Point(5, 5));
                    menu.Items.Cast<ToolStripItem>().Single(i => i.Text == texto).PerformClick();
                    menu.Close();
                    Espera(mapa);
                };
                // The TOC lists the top layer first, while the map's collection holds the bottom
                // layer first, so the two strings come out reversed. Label layers are left out of
                // the drawing order.
                Func<string> toc = () => string.Join(",", mapa.TOC.lstLayers.Select(l => l.Vslyr.LayerName));
                Func<string> desenho = () => string.Join(",", mapa.MapImage.Layers.Where(l => !(l is VSLabelLayer)).Select(l => l.LayerName));
                // the first item is what a double click on a layer does
                Assert.IsType<RenleVan.UI.LayerProperties>(menu.Items[0].Tag);

                // Row 1 is quadrados, added first and listed under pontos.
                mapa.TOC.LayerActivo = mapa.TOC.lstLayers[1];
                escolhe("Subir");
                Assert.Equal("quadrados,pontos", toc());
                Assert.Equal("pontos,quadrados", desenho());
                // quadrados is already on top, so a second Subir changes nothing.
                escolhe("Subir");
                Assert.Equal("quadrados,pontos", toc());
                escolhe("Descer");
                Assert.Equal("pontos,quadrados", toc());
                Assert.Equal("quadrados,pontos", desenho());

                // Row 0 is now pontos, whose points are (1,2) and (3,4). The zoom must cover them
                // and stay narrower than 10 units.
                mapa.TOC.LayerActivo = mapa.TOC.lstLayers[0];
                escolhe("Zoom ao layer");
                Assert.True(mapa.MapImage.Envelope.Contains(new BoundingBox(1, 2, 3, 4)));
                Assert.True(mapa.MapImage.Envelope.Width < 10);

                escolhe("Duplicar");
                // The copy is named "Copia de pontos" and goes to the bottom of the TOC, so it is
                // drawn first.
                Assert.Equal("pontos,quadrados,Copia de pontos", toc());
                Assert.Equal("Copia de pontos,quadrados,pontos", desenho());

                // Remover takes away the active layer, pontos, and leaves no layer active.
                escolhe("Remover");
                Assert.Equal("quadrados,Copia de pontos", toc());
                Assert.Equal("Copia de pontos,quadrados", desenho());
                Assert.Null(mapa.TOC.LayerActivo);
            });
        }

        [Fact]
        public void SearchFindsTheValueInTheLayersAskedForAndShowsIt()
        {
            // One entry per search scope, each holding the result rows as layer:value.
            List<string> achados = new List<string>();
            Programa((app, mapa) =>
            {
                Adiciona(mapa, Squares(Dir));
                Adiciona(mapa, Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(1 2)", "POINT(3 4)"));
                // Row 1 is quadrados. Unticking hides it, which the Visiveis scope must respect.
                mapa.TOC.lstLayers[1].chkLayerName.Checked = false;   // quadrados hidden
                // a view asked for while the map draws is applied after the drawing
                Espera(mapa);
                Aguarda(300);
                Clica(app, Comando<Procurar>(app));
                DateTime fim = DateTime.Now.AddSeconds(10);
                // Waits up to 10 s for the three searches the dialog callback makes, pumping
                // messages so the dialog can run.
                while (achados.Count < 3 && DateTime.Now < fim)
                    Application.DoEvents();
                Espera(mapa);

                Assert.Equal(new[] { "pontos:f1 quadrados:f1", "pontos:f1", "pontos:f1" }, achados);
                // The first result, pontos's f1, is the point (3 4). Selecting it before closing
                // the dialog centres the map there.
                Assert.Equal(new Point(3, 4), mapa.MapImage.Center);
            }, f =>
            {
                if (!(f is FrmProcurar))
                    return false;
                ComboBox onde = f.Controls.OfType<ComboBox>().Single();
                ListView resultados = f.Controls.OfType<ListView>().Single();
                f.Controls.OfType<TextBox>().Single().Text = "F1";
                // all layers, the chosen one (pontos, the active one, chosen at the start), the visible ones
                foreach (string tipo in new[] { "Todos", "pontos", "Visiveis" })
                {
                    // The combo holds objects, so the item is matched by its ToString.
                    onde.SelectedItem = onde.Items.Cast<object>().Single(i => i.ToString() == tipo);
                    ((Button)f.AcceptButton).PerformClick();
                    // Column 0 holds the layer name and subitem 2 the matched value.
                    achados.Add(string.Join(" ", resultados.Items.Cast<ListViewItem>().Select(i => i.Text + ":" + i.SubItems[2].Text)));
                }
                resultados.Items[0].Selected = true;
                f.Close();
                return true;
            });
        }

        [Fact]
        public void GpsFixIsShownAtItsPlaceInTheMapsCoordinateSystem()
        {
            // Two points in projected coordinates, with a .prj written beside them, give the map
            // the layer's coordinate system.
            string shp = Shapefile(Dir, "pt", wkbGeometryType.wkbPoint, "POINT(-87000 -107000)", "POINT(-88000 -106000)");
            File.WriteAllText(Path.ChangeExtension(shp, ".prj"), EpsgWkt(3763));
            // 38°42' N, 9°08.4' W (38.7, -9.14): -87591.527, -107013.830 in PT-TM06 (cs2cs)
            string gga = "GPGGA,123519,3842.000,N,00908.400,W,1,08,0.9,45.4,M,46.9,M,,";
            string nmea = Path.Combine(Dir, "gps.nmea");
            // a fix a second, from the file the setting names (the program starts its GPS in ApplicationUI.Init)
            File.WriteAllText(nmea, string.Concat(Enumerable.Repeat("$" + gga + "*" + gga.Aggregate(0, (x, ch) => x ^ ch).ToString("X2") + "\n", 30)));
            // Names the file the program reads GPS sentences from. It is cleared in finally so
            // later tests start without it.
            Environment.SetEnvironmentVariable("RENLEVAN_GPS", nmea);
            try
            {
                Programa((app, mapa) =>
                {
                    Adiciona(mapa, shp);
                    mapa.pt_gps = null;   // a fix shown before the layer gave the map its coordinate system
                    DateTime fim = DateTime.Now.AddSeconds(10);
                    // Polls for up to 10 s until a new position arrives in the map's coordinate
                    // system.
                    while (mapa.pt_gps == null && DateTime.Now < fim)
                        Aguarda(100);
                    // Each coordinate must be within ±1 of the projected position.
                    Assert.InRange(mapa.pt_gps.X, -87592.5, -87590.5);
                    Assert.InRange(mapa.pt_gps.Y, -107014.8, -107012.8);
                    Assert.Contains(mapa.pt_gps.X.ToString("F2"), ((FrmMain)app.MainForm).lblGPS.Text);

                    // following the GPS, a fix just above the view brings the view to it
                    Point fixo = mapa.pt_gps;
                    mapa.GPSPan = true;
                    // Centres the view 0.6 of its height below the point. The top edge is only 0.5
                    // of the height above the centre, so the point lies just outside it.
                    mapa.MapImage.CenterAt(new Point(fixo.X, fixo.Y - 0.6 * mapa.MapImage.Envelope.Height));
                    Espera(mapa);
                    fim = DateTime.Now.AddSeconds(5);
                    while (mapa.MapImage.Center.Y < fixo.Y - 1 && DateTime.Now < fim)
                        Aguarda(100);
                    // The view must come back to the point's Y, to one decimal.
                    Assert.Equal(fixo.Y, mapa.MapImage.Center.Y, 1);
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("RENLEVAN_GPS", null);
            }
        }

        [Fact]
        public void MapRedrawnWithClearedBuffersWhileItDrawsShowsNoError()
        {
            Programa((app, mapa) =>
            {
                Adiciona(mapa, Squares(Dir));
                // as editing stops with Yes: the map draws (Mono redraws it as the question closes), its
                // drawn layers wait for the UI thread, which saves and then redraws with cleared buffers
                mapa.MapImage.Refresh();
                Thread.Sleep(300);
                mapa.MapImage.Refresh(true);
                Espera(mapa);
                Assert.False(Controlo<PictureBox>(mapa, "imgErro").Visible);
            });
        }

        /// <summary>A tool that keeps where the wheel turned.</summary>
        class Roda : IMapTool
        {
            /// <summary>
            /// Set only by MouseWheel, in control pixels.
            /// </summary>
            public System.Drawing.Point Local;
            public void MouseWheel(IMapControl c, MouseEventArgs e, Point pt) { Local = e.Location; }
            public void MouseDown(IMapControl c, MouseEventArgs e, Point pt) { }
            public void MouseUp(IMapControl c, MouseEventArgs e, Point pt) { }
            public void MouseMove(IMapControl c, MouseEventArgs e, Point pt) { }
            public void MouseEnter(IMapControl c) { }
            public void MouseLeave(IMapControl c) { }
            public Cursor MapCursor { get { return Cursors.Default; } }
        }

        [Fact]
        public void WheelTurnedDownOverTheMapZoomsOutAndTheToolGetsThePointInTheMap()
        {
            Programa((app, mapa) =>
            {
                Adiciona(mapa, Squares(Dir));
                Espera(mapa);
                GDIMapControl c = (GDIMapControl)mapa.MapImage;
                Roda roda = new Roda();
                c.ActiveTool = roda;
                BoundingBox antes = c.Envelope;
                // WM_MOUSEWHEEL as Windows hands it to a 64-bit process: one notch down (-120) in
                // WParam's high word, the cursor's screen position in LParam
                System.Drawing.Point ecra = c.PointToScreen(new System.Drawing.Point(100, 50));
                Message m = Message.Create(c.Handle, 0x020A, new IntPtr(0xFF880000L), new IntPtr(ecra.Y << 16 | ecra.X));
                ((IMessageFilter)c).PreFilterMessage(ref m);
                Aguarda(700);
                Espera(mapa);
                Assert.True(c.Envelope.Width > antes.Width, c.Envelope.ToString());
                // The tool receives the client point (100, 50), converted back from the screen
                // position packed into LParam.
                Assert.Equal(new System.Drawing.Point(100, 50), roda.Local);
            });
        }

        /// <summary>A layer that takes ten seconds to draw.</summary>
        class Lento : SharpMap.Layers.Layer, SharpMap.Layers.IGdiRasterLayer
        {
            public override BoundingBox Envelope { get { return new BoundingBox(0, 0, 10, 10); } }
            /// <summary>
            /// Returns itself rather than a copy.
            /// </summary>
            public override object Clone() { return this; }
            /// <summary>
            /// Ignores parcial and sleeps 10 s, so the drawing is certainly still running when it
            /// is cancelled.
            /// </summary>
            public void DrawToGraphics(SharpMap.Map m, BoundingBox e, Graphics g, EventHandler parcial) { Thread.Sleep(10000); }
        }

        [Fact]
        public void DrawingCancelledOnAMapControlOutsideTheProgramEnds()
        {
            // A bare Form hosts the control, with none of the program's windows or services around
            // it.
            using (Form f = new Form())
            {
                GDIMapControl c = new GDIMapControl { Dock = DockStyle.Fill };
                f.Controls.Add(c);
                f.Show();
                c.Map.Layers.Add(new Lento());
                c.ZoomToBox(new BoundingBox(0, 0, 10, 10));
                Aguarda(300);
                // After 300 ms the ten-second layer is still drawing.
                Assert.True(c.IsRenderering);
                c.CancelRenderer();
                Aguarda(1000);
                // Drawing must stop within a second of the cancel, long before the layer's sleep
                // ends.
                Assert.False(c.IsRenderering);
            }
        }

        [Fact]
        public void LayerErrorsAreListedFromTheErrorIcon()
        {
            string lido = null;
            Programa((app, mapa) =>
            {
                IVSVectorLayer q = Adiciona(mapa, Squares(Dir));
                PictureBox icone = Controlo<PictureBox>(mapa, "imgErro");
                // Records the error against layer q, which makes the error icon show.
                mapa.NotificaErro(q, new IOException("sem ficheiro"));
                Assert.True(icone.Visible);

                // The click opens FrmErrosAplicacao, whose single row reads "layer: message". The
                // icon hides once the errors have been listed.
                Evento(icone, "OnClick", EventArgs.Empty);
                Assert.Equal("quadrados: sem ficheiro", lido);
                Assert.False(icone.Visible);
            }, f =>
            {
                if (!(f is FrmErrosAplicacao))
                    return false;
                ListViewItem erro = f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single();
                lido = erro.SubItems[1].Text;
                f.Close();
                return true;
            });
        }

        [Fact]
        public void PluginInThePluginsFolderPutsItsCommandOnTheRibbon()
        {
            // The plugins folder beside the executable. It is deleted at the end only when this
            // test created it.
            string pasta = Path.Combine(Application.StartupPath, "plugins");
            bool nova = !Directory.Exists(pasta);
            // A unique file name on every run, so no earlier test assembly is picked up in its
            // place.
            string dll = Path.Combine(NewDir(pasta), "teste" + Guid.NewGuid().ToString("N") + ".dll");
            try
            {
                // The source holds a plugin that loads itself (AutoLoad true) and records that
                // Load ran, plus an empty BaseCommand subclass for the ribbon.
                string codigo = "namespace PluginTeste {"
                    + " public class Plugin : RenleVan.Core.Plugin.IPlugin {"
                    + "  bool carregado;"
                    + "  public string Name { get { return \"Teste\"; } }"
                    + "  public string Description { get { return \"\"; } }"
                    + "  public bool Loaded { get { return carregado; } }"
                    + "  public bool AutoLoad { get { return true; } }"
                    + "  public void Load(RenleVan.Core.IApplicationUI app) { carregado = true; }"
                    + "  public override string ToString() { return Name; } }"
                    + " public class Comando : RenleVan.Core.UI.BaseCommand { } }";
                // References the core assembly, found through ICommand, and SharpMap's assembly.
                CompilerParameters cp = new CompilerParameters(new[] { "System.dll", "System.Drawing.dll", "System.Windows.Forms.dll", "System.Xml.dll",
                    typeof(ICommand).Assembly.Location, typeof(SharpMap.Map).Assembly.Location }, dll);
                CompilerResults r = new CSharpCodeProvider().CompileAssemblyFromSource(cp, codigo);
                // Warnings are ignored, and the compile errors are listed in the failure message.
                Assert.Empty(r.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));

                Programa((app, mapa) =>
                {
                    // Loading happens at program start, and the command is registered under its
                    // full class name.
                    Assert.True(app.Plugins.pluginNames["Teste"].Loaded);
                    ICommand c = app.allCommandsByClasse["PluginTeste.Comando"];
                    // A ToolStripItem with an owner has been placed on the ribbon.
                    Assert.NotNull(((RibbonItem)c.AssociatedComponent).ToolStripItem.Owner);
                });
            }
            finally
            {
                File.Delete(dll);
                if (nova)
                    Directory.Delete(pasta, true);
            }
        }
    }
}
