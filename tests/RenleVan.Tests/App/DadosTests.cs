using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenleVan.Core.Exportadores;
using RenleVan.Core.Layers;
using RenleVan.ExportarDados;
using RenleVan.RasterTools;
using RenleVan.Wizard;
using SharpMap.Data;
using SharpMap.Geometries;
using Xunit;

namespace RenleVan.Tests.App
{
    /// <summary>The data tools: the export wizard and contour lines (the database ones are in Db).</summary>
    public class DadosTests : AppTest
    {
        /// <summary>The first control of type T inside c (depth first) that matches.</summary>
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

        internal static void Clica(Control c, string botao)
        {
            Ctl<Button>(c, b => b.Text == botao).PerformClick();
        }

        /// <summary>The text box beside the label in the form's field table.</summary>
        internal static TextBox Campo(Control c, string rotulo)
        {
            Label l = Ctl<Label>(c, x => x.Text == rotulo);
            return (TextBox)((TableLayoutPanel)l.Parent).GetControlFromPosition(1, ((TableLayoutPanel)l.Parent).GetRow(l));
        }

        /// <summary>
        /// Answers the dialogs of a job: the wizard (with wizard), the file dialog with ficheiro, a
        /// message box (its message goes to mensagens), and, with outro, any other dialog. A dialog
        /// that opens while another is answered runs its own loop, where only a new timer ticks:
        /// each answer keeps one running, which answers such dialogs in turn (an unknown one is
        /// closed and goes to mensagens).
        /// </summary>
        internal static Func<Form, bool> Responde(List<string> mensagens, Action<FrmWizard> wizard = null, string ficheiro = null, Func<Form, bool> outro = null)
        {
            HashSet<Form> vistos = new HashSet<Form>();
            Func<Form, bool> responde = null;
            responde = f =>
            {
                if (!vistos.Add(f))
                    return true;
                using (Timer t = new Timer { Interval = 100 })
                {
                    t.Tick += (s, e) =>
                    {
                        foreach (Form g in Application.OpenForms.Cast<Form>().ToList())
                            if (g.Visible && g.Modal && !vistos.Contains(g) && !responde(g))
                            {
                                mensagens.Add(g.GetType().Name + ": " + Textos(g));
                                g.Close();
                            }
                    };
                    t.Start();
                    if (f is FrmWizard && wizard != null)
                        wizard((FrmWizard)f);
                    else if (f.GetType().Name == "DialogForm" && ficheiro != null)
                    {
                        Ctl<ComboBox>(f, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = ficheiro;
                        ((Button)f.AcceptButton).PerformClick();
                    }
                    else if (f.GetType().Name == "MessageBoxForm")
                    {
                        mensagens.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
                    else
                        return outro != null && outro(f);
                }
                return true;
            };
            return responde;
        }

        static Control Passo(FrmWizard w)
        {
            return w.Passos.Single(p => p.Parent != null);
        }

        /// <summary>
        /// Goes through the export wizard as a user does: the format and the data, Seguinte
        /// without a destination (a mistake), the destination through the browse button, the
        /// coordinate system (unchanged when null); returns the summary and clicks Terminar.
        /// </summary>
        internal static string Exporta(FrmWizard w, string formato, string dados, string projeccao)
        {
            ListBox formatos = Ctl<ListBox>(w);
            formatos.SelectedItem = formatos.Items.Cast<IExportador>().Single(e => e.nome == formato);
            Ctl<RadioButton>(w, r => r.Text == dados).Checked = true;
            Clica(w, Mensagens.Seguinte);
            Clica(w, Mensagens.Seguinte);
            Assert.IsType<ctlExporta_EscolheFicheiro>(Passo(w));
            Clica(w, "...");
            Clica(w, Mensagens.Seguinte);
            if (projeccao != null)
                Ctl<TextBox>(Passo(w)).Text = projeccao;
            Clica(w, Mensagens.Seguinte);
            Clica(w, Mensagens.Seguinte);
            string resumo = Ctl<TextBox>(Passo(w)).Text;
            Clica(w, Mensagens.Terminar);
            return resumo;
        }

        [Fact]
        public void SelectedFeaturesAreExportedByTheWizardToANewShapefile()
        {
            string saida = Path.Combine(Dir, "saida.shp");
            List<string> mensagens = new List<string>();
            string resumo = null;
            Programa((app, mapa) =>
            {
                IVSVectorLayer origem = Adiciona(mapa, Squares(Dir));
                origem.Seleciona(new BoundingBox(15, -1, 55, 11), ComportamentoSelecao.Limpa);
                app.ActualizaEstadoInterface();
                Clica(app, Comando<cmdExportarLayer>(app));
            }, Responde(mensagens, w => resumo = Exporta(w, "ESRI ShapeFile", Mensagens.Seleccionados, "EPSG:3763"), saida));

            Assert.Equal(new[] { Mensagens.EscolherFicheiroExportarLayer }, mensagens);
            Assert.Contains("Resultado: " + Mensagens.Concluido, resumo);
            IVSVectorLayer l = Open(saida);
            FeatureDataTable t = l.DataSourceVS.ExecuteSelect("", "").Tables[0];
            Assert.Equal("f1@20,0 f2@40,0", string.Join(" ", t.Rows.Cast<FeatureDataRow>().Select(r => r["NOME"] + "@" + r.Geometry.GetBoundingBox().Min.X + "," + r.Geometry.GetBoundingBox().Min.Y)));
            Assert.Equal(new[] { "NOME", "POP", "DATA" }, l.DataSourceVS.GetNewTable().Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).Where(c => c != "OID"));
            Assert.Equal("ETRS_1989_Portugal_TM06", l.DataSourceVS.CoordinateSystem.Name);   // GDAL writes the .prj in ESRI's names
        }

        /// <summary>A w x h GeoTIFF of bytes, cota(x, y), 10 m pixels down from (0, 10 h), in EPSG:3763.</summary>
        static string GeoTiff(string tif, int w, int h, Func<int, int, byte> cota)
        {
            int oEscala = 8 + 2 + 12 * 12 + 4, oPonto = oEscala + 24, oGeo = oPonto + 48, oPixels = oGeo + 32;
            using (BinaryWriter b = new BinaryWriter(File.Create(tif)))
            {
                b.Write((ushort)0x4949); b.Write((ushort)42); b.Write(8); b.Write((ushort)12);
                Action<ushort, ushort, int, int> tag = (id, tipo, n, v) => { b.Write(id); b.Write(tipo); b.Write(n); b.Write(v); };
                tag(256, 3, 1, w); tag(257, 3, 1, h); tag(258, 3, 1, 8); tag(259, 3, 1, 1); tag(262, 3, 1, 1); tag(273, 4, 1, oPixels);
                tag(277, 3, 1, 1); tag(278, 3, 1, h); tag(279, 4, 1, w * h); tag(33550, 12, 3, oEscala); tag(33922, 12, 6, oPonto); tag(34735, 3, 16, oGeo);
                b.Write(0);
                foreach (double d in new double[] { 10, 10, 0, 0, 0, 0, 0, h * 10, 0 })
                    b.Write(d);
                foreach (ushort k in new ushort[] { 1, 1, 0, 3, 1024, 0, 1, 1, 1025, 0, 1, 1, 3072, 0, 1, 3763 })
                    b.Write(k);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        b.Write(cota(x, y));
            }
            return tif;
        }

        [Fact]
        public void ContourLinesOfTheActiveRasterAreAddedToTheMap()
        {
            // heights 5, 15, ... 95 from west to east: the 20 m contours run north-south at x = 20, 40, 60, 80
            string tif = GeoTiff(Path.Combine(Dir, "cotas.tif"), 10, 10, (x, y) => (byte)(x * 10 + 5));
            string curvas = Path.Combine(Dir, "curvas.shp");
            List<string> mensagens = new List<string>();
            Programa((app, mapa) =>
            {
                mapa.TOC.LayerActivo = mapa.TOC.AddData(new VSRasterLayer("cotas", tif, app), true);
                Espera(mapa);
                app.ActualizaEstadoInterface();
                Clica(app, Comando<CurvasNivel>(app));
                Espera(mapa);

                IVSVectorLayer l = (IVSVectorLayer)mapa.TOC.lstLayers.Single(c => c.Vslyr.LayerName == "curvas").Vslyr;
                FeatureDataTable t = l.DataSourceVS.ExecuteSelect("", "").Tables[0];
                Assert.Equal("20@20 40@40 60@60 80@80", string.Join(" ", t.Rows.Cast<FeatureDataRow>().OrderBy(r => (double)r["ELEV"])
                    .Select(r => r["ELEV"] + "@" + Math.Round(r.Geometry.GetBoundingBox().Min.X))));
                Assert.Equal("ETRS_1989_Portugal_TM06", l.DataSourceVS.CoordinateSystem.Name);
            }, Responde(mensagens, ficheiro: curvas, outro: f =>
            {
                if (!(f is FrmCurvasNivel))
                    return false;
                Ctl<NumericUpDown>(f).Value = 20;
                Clica(f, "OK");   // no file yet: the message, and the dialog stays
                Assert.True(f.Visible);
                Clica(f, "...");
                Clica(f, "OK");
                return true;
            }));
            Assert.Equal(new[] { Mensagens.EscolherFicheiro }, mensagens);
        }
    }
}
