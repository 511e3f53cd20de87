using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.UI;
using RenleVan.Tests.Core;
using RenleVan.Toolbox;

namespace RenleVan.Tests.App
{
    /// <summary>
    /// Base of the program's tests: the program as Program.Main joins it (the application, its main
    /// window shown, one map), with a timer that answers the dialogs a job opens.
    /// </summary>
    public abstract class AppTest : CoreTest
    {
        /// <summary>
        /// Runs job on the program. Each dialog that opens meanwhile goes to responde, which
        /// answers it (fills it in and closes it) and returns true; a dialog it leaves alone is
        /// closed and fails the test, with its texts.
        /// </summary>
        public static void Programa(Action<ApplicationUI, FrmMapa> job, Func<Form, bool> responde = null)
        {
            OGRSetup.Setup();
            ApplicationUI app = new ApplicationUI();
            FrmMain main = new FrmMain(app);
            List<string> fechados = new List<string>();
            HashSet<Form> respondidos = new HashSet<Form>();
            HashSet<Form> vistos = new HashSet<Form>();
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f == main || !f.Visible || respondidos.Contains(f))
                        continue;
                    vistos.Add(f);
                    if (responde != null && responde(f))
                    {
                        respondidos.Add(f);
                        continue;
                    }
                    fechados.Add(f.GetType().Name + ": " + Textos(f));
                    f.Close();
                }
            };
            Exception erro = null;
            t.Start();
            try
            {
                app.Init(main);
                FrmMapa mapa = new FrmMapa();
                mapa.Init(app);
                main.Show();
                Application.DoEvents();
                job(app, mapa);
            }
            catch (Exception ex)
            {
                erro = ex;
            }
            finally
            {
                t.Dispose();
                // A map closed while it draws aborts its drawing thread, which then writes to the
                // status bar being disposed.
                foreach (IFrmMapa m in app.Mapas)
                    Espera(m);
                // Dialogs closed but not disposed would be disposed by Mono's finalizer, which
                // hangs when the dialog has an owner.
                foreach (Form f in vistos)
                    f.Dispose();
                main.Close();
                main.Dispose();
            }
            if (fechados.Count > 0)
                throw new Xunit.Sdk.XunitException("Dialogs opened: " + string.Join(" | ", fechados) + (erro != null ? "\n" + erro : ""));
            if (erro != null)
                ExceptionDispatchInfo.Capture(erro).Throw();
        }

        /// <summary>
        /// Waits until the map has drawn.
        /// </summary>
        public static void Espera(IFrmMapa mapa)
        {
            // A redraw asked for while drawing starts 100 ms after the drawing ends.
            DateTime fim = DateTime.Now.AddSeconds(30);
            DateTime parado = DateTime.Now;
            while (DateTime.Now < fim && (mapa.MapImage.IsRenderering || DateTime.Now < parado.AddMilliseconds(250)))
            {
                if (mapa.MapImage.IsRenderering)
                    parado = DateTime.Now;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The texts of a control and of everything inside it.
        /// </summary>
        public static string Textos(Control c)
        {
            string s = c.Text;
            foreach (Control f in c.Controls)
                s += " " + Textos(f);
            return s.Trim();
        }

        /// <summary>
        /// Adds the shapefile to the map as the program does (TOC.AddData) and makes it the active
        /// layer.
        /// </summary>
        public static IVSVectorLayer Adiciona(FrmMapa mapa, string shp)
        {
            CtlLayerTOC item = mapa.TOC.AddData(new VSShapeFileLayerInfo(shp, false), true);
            mapa.TOC.LayerActivo = item;
            Espera(mapa);
            return (IVSVectorLayer)item.Vslyr;
        }

        /// <summary>
        /// The command the application created for the class.
        /// </summary>
        public static T Comando<T>(ApplicationUI app) where T : class, ICommand
        {
            return app.allCommandsByClasse[typeof(T).FullName] as T;
        }

        /// <summary>
        /// Clicks the command's ribbon button, as the user does.
        /// </summary>
        public static void Clica(ApplicationUI app, ICommand cmd)
        {
            ((RibbonItem)cmd.AssociatedComponent).ToolStripItem.PerformClick();
            Application.DoEvents();
        }
    }
}
