/*
 * Shows a modal properties dialog for a map layer and adapts its tabs to the layer's kind. Show
 * stores the layer, map control and application, then blocks in ShowDialog. The Load handler runs
 * inside that call, removes the tabs that do not fit the layer and hands the layer, its first
 * legend and the map to the tab controls. On closing, when an application was given, the table of
 * contents of the active map rebuilds its panel controls and repaints.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenleVan.Core.Layers;
using SharpMap.Layers;
using RenleVan.Core.MapControl;
using RenleVan.Core;

namespace RenleVan.LayerProperties
{
    public partial class FrmPropertiesLayer : Form,IPropertiesVectorLayer
    {
        /// <summary>
        /// Backing fields for the st, mapimage and ti properties.
        /// </summary>
        internal IVSLayer _st;
        internal IMapControl _mapimage;
        internal Parser.TabelaInfo _ti;
        /// <summary>
        /// Null when the two-argument Show is used.
        /// </summary>
        internal IApplicationUI app;
        public FrmPropertiesLayer()
        {
            InitializeComponent();
        }

        #region IPropertiesVectorLayer Members



        private void FrmPropertiesVectorLayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With no application there is no table of contents to rebuild.
            if (app == null)
                return;
            app.mapaActivo.TOC.AdicionaControlosPainel();
            ((Control)app.mapaActivo.TOC).Refresh();
        }

        public void Show(IVSLayer st, IMapControl mapImage, IApplicationUI app)
        {
            // Appends the layer name to the caption each time Show is called.
            this.Text += " " + st.LayerName;
            this.app = app;
            this.st = st;
            this.mapimage = mapImage;
            ctlDados1.app = app;
            // Blocks until the dialog closes; Load fires during this call, after st and mapimage
            // are set.
            this.ShowDialog();
        }
        public void Show(IVSLayer st, IMapControl mapImage)
        {
            Show(st, mapImage, null);
        }

        private void tabPage4_Enter(object sender, EventArgs e)
        {
            
        }
        #endregion



        private void FrmPropertiesVectorLayer_Load(object sender, EventArgs e)
        {
            // A vector layer keeps every tab but the raster one; the symbol and filter tabs use
            // the first legend of the layer's legend list.
            if (st is IVSVectorLayer)
            {
                ctlSimbolo1.leg = ((IVSVectorLayer)st).LyrLeg.Legends[0];
                ctlListaAtributos1.lyr = (IVSVectorLayer)st;
                ctlFiltro1.mapimage = mapimage;
                ctlFiltro1.app = app;
                ctlFiltro1.lyr = ((IVSVectorLayer)st).LyrLeg.Legends[0].vslyr;
                ctlRotulo1.vslyr = (IVSVectorLayer)st;
                ctlRotulo1.app = app;
                this.tabPropriedades.TabPages.Remove(tbpRaster);
            }
            else if (st is IVSRasterLayer)
            {
                // A raster layer keeps only the data and raster tabs.
                tabPropriedades.TabPages.Remove(tbpAtributos);
                tabPropriedades.TabPages.Remove(tbpFiltro);
                tabPropriedades.TabPages.Remove(tbpRotulo);
                tabPropriedades.TabPages.Remove(tbpSimbolos);
                ctlRaster1.Carrega(st as IVSRasterLayer);
            }
            else if (st is IVSWMSLayer)
            {
                // A WMS layer keeps only the data tab, and so does any other kind of layer in the
                // branch below.
                tabPropriedades.TabPages.Remove(tbpAtributos);
                tabPropriedades.TabPages.Remove(tbpFiltro);
                tabPropriedades.TabPages.Remove(tbpRotulo);
                tabPropriedades.TabPages.Remove(tbpSimbolos);
                tabPropriedades.TabPages.Remove(tbpRaster);
            }
            else
            {
                tabPropriedades.TabPages.Remove(tbpAtributos);
                tabPropriedades.TabPages.Remove(tbpFiltro);
                tabPropriedades.TabPages.Remove(tbpRotulo);
                tabPropriedades.TabPages.Remove(tbpSimbolos);
                tabPropriedades.TabPages.Remove(tbpRaster);

            }
            // Runs for every kind of layer, so the data tab is always loaded.
            ctlSimbolo1.mapImage = mapimage;
            ctlDados1.Carrega(mapimage, st);
        }

        #region IPropertiesVectorLayer Members

        /// <summary>
        /// Wraps _st for IPropertiesVectorLayer; Show sets it before the form loads.
        /// </summary>
        public IVSLayer st
        {
            get
            {
                return _st;
            }
            set
            {
                _st = value;
            }
        }

        public IMapControl mapimage
        {
            get
            {
                return _mapimage;
            }
            set
            {
                _mapimage = value;
            }
        }


        public Parser.TabelaInfo ti
        {
            get 
            { 
                return _ti; 
            }
            set
            {
                _ti = value;
            }
        }

        #endregion
    }
}
