using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OSGeo.OGR;
using OSGeo.OSR;
using RenleVan.Core.Layers;
using RenleVan.Edicao;
using RenleVan.Edicao.Botoes;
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
        const string Quadrados = "POLYGON((0 0,0 100,100 100,100 0,0 0))";
        const string Quadrado2 = "POLYGON((200 0,200 100,300 100,300 0,200 0))";

        /// <summary>
        /// Shows the map at one unit a pixel with (esquerda, topo) at the top-left corner, so each
        /// whole world point falls on a whole pixel.
        /// </summary>
        static void Vista(FrmMapa mapa, double esquerda, double topo)
        {
            Size s = mapa.mapControl1.GetMap().Size;
            mapa.mapControl1.ZoomTo(new Point(esquerda + s.Width / 2.0, topo - s.Height / 2.0), s.Width);
            mapa.mapControl1.Refresh();
            Espera(mapa);
        }

        /// <summary>The map control's own mouse handling (OnMouseMove, OnMouseDown, OnMouseUp) at (x, y).</summary>
        static void Rato(FrmMapa mapa, string evento, double x, double y, MouseButtons botao = MouseButtons.Left)
        {
            PointF p = mapa.mapControl1.WorldToImage(new Point(x, y));
            typeof(Control).GetMethod("OnMouse" + evento, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mapa.mapControl1,
                new object[] { new MouseEventArgs(botao, evento == "Move" ? 0 : 1, (int)Math.Round(p.X), (int)Math.Round(p.Y), 0) });
        }

        static void Clique(FrmMapa mapa, double x, double y, MouseButtons botao = MouseButtons.Left)
        {
            Rato(mapa, "Move", x, y, MouseButtons.None);
            Rato(mapa, "Down", x, y, botao);
            Rato(mapa, "Up", x, y, botao);
            Espera(mapa);
        }

        static void Arrasta(FrmMapa mapa, double x0, double y0, double x1, double y1)
        {
            Rato(mapa, "Move", x0, y0, MouseButtons.None);
            Rato(mapa, "Down", x0, y0);
            Rato(mapa, "Move", (x0 + x1) / 2, (y0 + y1) / 2);
            Rato(mapa, "Move", x1, y1);
            Rato(mapa, "Up", x1, y1);
            Espera(mapa);
        }

        /// <summary>
        /// A press at (x0, y0) and release at (x1, y1) with the Selecionar tool: the map control
        /// tracks the box inside the press, so the move and release are queued before it.
        /// </summary>
        static void Escolhe(ApplicationUI app, FrmMapa mapa, double x0, double y0, double x1, double y1)
        {
            Clica(app, Comando<Selecionar>(app));
            Rato(mapa, "Move", x0, y0, MouseButtons.None);
            mapa.BeginInvoke(new MethodInvoker(() => { Rato(mapa, "Move", x1, y1); Rato(mapa, "Up", x1, y1); }));
            Rato(mapa, "Down", x0, y0);
            Espera(mapa);
        }

        /// <summary>The map menu's item, clicked with the menu opened at (x, y).</summary>
        static void Menu(FrmMapa mapa, string item, double x, double y)
        {
            Clique(mapa, x, y, MouseButtons.Right);
            PointF p = mapa.mapControl1.WorldToImage(new Point(x, y));
            mapa.ctxMapa.Show((Control)mapa.mapControl1, new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y)));
            ToolStripItem i = mapa.ctxMapa.Items[item];
            Assert.True(i.Available, item + " is not in the menu");
            i.PerformClick();
            mapa.ctxMapa.Close();
            Espera(mapa);
        }

        /// <summary>The shapefile added to the map and shown at one unit a pixel, and editing started on it.</summary>
        static IVSVectorLayer Edita(ApplicationUI app, FrmMapa mapa, string shp, double esquerda = -50, double topo = 150)
        {
            IVSVectorLayer lyr = Adiciona(mapa, shp);
            Vista(mapa, esquerda, topo);
            Clica(app, Comando<EdicaoIniciar>(app));
            Espera(mapa);
            Assert.True(mapa.mEdicao.EmEdicao);
            return lyr;
        }

        /// <summary>Stops editing; the save question is answered by the test's Responde.</summary>
        static void Termina(ApplicationUI app, FrmMapa mapa)
        {
            Clica(app, Comando<EdicaoIniciar>(app));
            Espera(mapa);
            Assert.False(mapa.mEdicao.EmEdicao);
        }

        internal static T Ctl<T>(Control c, Func<T, bool> cond = null) where T : Control
        {
            foreach (Control f in c.Controls)
            {
                T r = f as T != null && (cond == null || cond((T)f)) ? (T)f : Ctl(f, cond);
                if (r != null)
                    return r;
            }
            return null;
        }

        /// <summary>The editing control beside the field's label in CtlEditarAtributos.</summary>
        static Control Campo(Control c, string campo)
        {
            Label l = Ctl<Label>(c, x => x.Text == campo && x.Left < 100);
            return l.Parent.Controls.Cast<Control>().First(x => x != l && x.Top == l.Top);
        }

        /// <summary>
        /// Answers the save question with grava, keeps the texts of the other message boxes, and
        /// gives the other dialogs to outro; a dialog being answered is not answered again by the
        /// ticks inside the dialogs it opens.
        /// </summary>
        static Func<Form, bool> Responde(bool grava, List<string> mensagens = null, Func<Form, bool> outro = null)
        {
            HashSet<Form> emCurso = new HashSet<Form>();
            return f =>
            {
                if (!emCurso.Add(f))
                    return true;
                if (f.GetType().Name == "MessageBoxForm")
                {
                    string texto = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    if (texto == Mensagens.DesejaGravarAlteracoes)
                    {
                        Ctl<Button>(f, b => b.Text.Replace("&", "") == (grava ? "Yes" : "No")).PerformClick();
                        return true;
                    }
                    if (mensagens == null)
                        return false;
                    mensagens.Add(texto);
                    f.Close();
                    return true;
                }
                return outro != null && outro(f);
            };
        }

        /// <summary>Fills in FrmEditar's fields (name, value, ...) and saves.</summary>
        static Func<Form, bool> Atributos(params string[] valores)
        {
            return f =>
            {
                if (!(f is FrmEditar))
                    return false;
                for (int i = 0; i < valores.Length; i += 2)
                    Campo(f, valores[i]).Text = valores[i + 1];
                Ctl<Button>(f, b => b.Text == "Gravar").PerformClick();
                return true;
            };
        }

        /// <summary>The shapefile's features as "NOME WKT", in file order.</summary>
        static string[] Le(string shp)
        {
            List<string> r = new List<string>();
            using (DataSource ds = Ogr.Open(shp, 0))
            {
                OSGeo.OGR.Layer l = ds.GetLayerByIndex(0);
                Feature f;
                while ((f = l.GetNextFeature()) != null)
                    using (f)
                    {
                        string wkt = null;
                        if (f.GetGeometryRef() != null)
                            f.GetGeometryRef().ExportToWkt(out wkt);
                        r.Add(f.GetFieldAsString(f.GetFieldIndex("NOME")) + " " + wkt);
                    }
            }
            return r.ToArray();
        }

        [Fact]
        public void StoppingWithNoDiscardsTheEditsAndWithYesSavesThem()
        {
            string shp = Shapefile(Dir, "pontos", wkbGeometryType.wkbPoint, "POINT(50 50)", "POINT(150 50)");
            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Assert.Equal(Mensagens.Terminar, ((RibbonItem)Comando<EdicaoIniciar>(app).AssociatedComponent).Text);
                Escolhe(app, mapa, 50, 50, 50, 50);
                Assert.Equal(1, mapa.mEdicao.Selecionados.Count);
                Clica(app, Comando<ApagaGeom>(app));
                Assert.Empty(mapa.mEdicao.Selecionados);
                Termina(app, mapa);
                Assert.Equal(Mensagens.Iniciar, ((RibbonItem)Comando<EdicaoIniciar>(app).AssociatedComponent).Text);
                Assert.Equal(new[] { "f0 POINT (50 50)", "f1 POINT (150 50)" }, Le(shp));
            }, Responde(false));

            Programa((app, mapa) =>
            {
                Edita(app, mapa, shp);
                Escolhe(app, mapa, 50, 50, 50, 50);
                Clica(app, Comando<ApagaGeom>(app));
                Termina(app, mapa);
                Assert.Equal(new[] { "f1 POINT (150 50)" }, Le(shp));
                Assert.Equal(1, ((FrmMain)app.MainForm).pbStatus.Maximum);   // the rewrite's progress went to the status bar
            }, Responde(true));
        }
    }
}
