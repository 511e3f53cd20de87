/*
 * Map tool that shows tips describing the features under the cursor. A mouse move of more than
 * five pixels restarts a 100 ms timer and records the screen and world positions. When the timer
 * fires, or on mouse down, t_Tick queries each enabled vector layer that has a description field
 * and tooltips turned on. It searches a small box around the recorded world point and builds the
 * tip text from the matching rows. Deactivate stops the timer and hides the tip. Init creates the
 * timer, so it must run before Deactivate or any mouse move.
 */
using System;
using RenleVan.Core;
using System.Windows.Forms;
using RenleVan.Core.MapControl;
using SharpMap.Geometries;
using RenleVan.Core.Layers;
using SharpMap.Layers;
using SharpMap.Data;
using System.Data;
using RenleVan.Base;
using RenleVan.Core.UI;



namespace RenleVan.UI
{
    class Dicas:BaseTool 
    {
        /// <summary>
        /// Fires once per pause, because t_Tick stops it before doing any work.
        /// </summary>
        private Timer t;
        /// <summary>
        /// Screen position of the last accepted move, used to place the tip; xMapa and yMapa hold
        /// the matching world point used for the query.
        /// </summary>
        private int x;
        private int y;
        private double xMapa;
        private double yMapa;
        public Dicas()
            : base()
        {
        }
        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                // Clicking the command clears the map's active tool instead of setting one.
                app.mapaActivo.MapImage.ActiveTool = null;
                
            }
          
        }
        public override void Deactivate()
        {
            base.Deactivate();
            t.Stop();
            if (app.mapaActivo != null)
            {
                FrmMapa frmm = app.mapaActivo as FrmMapa;
                frmm.MapTip.Hide(frmm.mapControl1);
            }
        }
        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo | CondicoesActivo.LayerActivo;
            t = new Timer();
            t.Enabled = false;
            t.Interval = 100;
            t.Tick += new EventHandler(t_Tick);
        }
        void t_Tick(object sender, EventArgs e)
        {
            // OnMouseDown also calls this directly with null arguments, which is why the sender is
            // never used.
            t.Stop();
            if (app.mapaActivo != null)
            {
                FrmMapa frmm = app.mapaActivo as FrmMapa;
                string texto = "";

                foreach (CtlLayerTOC ctl in frmm.TOC.lstLayers)
                {
                    try
                    {
                        if (ctl.Vslyr as IVSVectorLayer != null && (ctl.Vslyr as IVSVectorLayer).Enabled)
                        {
                            IVSVectorLayer ilyr = ctl.Vslyr as IVSVectorLayer;
                            if (ilyr.ti.campoDesc != null)
                            {
                                if (ilyr.MostraToolTip)
                                {
                                    FeatureDataSet ds = new FeatureDataSet();//cria um DataSet vazio e do tipo + indicado

                                    // The box reaches two pixels' worth of map units on each side:
                                    // with PixelWidth 0.5 the tolerance is 1, so the box runs from
                                    // xMapa-1 to xMapa+1.
                                    double tolerance = frmm.mapControl1.PixelWidth * 2;
                                    SharpMap.Geometries.BoundingBox bb = new SharpMap.Geometries.BoundingBox(new Point(xMapa - tolerance, yMapa - tolerance), new Point(xMapa + tolerance, yMapa + tolerance));
                                    ilyr.DataSourceVS.Open();
                                    ilyr.DataSource.ExecuteIntersectionQuery(bb, ds);
                                    if (ds.Tables.Count > 0)
                                    {
                                        FeatureDataTable fdt = ds.Tables[0];
                                        // The layer name heading is added only before the first
                                        // matching row, so layers with no hits add no text.
                                        bool primeiro = true;
                                        foreach (FeatureDataRow row in fdt.Rows)
                                        {
                                            if (primeiro)
                                            {
                                                primeiro = false;
                                                texto += ilyr.LayerName + "\n";
                                            }
                                            texto += " - " + ilyr.ti.campoDesc.descricao + " : " + row[ilyr.ti.campoDesc.nome] + "\n";
                                        }
                                       
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error replaces all text gathered so far, including other layers'
                        // results, with the message and stack trace; later layers still append
                        // after it.
                        texto = Mensagens.Erro  + "\n" + ex.Message + "\n" + ex.StackTrace;
                    }

                    // Runs inside the loop, so the tip is shown again after each layer and grows
                    // as more layers add text; the tip stays up for 5 seconds. It is shown beside the
                    // cursor: under Mono a tip under the pointer takes the mouse from the map's
                    // panels, whose MouseLeave makes the ToolTip hide it at once.
                    if (texto != "")
                    {
                        frmm.MapTip.ToolTipTitle = "";
                        frmm.MapTip.Show(texto, frmm.mapControl1, x + 16, y + 16, 5000);
                    }
                }
            }
        }

        public override void OnMouseDown(Point WorldPos, MouseEventArgs ImagePos)
        {
            t_Tick(null, null);
            
        }
        public override void OnMouseMove(Point WorldPos, MouseEventArgs ImagePos)
        {
            // Moves of five pixels or less on both axes are ignored. From (100,100) to (104,103)
            // nothing changes, while a move to (106,100) restarts the timer and updates the query
            // point, so the tip appears 100 ms after the cursor settles.
            if (Math.Abs(x - ImagePos.X) > 5 || Math.Abs(y - ImagePos.Y) > 5)
            {
                t.Stop();
                t.Start();
                x = ImagePos.X;
                y = ImagePos.Y;
                xMapa = WorldPos.X;
                yMapa = WorldPos.Y;
            }
            
        }
    }
}
