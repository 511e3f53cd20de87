/*
 * A panel that lists map layers as stacked rows and keeps the map's layer collection in step with
 * that list. Inicia must run first, since it supplies the map control, application and map form
 * that the add, refresh and menu paths use. Adding data creates a row, picks a layer name not
 * already on the map, rebuilds the map's layer order with OrdenaMapa, then ActualizaMapa copies
 * each row's checkbox into the layer's enabled flag and sets coordinate transformations against
 * the form's system. Dragging a row onto the panel moves it to the end of the list and rebuilds
 * the order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Base;
using RenleVan.Core.UI;
using SharpMap.CoordinateSystems.Transformations;
using SharpMap.Layers;
using RenleVan.Core.Layers;
using SharpMap.CoordinateSystems;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using RenleVan.Core.MapControl;

namespace RenleVan.Core
{
	public class SharpMapTOC : UserControl
    {

        /// <summary>
        /// Row order drives both the vertical layout (index 0 at the top) and the map order, which
        /// OrdenaMapa builds from the last row to the first.
        /// </summary>
        public List<CtlLayerTOC> lstLayers = new List<CtlLayerTOC>();        
        /// <summary>
        /// Shared factory that builds the forward and inverse transformations in ActualizaMapa.
        /// </summary>
        private CoordinateTransformationFactory ctFac = new CoordinateTransformationFactory();
        private IFrmMapa frmMapa = null;
        private CtlLayerTOC _LayerActivo = null;
        public ContextMenuUI ctxMenu;
        private IApplicationUI app;

        public IMapControl mapImage;

		public SharpMapTOC()
        {
			InitializeComponent();
		}
		/// <summary>
		/// Always reports true, so AddData(IVSLayerInfo) always creates rows that accept drops. The
		/// assignment still reaches the control, which Mono needs to take drops on the panel.
		/// </summary>
		public override bool AllowDrop
		{
			get { return true; }
			set { base.AllowDrop = value; }
		}

        /// <summary>
        /// Each row's top is the sum of the heights of the rows before it, so heights 20, 35 and 20
        /// give tops 0, 20 and 55, and every row takes the full client width.
        /// </summary>
        public void AdicionaControlosPainel()
        {
            if(VSUtils.ModoWEB)
                return;

			SuspendLayout();
            // The rows are put back only when they changed: under Mono re-adding them makes the
            // panel paint again, and each paint lays it out.
            bool iguais = Controls.Count == lstLayers.Count;
            for (int i = 0; iguais && i < lstLayers.Count; i++)
                iguais = Controls[i] == lstLayers[i];
            if (!iguais)
                Controls.Clear();
            for (int i = 0; i < lstLayers.Count; i++)
            {
				int top = 0;
                CtlLayerTOC v = lstLayers[i];
                // Setting Parent puts the row back into Controls after a Clear, in list order.
                v.Parent = this;
                v.ActualizaTamanhos();
                for (int j = 0; j < i; j++)
                    top += lstLayers[j].Height;
                v.SetBounds(0, top, ClientRectangle.Width, lstLayers[i].Height);
            }
            ResumeLayout();
        }
        /// <summary>
        /// Marks only the given row as active and clears the flag on every other row; a null value
        /// leaves the flags unchanged but still asks the application to refresh its interface
        /// state.
        /// </summary>
        public CtlLayerTOC LayerActivo
        {
            set
            {
                _LayerActivo = value;
                if (_LayerActivo != null)
                {
                    _LayerActivo.IsActiveLayer = true;
                    foreach (CtlLayerTOC c in lstLayers)
                    {
                        if (c != value)
                            c.IsActiveLayer = false;
                    }
                }
                if (app != null)
                    app.ActualizaEstadoInterface();
            }
            get
            {
                return _LayerActivo;
            }
        }
        /// <summary>
        /// Must be called before AddTOCMenuItem, because ctxMenu stays null until then, and before
        /// any AddData call, which uses mapImage and frmMapa.
        /// </summary>
        public void Inicia(IApplicationUI app, IMapControl mapImage, IFrmMapa frmMapa)
        {
            this.mapImage = mapImage;
            this.app = app;
            this.frmMapa = frmMapa;
            ctxMenu = new ContextMenuUI(app);
        }
        
        /// <summary>
        /// The strip is fetched again after each add so that the panel's menu includes the new
        /// command.
        /// </summary>
        public void AddTOCMenuItem(ICommand cmd)
        {
            ctxMenu.Add(cmd);
            ContextMenuStrip = ctxMenu.getContextMenu();            
        }
        public void ActualizaMapa(bool FazRefresh)
        {
            AdicionaControlosPainel();

            for (int i = 0; i < lstLayers.Count; i++)
            {
                IVSLayer layer = null;
                layer = lstLayers[i].Vslyr;
                layer.Enabled = lstLayers[i].chkLayerName.Checked;
                // The first layer with a coordinate system sets the form's system when the form
                // has none yet.
                if (frmMapa.CoordinateSystem == null && layer.CoordinateSystem != null)
                    frmMapa.CoordinateSystem = layer.CoordinateSystem;

                if (frmMapa.CoordinateSystem != null && layer.CoordinateSystem != null)
                {
                    // Different systems get a forward and an inverse transformation; equal systems
                    // need none, so both are cleared.
                    if (!UtilsGeo.CoordinateSystemsEqual(frmMapa.CoordinateSystem, layer.CoordinateSystem))
                    {
                        layer.CoordinateTransformation = ctFac.CreateFromCoordinateSystems(layer.CoordinateSystem, frmMapa.CoordinateSystem);
                        layer.CoordinateTransformationInverse = ctFac.CreateFromCoordinateSystems(frmMapa.CoordinateSystem, layer.CoordinateSystem);
                    }
                    else
                    {
                        layer.CoordinateTransformation = null;
                        layer.CoordinateTransformationInverse = null;
                    }
                }
                else
                {
                    // If either system is missing, no transformation is possible and both are
                    // cleared.
                    layer.CoordinateTransformation = null;
                    layer.CoordinateTransformationInverse = null;
                }
            }
            if (FazRefresh)
                mapImage.Refresh();
        }
        public bool LayerExists(string nome)
        {
            return mapImage.GetLayerByName(nome) != null;
        }
        /// <summary>
        /// Shortcut that creates the row with dropping enabled.
        /// </summary>
        public CtlLayerTOC AddData(IVSLayer lyr,bool FazRefresh)
        {
            return AddData(lyr, FazRefresh, true);
        }
		public CtlLayerTOC AddData(IVSLayer lyr, bool FazRefresh,bool EnableAllowDrop)
		{
			CtlLayerTOC v=null;
			try
			{
				// Taken before the add, so it is true only for the first layer of an empty list.
				bool First = lstLayers.Count == 0;
				v = new CtlLayerTOC(lyr, mapImage, this);
				v.AllowDrop = EnableAllowDrop;
				v.ActualizaTamanhos();	
                // The suffix is always built from the original name, so with "Roads" and "Roads 1"
                // already on the map the new layer becomes "Roads 2". The check runs against the
                // map, not against the rows.
                int i = 1;
                string nome = v.Vslyr.LayerName;
                while(LayerExists(nome))
                    nome = v.Vslyr.LayerName + " " + i++;
                    
                v.Vslyr.LayerName = nome;

				// Appended rows go to the bottom of the list, which OrdenaMapa places first in the
				// map's layer collection.
				lstLayers.Add(v);
                OrdenaMapa();
                
				// The first layer sets the view: the map zooms to its envelope, a refresh is
				// forced and the new row becomes active.
				if (First)
				{
					mapImage.Refresh();
					if (lyr.Envelope != null)
						mapImage.ZoomToBox(lyr.Envelope);
					FazRefresh = true;
					LayerActivo = v;
				}
			}
			finally
			{
                // Runs even when building the row throws, so the panel and map are synced with
                // whatever was added; the exception still propagates.
                ActualizaMapa(FazRefresh);
			}
			return v;
        }
        /// <summary>
        /// Builds a vector layer from the layer info and inserts its row at the top of the list.
        /// Unlike the other overload, the first-layer zoom and activation happen only when the
        /// layer has an envelope.
        /// </summary>
        public CtlLayerTOC AddData(IVSLayerInfo li, bool FazRefresh)
        {
            CtlLayerTOC v = null;
            try
            {
                bool First = lstLayers.Count == 0;
                IVSVectorLayer lyr = new VSVectorLayer(li.LayerName,app);
                
                lyr.Iniciar(li,false);

                lyr.AplicaPropriedades(app,frmMapa);
                lyr.Enabled = true;
                v = new CtlLayerTOC(lyr, mapImage, this);
                // The panel's AllowDrop always reports true, so rows made here always accept
                // drops.
                v.AllowDrop = AllowDrop;
                v.ActualizaTamanhos();

                int i = 1;
                string nome = v.Vslyr.LayerName;
                while (LayerExists(nome))
                    nome = v.Vslyr.LayerName + " " + i++;

                v.Vslyr.LayerName = nome;

                lstLayers.Insert(0, v);
                OrdenaMapa();

                if (First && lyr.Envelope != null)
                {
                    mapImage.Refresh();
                    mapImage.ZoomToBox(lyr.Envelope);
                    FazRefresh = true;
                    LayerActivo = v;
                }
            }
            finally
            {
                ActualizaMapa(FazRefresh);
            }
            return v;
        }
       
        /// <summary>
        /// Clears the map's layers and re-adds the data layers from the last row to the first,
        /// skipping null rows. A second pass then adds each vector layer's label layer, so all
        /// label layers come after all data layers in the collection.
        /// </summary>
        public void OrdenaMapa()
        {
            mapImage.Layers.Clear();
            for (int i = lstLayers.Count-1; i >=0; i--)
            {
                IVSLayer layer = null;
                if (lstLayers[i] != null)
                {
                    layer = lstLayers[i].Vslyr;
                    mapImage.Layers.Add(layer);
                }
            }
            for (int i = lstLayers.Count - 1; i >= 0; i--)
            {
                IVSLayer layer = null;
                if (lstLayers[i] != null)
                {
                    layer = lstLayers[i].Vslyr;
                    if (layer is IVSVectorLayer)
                    {
                        // A label layer whose name is already on the map gets "1" appended until
                        // it is free, so "Labels" becomes "Labels1", then "Labels11".
                        IVSVectorLayer lyr = layer as IVSVectorLayer;
                    //existem novos rotulos
                    if (lyr.LayerRotulo != null)
                    {
                        //nomes podem nao ser unicos
                        while (LayerExists(lyr.LayerRotulo.LayerName))
                            lyr.LayerRotulo.LayerName = lyr.LayerRotulo.LayerName + "1";
                        
                        mapImage.Layers.Add(lyr.LayerRotulo);
                    }
                    }
                }
            }
  
        }
        /// <summary>
        /// Only widths follow the panel; tops are left to AdicionaControlosPainel.
        /// </summary>
        private void SharpMapTOC_Resize(object sender, EventArgs e)
        {
            SuspendLayout();
            Rectangle r;
            foreach (Control ctl in this.Controls)
            {
                r = ctl.Bounds;
                r.Width = this.ClientSize.Width;                
                ctl.Bounds = r;
            }
            ResumeLayout();
        }
        /// <summary>
        /// Layout is redone on every paint, which is how RemoveLayer's Refresh drops the removed
        /// row from the panel.
        /// </summary>
        private void SharpMapTOC_Paint(object sender, PaintEventArgs e)
        {
            AdicionaControlosPainel();
        }
        /// <summary>
        /// base.OnPaint raises the Paint event and so the layout pass; the border is drawn after
        /// it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            VSUtils.DrawBorder(this);
        }
        /// <summary>
        /// The bounds are exclusive: with MinVisible 1000 and MaxVisible 50000, a scale of 1000 or
        /// 50000 gives the dark grey back colour and only values strictly between them give white.
        /// </summary>
        public void ActualizaEscala(double escala)
        {
            foreach (CtlLayerTOC ct in lstLayers)
                ct.chkLayerName.BackColor = (escala > ct.Vslyr.MinVisible && escala < ct.Vslyr.MaxVisible) ? Color.White : Color.FromArgb(60,60,60);
        }
        internal void PerformDoubleClick()
        {
            // The first context menu item acts as the default action. Its enabled state is worked
            // out now, as the menu does when it opens, since the layer was just made active.
            if (ContextMenuStrip.Items.Count > 0)
            {
                if (ContextMenuStrip.Items[0].Tag is ICommand)
                    ContextMenuStrip.Items[0].Enabled = ((ICommand)ContextMenuStrip.Items[0].Tag).Enabled;
                ContextMenuStrip.Items[0].PerformClick();                
            }
        }

        /// <summary>
        /// Retorna uma layer dado o seu nome
        /// </summary>
        public IVSLayer GetLayer(string nome)
        {
            // Returns the first row whose name matches exactly, or null. Label layers have no row,
            // so they are never found here.
            foreach (CtlLayerTOC c in lstLayers)
            {
                if (c.Vslyr.LayerName == nome)
                    return c.Vslyr;
            }
            return null;
        }

        /// <summary>
        /// The dropped row moves to the end of the list. ActualizaMapa rebuilds the panel rows,
        /// OrdenaMapa rebuilds the map order, and any render in progress is cancelled before the
        /// final refresh.
        /// </summary>
        private void SharpMapTOC_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(CtlLayerTOC)))
            {
                CtlLayerTOC ct = (e.Data.GetData(typeof(CtlLayerTOC)) as CtlLayerTOC);
                lstLayers.Remove(ct);
                lstLayers.Add(ct);
                ActualizaMapa(false);                
                OrdenaMapa();
                if (mapImage.IsRenderering)
                    mapImage.CancelRenderer();
                mapImage.Refresh();
            }
        }

        private void SharpMapTOC_DragEnter(object sender, DragEventArgs e)
        {
            // Only a dragged layer row gets the Move effect; any other data leaves the effect
            // unchanged, so it cannot be dropped.
            if (e.Data.GetDataPresent(typeof(CtlLayerTOC)))
            {
                e.Effect = DragDropEffects.Move;
            }
        }



        /// <summary>
        /// A vector layer's attribute table is closed before its row is removed. The panel refresh
        /// then lets the paint pass lay out the remaining rows.
        /// </summary>
        public void RemoveLayer(CtlLayerTOC ct)
        {
            if (ct.Vslyr is IVSVectorLayer)
                (ct.Vslyr as IVSVectorLayer).FechaTabelaAtributos();
            lstLayers.Remove(ct);
            OrdenaMapa();
            this.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            // components is released only on an explicit dispose and only when it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SharpMapTOC
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DoubleBuffered = true;
            this.Name = "SharpMapTOC";
            this.Size = new System.Drawing.Size(165, 191);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SharpMapTOC_Paint);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.SharpMapTOC_DragDrop);
            this.Resize += new System.EventHandler(this.SharpMapTOC_Resize);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.SharpMapTOC_DragEnter);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
		/// Required designer variable.
		/// </summary>		
		private IContainer components;
		
	}
}
