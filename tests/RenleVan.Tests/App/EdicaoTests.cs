/*
 * Runs the program's editing tools end to end. Each test writes a shapefile, runs a job through
 * AppTest.Programa, starts editing with Edita, works the map with simulated mouse events and
 * map-menu clicks, stops with Termina, and then reads the file back with Le as sorted "NOME WKT"
 * strings. Mouse positions are given in world units: Vista sets the view to one unit a pixel, so
 * WorldToImage lands whole world points on whole pixels before Rato rounds them. Dialogs that the
 * tools open reach the function Responde builds, which Programa's timer calls. Helpers wait for
 * drawing between steps, because the map control takes no input while it draws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using OSGeo.OGR;
using OSGeo.OSR;
using RenleVan.Core.Layers;
using RenleVan.Edicao;
using RenleVan.Edicao.Botoes;
using RenleVan.Edicao.Funcoes;
using RenleVan.Toolbox;
using Xunit;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Tests.App
{
    /// <summary>
    /// Editing a layer in the program: the editing buttons, the map's mouse (given to the map
    /// control as it gets it) and menu, the editing forms, and the edits saved when editing stops.
    /// </summary>
    public class EdicaoTests : AppTest
    {
        /// <summary>
        /// Two 100 by 100 squares, one at x 0..100 and one at x 200..300. The empty strip between
        /// them, for example the point (150, 50), is where a click chooses nothing.
        /// </summary>
        const string Quadrados = "POLYGON((0 0,0 100,100 100,100 0,0 0))";
        const string Quadrado2 = "POLYGON((200 0,200 100,300 100,300 0,200 0))";

        /// <summary>
        /// Shows the map at one unit a pixel with (esquerda, topo) at the top-left corner, so each
        /// whole world point falls on a whole pixel.
        /// </summary>
        internal static void Vista(FrmMapa mapa, double esquerda, double topo)
        {
            // The map takes the control's size when it draws, and a zoom asked for while it drew
            // (the first layer's) is applied a moment after.
            Assenta(mapa);
            // A refresh between two waits makes the map take the control's current size before
            // that size is read for the zoom.
            mapa.mapControl1.Refresh();
            Assenta(mapa);
            // Worked example for a control of 600 by 400 pixels with (-50, 150): the centre
            // becomes (250, -50) and the width 600 world units, so 600 units fill 600 pixels.
            Size s = mapa.mapControl1.GetMap().Size;
            mapa.mapControl1.ZoomTo(new Point(esquerda + s.Width / 2.0, topo - s.Height / 2.0), s.Width);
            mapa.mapControl1.Refresh();
            Assenta(mapa);
            // The rounding in Rato and the one-unit offsets the tests use near vertices depend on
            // this one-unit-a-pixel scale.
            Assert.Equal(1, mapa.mapControl1.PixelWidth);
        }

        /// <summary>Waits until the map has drawn and its timers have had their turn.</summary>
        internal static void Assenta(FrmMapa mapa)
        {
            // Waits at least 250 ms even when nothing draws, and then for as long as the control
            // renders. DoEvents lets timers and queued invocations run meanwhile.
            DateTime fim = DateTime.Now.AddMilliseconds(250);
            while (DateTime.Now < fim || mapa.mapControl1.IsRenderering)
                Application.DoEvents();
        }

        /// <summary>The map control's own mouse handling (OnMouseMove, OnMouseDown, OnMouseUp) at (x, y).</summary>
        internal static void Rato(FrmMapa mapa, string evento, double x, double y, MouseButtons botao = MouseButtons.Left, bool espera = true)
        {
            // Escolhe passes false because it must send the press at once. A wait pumps messages,
            // and that would run the move and release it has queued before the press.
            if (espera)
                Espera(mapa);   // the map control takes no input while it draws
            // At one unit a pixel with (-50, 150) at the top-left corner, the world point (50, 50)
            // becomes pixel (100, 100).
            PointF p = mapa.mapControl1.WorldToImage(new Point(x, y));
            // Calls the protected Control.OnMouseMove, OnMouseDown or OnMouseUp by reflection, so
            // the map control's own handlers run without a real cursor. The click count is 0 for a
            // move and 1 for a press or release, and the wheel delta is 0.
            typeof(Control).GetMethod("OnMouse" + evento, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mapa.mapControl1,
                new object[] { new MouseEventArgs(botao, evento == "Move" ? 0 : 1, (int)Math.Round(p.X), (int)Math.Round(p.Y), 0) });
        }

        /// <summary>
        /// A click as a real mouse makes it: the cursor first moves over the point with no button
        /// held, then presses and releases there.
        /// </summary>
        internal static void Clique(FrmMapa mapa, double x, double y, MouseButtons botao = MouseButtons.Left)
        {
            Rato(mapa, "Move", x, y, MouseButtons.None);
            Rato(mapa, "Down", x, y, botao);
            Rato(mapa, "Up", x, y, botao);
            // Waits for any redraw the click started, so the next step is not sent to a control
            // that is drawing.
            Espera(mapa);
        }

        /// <summary>
        /// A drag as a real mouse makes it: a press at the start, two moves with the button held,
        /// and a release at the end.
        /// </summary>
        internal static void Arrasta(FrmMapa mapa, double x0, double y0, double x1, double y1)
        {
            Rato(mapa, "Move", x0, y0, MouseButtons.None);
            Rato(mapa, "Down", x0, y0);
            // The midpoint gives the tool a move between the press and the end. For (50, 50) to
            // (80, 60) the midpoint is (65, 55).
            Rato(mapa, "Move", (x0 + x1) / 2, (y0 + y1) / 2);
            Rato(mapa, "Move", x1, y1);
            Rato(mapa, "Up", x1, y1);
            Espera(mapa);
        }

        /// <summary>
        /// A press at (x0, y0) and release at (x1, y1) with the Selecionar tool: the map control
        /// tracks the box inside the press, so the move and release are queued before it (and
        /// wait, as the others, for the map to draw: a release while it draws is lost).
        /// </summary>
        internal static void Escolhe(ApplicationUI app, FrmMapa mapa, double x0, double y0, double x1, double y1)
        {
            // Switches to the Selecionar tool first, so the press is taken as a choice and not by
            // the tool that was active before.
            Clica(app, Comando<Selecionar>(app));
            Rato(mapa, "Move", x0, y0, MouseButtons.None);
            // BeginInvoke only queues the move and release. They run when the press handler pumps
            // messages while it tracks the box.
            mapa.BeginInvoke(new MethodInvoker(() => { Rato(mapa, "Move", x1, y1); Rato(mapa, "Up", x1, y1); }));
            // No wait before this press: Espera calls DoEvents, which would run the queued move
            // and release first.
            Rato(mapa, "Down", x0, y0, MouseButtons.Left, false);
            Espera(mapa);
        }

        /// <summary>The map menu's item, clicked with the menu opened at (x, y), or with its corner at canto.</summary>
        internal static void Menu(FrmMapa mapa, string item, double x, double y, Point canto = null)
        {
            // The right click gives the active tool the position first, so items that depend on
            // the cursor, such as the vertex under it, match the point.
            Clique(mapa, x, y, MouseButtons.Right);
            // With no canto the menu opens at the clicked point. A canto shows it elsewhere while
            // the tool keeps the clicked point.
            PointF p = mapa.mapControl1.WorldToImage(canto ?? new Point(x, y));
            mapa.ctxMapa.Show((Control)mapa.mapControl1, new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y)));
            // Items are looked up by their Name, which is why the tests pass names such as
            // "concluirToolStripMenuItem" and not the shown text.
            ToolStripItem i = mapa.ctxMapa.Items[item];
            // An item hidden for the current state is not Available. The assertion names the item
            // instead of ending in a click that does nothing.
            Assert.True(i.Available, item + " is not in the menu");
            i.PerformClick();
            // Closes the menu so it does not stay open into the next step.
            mapa.ctxMapa.Close();
            Espera(mapa);
        }

        /// <summary>The shapefile added to the map and shown at one unit a pixel, and editing started on it.</summary>
        internal static IVSVectorLayer Edita(ApplicationUI app, FrmMapa mapa, string shp, double esquerda = -50, double topo = 150)
        {
            // Adiciona makes the new layer the active one before the editing command is clicked.
            IVSVectorLayer lyr = Adiciona(mapa, shp);
            Clica(app, Comando<EdicaoIniciar>(app));
            Assert.True(mapa.mEdicao.EmEdicao);
            // The defaults (-50, 150) show the squares at 0..100 with a 50-unit margin above and
            // to the left.
            Vista(mapa, esquerda, topo);
            return lyr;
        }

        /// <summary>Stops editing; the save question is answered by the test's Responde.</summary>
        internal static void Termina(ApplicationUI app, FrmMapa mapa)
        {
            // The same command starts and stops editing. Its ribbon text switches between
            // Mensagens.Terminar and Mensagens.Iniciar.
            Clica(app, Comando<EdicaoIniciar>(app));
            Espera(mapa);
            Assert.False(mapa.mEdicao.EmEdicao);
        }

        /// <summary>
        /// Searches depth first in Controls order. A control of type T that fails cond is searched
        /// inside too.
        /// </summary>
        internal static T Ctl<T>(Control c, Func<T, bool> cond = null) where T : Control
        {
            foreach (Control f in c.Controls)
            {
                // The parse is (f as T) != null. For a Button inside a Panel inside a Form, the
                // Panel is not a Button, so the search goes into the Panel.
                T r = f as T != null && (cond == null || cond((T)f)) ? (T)f : Ctl(f, cond);
                if (r != null)
                    return r;
            }
            // Returns null when nothing matches. Callers use the result directly, so a missing
            // control ends the test with an exception.
            return null;
        }

        /// <summary>The editing control beside the field's label in CtlEditarAtributos.</summary>
        internal static Control Campo(Control c, string campo)
        {
            // Only labels within 100 pixels of their container's left edge count, so another label
            // with the same text further right is not taken.
            Label l = Ctl<Label>(c, x => x.Text == campo && x.Left < 100);
            // The editor is the first other control in the label's container whose Top equals the
            // label's, which is the control on the same row.
            return l.Parent.Controls.Cast<Control>().First(x => x != l && x.Top == l.Top);
        }

        /// <summary>
        /// Answers the save question with grava, keeps the texts of the other message boxes, and
        /// gives the other dialogs to outro; a dialog being answered is not answered again by the
        /// ticks inside the dialogs it opens.
        /// </summary>
        internal static Func<Form, bool> Responde(bool grava, List<string> mensagens = null, Func<Form, bool> outro = null)
        {
            // Holds every form handed to this function and is never cleared. A repeat call, such
            // as a tick in a nested dialog loop reaching a form whose answer is still running,
            // returns true, so that form is not closed as unanswered.
            HashSet<Form> emCurso = new HashSet<Form>();
            return f =>
            {
                if (!emCurso.Add(f))
                    return true;
                // Message boxes are known by the form's type name. Their text is read from the
                // non-public field msgbox_text by reflection.
                if (f.GetType().Name == "MessageBoxForm")
                {
                    string texto = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    if (texto == Mensagens.DesejaGravarAlteracoes)
                    {
                        // Strips the mnemonic marker, so "&Yes" matches "Yes".
                        Ctl<Button>(f, b => b.Text.Replace("&", "") == (grava ? "Yes" : "No")).PerformClick();
                        return true;
                    }
                    // With no list, any other message is left unanswered, so Programa closes it
                    // and fails the test with its text.
                    if (mensagens == null)
                        return false;
                    mensagens.Add(texto);
                    f.Close();
                    return true;
                }
                try
                {
                    return outro != null && outro(f);
                }
                catch (Exception ex)
                {
                    // thrown inside the timer it would hang the dialog; left unanswered it fails the test
                    Console.Error.WriteLine(ex);
                    // The exception goes to standard error, so its details appear apart from the
                    // dialog texts that Programa reports.
                    return false;
                }
            };
        }

        /// <summary>Fills in FrmEditar's fields (name, value, ...) and saves.</summary>
        internal static Func<Form, bool> Atributos(params string[] valores)
        {
            // The values come in label–text pairs. For Atributos("NOME", "novo"), the editor
            // beside the label NOME gets "novo". Fields not named keep what the form put in them.
            return f =>
            {
                if (!(f is FrmEditar))
                    return false;
                // Steps by two: valores[i] is the label and valores[i + 1] the text.
                for (int i = 0; i < valores.Length; i += 2)
                    Campo(f, valores[i]).Text = valores[i + 1];
                Ctl<Button>(f, b => b.Text == "Gravar").PerformClick();
                return true;
            };
        }

        /// <summary>The shapefile's features as "NOME WKT", sorted (the rewrite puts the edited ones last).</summary>
        internal static string[] Le(string shp)
        {
            List<string> r = new List<string>();
            // Opens the shapefile read-only (update flag 0) with OGR, directly and not through the
            // program's layer.
            using (DataSource ds = Ogr.Open(shp, 0))
            {
                OSGeo.OGR.Layer l = ds.GetLayerByIndex(0);
                Feature f;
                while ((f = l.GetNextFeature()) != null)
                    using (f)
                    {
                        string wkt = null;
                        // A feature with no geometry gives an empty WKT, so its line is just the
                        // name and a space.
                        if (f.GetGeometryRef() != null)
                            wkt = OgrWkt(f.GetGeometryRef());
                        // to the millimetre, for the converted coordinates
                        wkt = Regex.Replace(wkt ?? "", @"-?\d+\.\d+", m => (Math.Round(double.Parse(m.Value, CultureInfo.InvariantCulture), 3) + 0.0).ToString(CultureInfo.InvariantCulture));
                        // Every feature is listed by its NOME field, so files without that field
                        // cannot be read this way.
                        r.Add(f.GetFieldAsString(f.GetFieldIndex("NOME")) + " " + wkt);
                    }
            }
            // Ordinal sorting makes the result independent of the order in the file. For example,
            // "f1 ..." sorts before "novo ...".
            r.Sort(StringComparer.Ordinal);
            return r.ToArray();
        }

        [Fact]
        public void StoppingWithNoDiscardsTheEditsAndWithYesSavesThem()
        {
            // Two points, at (50, 50) and (150, 50).
            string shp = Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(50 50)", "POINT(150 50)");
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Assert.Equal(Mensagens.Terminar, ((RibbonItem)Comando<EdicaoIniciar>(app).AssociatedComponent).Text);
                // Escolhe with the same start and end is a plain click. (52, 51) is about 2 units
                // from the point at (50, 50).
                Escolhe(app, mapa, 52, 51, 52, 51);   // a click beside the point
                Assert.Equal(1, mapa.mEdicao.Selecionados.Count);
                Clica(app, Comando<ApagaGeom>(app));
                Assert.Empty(mapa.mEdicao.Selecionados);
                Termina(app, mapa);
                Assert.Equal(Mensagens.Iniciar, ((RibbonItem)Comando<EdicaoIniciar>(app).AssociatedComponent).Text);
                // The answer No to the save question left the file as it was, with both points.
                Assert.Equal(new[] { "f0 POINT (50 50)", "f1 POINT (150 50)" }, Le(shp));
            }, Responde(false));

            // a start refused by a handler edits nothing; a save that fails keeps editing on, with the edits
            string bloqueio = Directory.CreateDirectory(Path.Combine(Dir, "pontos_tmp.dbf")).FullName;
            // Collects the message texts. Responde(true, mensagens) answers Yes to saving and
            // records every other message box.
            List<string> mensagens = new List<string>();
            Programa((app, mapa) =>
            {
                // A handler that returns false refuses the start, so editing stays off.
                EdicaoHandler recusa = (me, item, quem, grava) => false;
                mapa.mEdicao.OnIniciaEdicao += recusa;
                Adiciona(mapa, shp);
                Clica(app, Comando<EdicaoIniciar>(app));
                Assert.False(mapa.mEdicao.EmEdicao);
                mapa.mEdicao.OnIniciaEdicao -= recusa;
                Clica(app, Comando<EdicaoIniciar>(app));
                Vista(mapa, -50, 150);
                Escolhe(app, mapa, 50, 50, 50, 50);
                Clica(app, Comando<ApagaGeom>(app));
                // Stopping asks to save. The answer is Yes, but the save fails, so the message is
                // recorded and editing goes on with the deletion kept.
                Clica(app, Comando<EdicaoIniciar>(app));
                Assert.True(mapa.mEdicao.EmEdicao);
                Assert.StartsWith(Mensagens.ErroGravarAlteracoes, mensagens.Last());
                // Removing the directory that occupies the pontos_tmp.dbf path lets the next save
                // go through.
                Directory.Delete(bloqueio);
                Termina(app, mapa);
                // Only the point at (150, 50) remains: the deletion made before the failed save
                // was kept and saved now.
                Assert.Equal(new[] { "f1 POINT (150 50)" }, Le(shp));
                using (DataSource ds = Ogr.Open(shp, 0))
                    Assert.Equal(FieldType.OFTInteger, ds.GetLayerByIndex(0).GetLayerDefn().GetFieldDefn(1).GetFieldType());   // POP stays a number
                Assert.Equal(1, ((FrmMain)app.MainForm).pbStatus.Maximum);   // the rewrite's progress went to the status bar
            }, Responde(true, mensagens));
        }

        [Fact]
        public void ClickAndBoxChooseTheFeaturesToEdit()
        {
            string shp = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados, Quadrado2);
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                // Mover stays disabled until a feature is chosen, and is disabled again when a
                // click on empty ground clears the choice.
                Assert.False(Comando<Mover>(app).Enabled);
                // The box spans x -10..150 and y 50..120. It overlaps the first square (x 0..100)
                // but not the second (x 200..300).
                Escolhe(app, mapa, -10, 120, 150, 50);   // a box touching the first square only
                Assert.Equal(new long[] { 0 }, mapa.mEdicao.Selecionados.Cast<SharpMap.Data.FeatureDataRow>().Select(r => r.OID));
                Assert.True(Comando<Mover>(app).Enabled);
                Escolhe(app, mapa, 250, 50, 250, 50);    // a click replaces the choice
                Assert.Equal(new long[] { 1 }, mapa.mEdicao.Selecionados.Cast<SharpMap.Data.FeatureDataRow>().Select(r => r.OID));
                Escolhe(app, mapa, 150, 50, 150, 50);    // nothing there
                Assert.Empty(mapa.mEdicao.Selecionados);
                Assert.False(Comando<Mover>(app).Enabled);
            });
        }

        [Fact]
        public void NewPointGetsTheAttributesTyped()
        {
            string shp = Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(50 50)");
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Escolhe(app, mapa, 52, 51, 52, 51);
                Clica(app, Comando<NovaGeom>(app));
                // the tool moves an existing point first, and then draws a new one
                ((FNovaGeom)mapa.mEdicao.FuncaoActiva).EditaFeatureExistente((SharpMap.Data.FeatureDataRow)mapa.mEdicao.Selecionados[0]);
                // The first click puts the chosen point at (60, 60). The second draws the new
                // point at (150, 100), whose attributes form Atributos fills in.
                Clique(mapa, 60, 60);
                Clique(mapa, 150, 100);
                Assert.True(Ctl<Control>((Form)app.MainForm).Enabled);   // the attributes form gave the window back
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 POINT (60 60)", "novo POINT (150 100)" }, Le(shp));
                using (DataSource ds = Ogr.Open(shp, 0))
                {
                    OSGeo.OGR.Layer l = ds.GetLayerByIndex(0);
                    // Finds the new feature by the name typed into its form.
                    l.SetAttributeFilter("NOME = 'novo'");
                    using (Feature f = l.GetNextFeature())
                        Assert.False(f.IsFieldSetAndNotNull(f.GetFieldIndex("DATA")));   // its date, not given, stays empty
                }
            }, Responde(true, null, Atributos("NOME", "novo")));
        }

        [Fact]
        public void NewLineFinishedFromTheRibbonAfterUndoingAVertexAndALineCancelled()
        {
            string shp = Shapefile(Dir, "linhas", wkbGeometryType.wkbLineString, "LINESTRING(0 0,100 0)");
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Clica(app, Comando<NovaGeom>(app));
                // Three vertices: (0, 50), (100, 50) and (150, 120).
                Clique(mapa, 0, 50);
                Clique(mapa, 100, 50);
                Clique(mapa, 150, 120);
                Rato(mapa, "Move", 180, 100, MouseButtons.None);
                // The cursor position (180, 100) shows as a fourth, moving vertex in the sketch.
                Assert.Equal(new[] { "0 50", "100 50", "150 120", "180 100" }, ((SharpMap.Geometries.LineString)mapa.mEdicao.GeomsEdit.Collection.Single()).Vertices.Select(v => v.X + " " + v.Y));   // the sketch shown
                // Opened at (150, 120), the menu removes that last vertex. The next click adds
                // (200, 80), so the saved line is 0 50, 100 50, 200 80.
                Menu(mapa, "removerUltimoVertToolStripMenuItem", 150, 120);
                Clique(mapa, 200, 80);
                Clica(app, Comando<Concluir>(app));
                // Once the line is finished there is no sketch left to finish.
                Assert.False(Comando<Concluir>(app).Enabled);

                Clique(mapa, 0, 100);
                Clique(mapa, 100, 100);
                // The second sketch, (0, 100) to (100, 100), is cancelled and never reaches the
                // file.
                Clica(app, Comando<Cancelar>(app));
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 LINESTRING (0 0,100 0)", "nova LINESTRING (0 50,100 50,200 80)" }, Le(shp));
            }, Responde(true, null, Atributos("NOME", "nova")));
        }

        [Fact]
        public void NewPolygonFinishedFromTheMapMenu()
        {
            string shp = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados);
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Clica(app, Comando<NovaGeom>(app));
                // Vertices are clicked at (200, 0), (300, 0) and then (250, 100). The saved ring
                // runs 200 0, 250 100, 300 0: the opposite order to the clicks.
                Clique(mapa, 200, 0);
                Clique(mapa, 300, 0);
                Assert.False(Comando<Concluir>(app).Enabled);   // a polygon needs three vertices
                Clique(mapa, 250, 100);
                Menu(mapa, "concluirToolStripMenuItem", 250, 100);
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 " + "POLYGON ((0 0,0 100,100 100,100 0,0 0))", "novo POLYGON ((200 0,250 100,300 0,200 0))" }, Le(shp));
            }, Responde(true, null, Atributos("NOME", "novo")));
        }

        [Fact]
        public void ChosenFeatureIsDragged()
        {
            string shp = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados, Quadrado2);
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Escolhe(app, mapa, 50, 50, 50, 50);
                Clica(app, Comando<Mover>(app));
                // The drag moves the square by (30, 10): x 0..100 becomes 30..130, and y 0..100
                // becomes 10..110.
                Arrasta(mapa, 50, 50, 80, 60);
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 POLYGON ((30 10,30 110,130 110,130 10,30 10))", "f1 POLYGON ((200 0,200 100,300 100,300 0,200 0))" }, Le(shp));
            }, Responde(true));
        }

        [Fact]
        public void VertexDraggedInsertedAndRemoved()
        {
            string shp = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados);
            string linhas = Shapefile(Dir, "linhas", wkbGeometryType.wkbLineString, "LINESTRING(0 -100,100 -100)", "MULTILINESTRING((0 -180,100 -180),(0 -140,100 -140))");
            string dois = Shapefile(Dir, "dois", wkbGeometryType.wkbPolygon, Quadrados, Quadrado2);
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Escolhe(app, mapa, 50, 50, 50, 50);
                Clica(app, Comando<Vertice>(app));
                // The press at (101, 99) is about one unit from the corner (100, 100), which ends
                // at (120, 130).
                Arrasta(mapa, 101, 99, 120, 130);                                 // the vertex near the press
                Menu(mapa, "adicionarVérticeToolStripMenuItem", 50, 0, new Point(-40, 140));   // on the bottom side; the menu opened away, as at the map's right edge
                // (1, 101) is next to the corner (0, 100), which the next menu removes. The ring
                // becomes 0 0, 120 130, 100 0, 50 0, 0 0.
                Rato(mapa, "Move", 1, 101, MouseButtons.None);                     // the vertex under the cursor
                Menu(mapa, "removerVérticeToolStripMenuItem", 1, 101);
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 POLYGON ((0 0,120 130,100 0,50 0,0 0))" }, Le(shp));

                // a plain line takes a new vertex too, and a line of two parts on its second
                Edita(app, mapa, linhas);
                // The box spans x -10..110 and y -190..-90, so it holds both line features.
                Escolhe(app, mapa, -10, -90, 110, -190);
                Clica(app, Comando<Vertice>(app));
                // Clicks on the plain line at y -100 and on the second part of the multi-line at y
                // -140. Each gains the vertex (30, y) between its two ends.
                Menu(mapa, "adicionarVérticeToolStripMenuItem", 30, -100);
                Menu(mapa, "adicionarVérticeToolStripMenuItem", 30, -140);
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 LINESTRING (0 -100,30 -100,100 -100)", "f1 MULTILINESTRING ((0 -180,100 -180),(0 -140,30 -140,100 -140))" }, Le(linhas));

                // a vertex dragged onto another feature's is shared: removed, it leaves both
                Edita(app, mapa, dois);
                // The box spans x -10..250 and y -10..120, so it touches both squares.
                Escolhe(app, mapa, -10, 120, 250, -10);
                Clica(app, Comando<Vertice>(app));
                // The corner (100, 0) is dropped next to the other square's corner (200, 0). After
                // the removal, neither square has a vertex at either point.
                Arrasta(mapa, 101, 1, 199, 1);
                Rato(mapa, "Move", 200, 1, MouseButtons.None);
                Menu(mapa, "removerVérticeToolStripMenuItem", 200, 1);
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 POLYGON ((0 0,0 100,100 100,0 0))", "f1 POLYGON ((200 100,300 100,300 0,200 100))" }, Le(dois));
            }, Responde(true));
        }

        [Fact]
        public void PolygonSplitByADrawnLine()
        {
            string shp = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados);
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Escolhe(app, mapa, 50, 50, 50, 50);
                Clica(app, Comando<Dividir>(app));
                // A line from (40, 120) down to (40, -20) crosses the square at x 40, from above
                // it to below it.
                Clique(mapa, 40, 120);
                Clique(mapa, 40, -20);
                // Moves the cursor to (150, -40), away from the line, before finishing from the
                // ribbon.
                Rato(mapa, "Move", 150, -40, MouseButtons.None);
                Clica(app, Comando<Concluir>(app));
                Assert.Equal(2, mapa.mEdicao.Selecionados.Count);    // both pieces stay chosen
                Assert.All(mapa.mEdicao.Selecionados.Cast<SharpMap.Data.FeatureDataRow>(), r => Assert.NotNull(r.Geometry));
                Termina(app, mapa);
                string[] pecas = Le(shp);
                Assert.Equal(2, pecas.Length);
                Assert.All(pecas, p => Assert.StartsWith("f0 POLYGON", p));
                // The pieces are compared by their extents: x 0..40 and x 40..100, each with y
                // 0..100.
                Assert.Equal(new[] { "0 40 0 100", "40 100 0 100" }, pecas.Select(p =>
                {
                    // Substring(3) removes the "f0 " that Le puts before the WKT.
                    SharpMap.Geometries.BoundingBox e = SharpMap.Converters.WellKnownText.GeometryFromWKT.Parse(p.Substring(3)).GetBoundingBox();
                    return e.Min.X + " " + e.Max.X + " " + e.Min.Y + " " + e.Max.Y;
                }).OrderBy(x => x));
            }, Responde(true));
        }

        [Fact]
        public void ReshapeReplacesPartOfTheChosenPolygon()
        {
            string shp = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados, Quadrado2);
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Escolhe(app, mapa, 50, 50, 50, 50);
                Clica(app, Comando<Reshape>(app));
                // the top side pushed up: from near its left end to near its right end
                Clique(mapa, 1, 101);
                // The typed vertex is (50, 150).
                Menu(mapa, "coordenadaXYToolStripMenuItem", 150, 150);   // a vertex typed, the cursor away from it
                Ctl<TextBox>(mapa.ctlCoordenada1, t => t.Name == "txtX").Text = "50";
                Ctl<TextBox>(mapa.ctlCoordenada1, t => t.Name == "txtY").Text = "150";
                Ctl<Button>(mapa.ctlCoordenada1, b => b.Name == "btnOK").PerformClick();
                // The two clicks are a unit off the top corners, but the saved ring has the exact
                // corners 0 100 and 100 100.
                Clique(mapa, 99, 101);
                Rato(mapa, "Move", 150, 150, MouseButtons.None);
                // The top side becomes 0 100, 50 150, 100 100.
                Clica(app, Comando<Concluir>(app));
                // the bottom side, drawn from right to left, across the ring's start
                Clique(mapa, 99, 1);
                Clique(mapa, 50, -50);
                Clique(mapa, 1, -1);
                Rato(mapa, "Move", 150, 150, MouseButtons.None);
                // The bottom side becomes 100 0, 50 -50, 0 0.
                Menu(mapa, "concluirToolStripMenuItem", 150, 150);
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 POLYGON ((0 100,50 150,100 100,100 0,50 -50,0 0,0 100))", "f1 POLYGON ((200 0,200 100,300 100,300 0,200 0))" }, Le(shp));
            }, Responde(true));
        }

        [Fact]
        public void AttributesAndGeometryOfTheChosenFeatureAreEditedInTheirForm()
        {
            string shp = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados, Quadrado2);
            // The projection file puts the layer in EPSG:3763, which the coordinates form must
            // show as its system.
            File.WriteAllText(Path.ChangeExtension(shp, "prj"), EpsgWkt(3763));
            List<string> mensagens = new List<string>();
            string sistema = null;
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                // The box spans x -10..350 and y -10..120, so it holds both squares.
                Escolhe(app, mapa, -10, 120, 350, -10);
                Assert.Equal(2, mapa.mEdicao.Selecionados.Count);
                Clica(app, Comando<EditarAtributos>(app));
                Assert.Equal(1, mapa.mEdicao.Selecionados.Count);   // the one edited stays chosen
                Assert.StartsWith("3763 ", sistema);                 // the coordinates form opened in the map's system
                // One message for each opening of FrmCoordenadas: the two btnAdicionar clicks each
                // open it, and each first gets the text "oeste".
                Assert.Equal(new[] { Mensagens.CoordenadasInvalidas, Mensagens.CoordenadasInvalidas }, mensagens);
                Termina(app, mapa);
                // Only the second square changes: its name becomes "mudado", and its ring gains
                // two copies of the point typed in degrees, which the save writes as 0 0.
                Assert.Equal(new[] { "f0 POLYGON ((0 0,0 100,100 100,100 0,0 0))", "mudado POLYGON ((200 0,0 0,300 100,300 0,0 0,200 0))" }, Le(shp));
            }, Responde(true, mensagens, f =>
            {
                // what opens another dialog is done from the form's own loop, where the answers reach it
                if (f is FrmEditarSeleccionados)
                {
                    // Index 1 is the second square, the one edited here.
                    Ctl<ListBox>(f, l => l.Name == "lstFeatures").SelectedIndex = 1;
                    Campo(f, "NOME").Text = "mudado";
                    Ctl<Button>(f, b => b.Text == "Gravar").PerformClick();
                    Ctl<TabControl>(f).SelectedIndex = 1;   // the geometry tab
                    // Lets the form process the tab switch before the vertex list on it is read.
                    Application.DoEvents();
                    ListBox vertices = Ctl<ListBox>(f, l => l.Name == "lstVertices");
                    vertices.SelectedIndex = 1;
                    Ctl<Button>(f, b => b.Name == "btnApagar").PerformClick();      // (200 100)
                    vertices.SelectedIndex = 0;
                    f.BeginInvoke(new MethodInvoker(() =>
                    {
                        Ctl<Button>(f, b => b.Name == "btnAdicionar").PerformClick();   // after (200 0)
                        // After (200 100) was deleted, the ring is 200 0, 0 0, 300 100, 300 0, 200
                        // 0. Index 3 is (300 0), so the next vertex goes between it and the
                        // closing (200 0).
                        vertices.SelectedIndex = 3;
                        Ctl<Button>(f, b => b.Name == "btnAdicionar").PerformClick();   // after (300 0), before the closing vertex
                        // Closing the form ends its edits, which show in the file saved when
                        // editing stops.
                        f.Close();
                    }));
                    return true;
                }
                if (f is FrmCoordenadas)
                {
                    ComboBox sistemas = Ctl<ComboBox>(f);
                    sistema = sistemas.Text;
                    // Chooses the entry whose text starts with "4326 ". If there is none,
                    // FindIndex gives -1 and nothing is chosen.
                    sistemas.SelectedIndex = sistemas.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith("4326 "));
                    TextBox x = Ctl<TextBox>(f);
                    // The second text box is the first one that is not x.
                    TextBox y = Ctl<TextBox>(f, t => t != x);
                    x.Text = "oeste";   // a mistake: the form says so and stays open
                    f.BeginInvoke(new MethodInvoker(() =>
                    {
                        ((Button)f.AcceptButton).PerformClick();
                        // the origin of PT-TM06, in degrees
                        x.Text = (-8.13310833333333).ToString(CultureInfo.CurrentCulture);
                        y.Text = 39.6682583333333.ToString(CultureInfo.CurrentCulture);
                        ((Button)f.AcceptButton).PerformClick();
                    }));
                    return true;
                }
                return false;
            }));
        }

        [Fact]
        public void SketchPointsTypedAsXYByAzimuthAndAtTheGPSPosition()
        {
            string shp = Shapefile(Dir, "linhas", wkbGeometryType.wkbLineString, "LINESTRING(0 0,100 0)");
            List<string> mensagens = new List<string>();
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Clica(app, Comando<NovaGeom>(app));
                Clica(app, Comando<CoordenadaFromGPS>(app));    // no GPS position yet
                Assert.Equal(new[] { Mensagens.SemCoordenadaGPS }, mensagens);

                Menu(mapa, "coordenadaXYToolStripMenuItem", 10, 10);
                Assert.True(mapa.ctlCoordenada1.Visible);
                Ctl<TextBox>(mapa.ctlCoordenada1, t => t.Name == "txtX").Text = "vinte";   // a mistake: said, and the panel stays
                Ctl<Button>(mapa.ctlCoordenada1, b => b.Name == "btnOK").PerformClick();
                // The form the button opens is answered by the handler below. It records
                // "FrmCoordenadas " plus the form's first text, which is empty here, and closes
                // the form.
                Ctl<Button>(mapa.ctlCoordenada1, b => b.Name == "button1").PerformClick();   // the coordinates form opens empty
                Assert.True(mapa.ctlCoordenada1.Visible);
                Ctl<TextBox>(mapa.ctlCoordenada1, t => t.Name == "txtX").Text = "20";
                Ctl<TextBox>(mapa.ctlCoordenada1, t => t.Name == "txtY").Text = "30";
                // The panel's vertex (20, 30) becomes the line's first vertex.
                Ctl<Button>(mapa.ctlCoordenada1, b => b.Name == "btnOK").PerformClick();

                Menu(mapa, "coordenadaAzimuteToolStripMenuItem", 60, 10);   // opened away from the last vertex, which it measures from
                // Azimuth 0 means straight north. A distance of 50 from (20, 30) gives (20, 80).
                Ctl<TextBox>(mapa.ctlAzimute1, t => t.Name == "txtAzimute").Text = "0";
                Ctl<TextBox>(mapa.ctlAzimute1, t => t.Name == "txtDistancia").Text = "cinquenta";   // a mistake
                Ctl<Button>(mapa.ctlAzimute1, b => b.Name == "btnOK").PerformClick();
                Assert.True(mapa.ctlAzimute1.Visible);
                Ctl<TextBox>(mapa.ctlAzimute1, t => t.Name == "txtDistancia").Text = "50";
                Ctl<Button>(mapa.ctlAzimute1, b => b.Name == "btnOK").PerformClick();
                Assert.Equal(new[] { Mensagens.SemCoordenadaGPS, Mensagens.CoordenadasInvalidas, "FrmCoordenadas " }, mensagens.Take(3));
                // The fourth message is the error for the distance "cinquenta". Only its start is
                // checked.
                Assert.StartsWith(Mensagens.ErroCalcularAzimute, mensagens[3]);

                // With a GPS position set, the command adds (60, 70) as the line's third vertex.
                mapa.pt_gps = new Point(60, 70);
                Clica(app, Comando<CoordenadaFromGPS>(app));
                Clica(app, Comando<Concluir>(app));
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 LINESTRING (0 0,100 0)", "nova LINESTRING (20 30,20 80,60 70)" }, Le(shp));
            }, Responde(true, mensagens, f =>
            {
                // Any form that is not FrmCoordenadas is taken as the new line's attributes form
                // and filled with the name "nova".
                if (!(f is FrmCoordenadas))
                    return Atributos("NOME", "nova")(f);
                mensagens.Add("FrmCoordenadas " + Ctl<TextBox>(f).Text);
                f.Close();
                return true;
            }));
        }

        [Fact]
        public void GeometryTabAddsAVertexAfterTheChosenOneAndDeletesANestedPart()
        {
            string shp = Shapefile(Dir, "linhas", wkbGeometryType.wkbLineString, "LINESTRING(0 0,100 0,200 0)");
            // The first text of each FrmCoordenadas opening, in order. "150" gets y 0, and the
            // others repeat their value as y: (150, 0), (3, 3) and (9, 9).
            Queue<string> pontos = new Queue<string>(new[] { "150", "3", "9" });
            Programa((app, mapa) =>
            {
                IVSVectorLayer lyr = Edita(app, mapa, shp);
                Escolhe(app, mapa, 50, 0, 50, 0);
                SharpMap.Data.FeatureDataRow row = (SharpMap.Data.FeatureDataRow)mapa.mEdicao.Selecionados[0];
                // Hosts the geometry editing control in a form of its own, so its buttons can be
                // clicked without FrmEditarSeleccionados.
                using (Form f = new Form())
                {
                    CtlEditarGeometria g = new CtlEditarGeometria();
                    f.Controls.Add(g);
                    f.Show();
                    g.DoEdit(lyr, row);
                    ListBox vertices = Ctl<ListBox>(g, l => l.Name == "lstVertices");
                    TreeView partes = Ctl<TreeView>(g);
                    Action<string> clica = nome => Ctl<Button>(g, b => b.Name == nome).PerformClick();
                    // Index 1 is (100 0). The added (150, 0) goes after it, before (200 0).
                    vertices.SelectedIndex = 1;   // the last but one
                    clica("btnAdicionar");
                    Assert.Equal("LINESTRING (0 0, 100 0, 150 0, 200 0)", row.Geometry.AsText());

                    // a polygon's hole takes it before its closing vertex, and stays closed when its first goes
                    row.Geometry = SharpMap.Converters.WellKnownText.GeometryFromWKT.Parse("POLYGON((0 0,0 10,10 10,10 0,0 0),(2 2,2 4,4 4,2 2))");
                    g.DoEdit(lyr, row);
                    // The node under the first part: the polygon's hole.
                    partes.SelectedNode = partes.Nodes[0].Nodes[0];
                    clica("btnAdicionar");
                    vertices.SelectedIndex = 0;
                    clica("btnApagar");
                    // (3, 3) went in before the hole's closing vertex: 2 2, 2 4, 4 4, 3 3, 2 2.
                    // Deleting the first vertex gives 2 4, 4 4, 3 3, 2 4, so the ring stays
                    // closed.
                    Assert.Equal("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0), (2 4, 4 4, 3 3, 2 4))", row.Geometry.AsText());

                    // a part of a multi-polygon in a collection: the collection keeps its other parts
                    row.Geometry = SharpMap.Converters.WellKnownText.GeometryFromWKT.Parse("GEOMETRYCOLLECTION(MULTIPOLYGON(((0 0,0 1,1 1,0 0)),((5 5,5 6,6 6,5 5))),LINESTRING(0 0,1 1))");
                    g.DoEdit(lyr, row);
                    // The second polygon of the multi-polygon, the triangle at 5..6.
                    partes.SelectedNode = partes.Nodes[0].Nodes[0].Nodes[1];
                    clica("btnApagarGeometria");
                    Assert.Equal("GEOMETRYCOLLECTION (MULTIPOLYGON (((0 0, 0 1, 1 1, 0 0))), LINESTRING (0 0, 1 1))", row.Geometry.AsText());
                    clica("btnAdicionar");   // no part chosen: nothing to add to
                    // Only "9" is left in the queue, so the last btnAdicionar opened no
                    // coordinates form.
                    Assert.Single(pontos);
                }
                Termina(app, mapa);
            }, Responde(false, null, f =>
            {
                if (!(f is FrmCoordenadas))
                    return f.Controls.OfType<CtlEditarGeometria>().Any();   // the tab's own window
                string v = pontos.Dequeue();
                Ctl<TextBox>(f).Text = v;
                // The second text box is the first one that differs from the first text box.
                Ctl<TextBox>(f, t => t != Ctl<TextBox>(f)).Text = v == "150" ? "0" : v;
                ((Button)f.AcceptButton).PerformClick();
                return true;
            }));
        }

        [Fact]
        public void SettingsChooseTheLayersEditingSnapsTo()
        {
            string quadrados = Shapefile(Dir, "quadrados", wkbGeometryType.wkbPolygon, Quadrados);
            string linhas = Shapefile(Dir, "linhas", wkbGeometryType.wkbLineString, "LINESTRING(0 -100,100 -100)");
            string[] listados = null;
            Programa((app, mapa) =>
            {
                // The application made exactly one EdicaoProps command.
                Assert.Single(app.allCommands, c => c is EdicaoProps);
                IVSVectorLayer q = Adiciona(mapa, quadrados);
                IVSVectorLayer l = Adiciona(mapa, linhas);
                Clica(app, Comando<EdicaoProps>(app));
                // Both layers are listed checked, by name, with the last one added first.
                Assert.Equal(new[] { "linhas True", "quadrados True" }, listados);
                Assert.False(q.UsadaParaSnap);
                Assert.True(l.UsadaParaSnap);

                // a vertex clicked beside the square's corner stays where it was clicked
                Clica(app, Comando<EdicaoIniciar>(app));
                Vista(mapa, -50, 150);
                Clica(app, Comando<NovaGeom>(app));
                // (2, 2) is two units from the square's corner (0, 0). The vertex stays at (2, 2)
                // because the squares layer is no longer used for snapping.
                Clique(mapa, 2, 2);
                Clique(mapa, 50, -50);
                Clica(app, Comando<Concluir>(app));
                Termina(app, mapa);
                Assert.Equal(new[] { "f0 LINESTRING (0 -100,100 -100)", "nova LINESTRING (2 2,50 -50)" }, Le(linhas));
            }, Responde(true, null, f =>
            {
                if (f is FrmEdicaoProps)
                {
                    CheckedListBox layers = Ctl<CheckedListBox>(f);
                    // Records each listed layer with its checked state, as in "linhas True",
                    // before anything is changed.
                    listados = layers.Items.Cast<string>().Select((n, i) => n + " " + layers.GetItemChecked(i)).ToArray();
                    // Unchecking quadrados and accepting the form is what sets that layer's
                    // UsadaParaSnap to false.
                    layers.SetItemChecked(layers.Items.IndexOf("quadrados"), false);
                    ((Button)f.AcceptButton).PerformClick();
                    return true;
                }
                return Atributos("NOME", "nova")(f);
            }));
        }
    }
}
