using System;
using System.Windows.Forms;
using SharpMap.Data;
using SharpMap.Geometries;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;
using RenleVan.Core.UI;

namespace RenleVan.Edicao.Botoes
{
    /// <summary>
    /// Map tool that chooses the features of the layer being edited: a click takes those under
    /// the cursor, a drag those touching the box drawn. The new choice replaces the old one;
    /// with Shift it is added to it, and a Shift-click on a chosen feature takes it out.
    /// </summary>
    public class Selecionar : BaseTool, IMapTool
    {
        public override void OnClick()
        {
            if (app.mapaActivo != null)
                app.mapaActivo.MapImage.ActiveTool = this;
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.EmEdicao;
        }

        #region IMapTool Members

        public void MouseDown(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
            if (e.Button != MouseButtons.Left || app.mapaActivo == null)
                return;
            MotorEdicao me = (app.mapaActivo as FrmMapa).mEdicao;
            if (!me.EmEdicao)
                return;

            bool junta = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            // The same tolerance, four pixels, as the layer's box selection.
            double tolerancia = mapControl.PixelWidth * 4;
            int escolhido = junta ? me.FindFeature(pt, tolerancia) : -1;

            // The map control draws the box while the button is held and returns it on release;
            // a click gives a box of no size at the cursor.
            BoundingBox box = mapControl.TrackRectangle(pt);
            if (box == null)
                return;
            box.CheckMinMax();

            bool clique = box.Width < tolerancia && box.Height < tolerancia;
            if (escolhido >= 0 && clique)
            {
                me.LayerEdicao.Seleccao.Remove((me.Selecionados[escolhido] as FeatureDataRow).OID);
            }
            else
            {
                // A click searches around the cursor, so points and lines need not be hit exactly.
                me.LayerEdicao.Seleciona(clique ? box.Grow(tolerancia) : box, junta ? ComportamentoSelecao.Adiciona : ComportamentoSelecao.Limpa);
                // The chosen features are put in the editing cache, where the edits look for them.
                foreach (FeatureDataRow row in me.Selecionados)
                {
                    me.AddFeature(row.OID);
                }
            }
            mapControl.Refresh(me.LayerEdicao);
            app.ActualizaEstadoInterface();
        }

        public void MouseUp(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
        }

        public void MouseMove(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
        }

        public void MouseWheel(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
        }

        public void MouseEnter(IMapControl mapControl)
        {
        }

        public void MouseLeave(IMapControl mapControl)
        {
        }

        public Cursor MapCursor
        {
            get { return Cursors.Default; }
        }

        #endregion
    }
}
