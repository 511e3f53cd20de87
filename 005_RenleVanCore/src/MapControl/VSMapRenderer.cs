using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using SharpMap.Layers;
using SharpMap.Renderer;
using SharpMap.Geometries;
using System.Collections.Generic;

namespace RenleVan.Core.MapControl
{
	/// <summary>
	/// Default map renderer
	/// </summary>
	public class VSMapRenderer : IMapRenderer
	{
        /// <summary>
        /// When true, each visible layer is drawn through its own cached image and the control is
        /// notified after each one. When false, layers are drawn straight onto the target with no
        /// caching.
        /// </summary>
        public bool ShowPartialRender = true;

		/// <summary>
		/// Renders the map to a new bitmap
		/// </summary>
		/// <param name="map">Map to be rendered</param>
		/// <returns>Image of the rendered map</returns>
        public Bitmap RenderMap(IMapControl map)
        {
            mapControl = map;
            // An empty layer list throws rather than returning a blank image.
            if (map.Layers == null || map.Layers.Count == 0)
                throw (new InvalidOperationException("No layers to render"));

            img = new Bitmap(map.Size.Width, map.Size.Height);
            
            using (Graphics g = Graphics.FromImage(img))
            {
                g.Clear(map.BackColor);

                //Draw layers appropriately
                double escala = map.GetEscala();
                if (_RenderingEnabled)
                {
                    g.PageUnit = GraphicsUnit.Pixel;
                    // Layers are drawn in index order, so later layers paint over earlier ones.
                    for (int i = 0; i < map.Layers.Count; i++)
                    {
                        ILayer lyr = map.Layers[i];
                        // A layer is drawn only when escala is within its range, from MinVisible
                        // (exclusive) up to MaxVisible (inclusive).
                        if (lyr.Enabled && lyr.MaxVisible >= escala && lyr.MinVisible < escala)
                        {
                            if (ShowPartialRender)
                                RenderLayer(lyr, map, g, img);
                            else
                                PrintLayer(lyr, map, g, null);
                        }
                    }
                }
            }

            return img;
        }

        public Bitmap RenderLayers(SharpMap.Layers.LayerCollection Layers, Size BmpSize, BoundingBox env, Color BackColor)
        {
            // Uses a fresh control sized to BmpSize and fitted to env, so this render does not
            // depend on any on-screen view.
            mapControl = new GDIMapControl();
            mapControl.Size = BmpSize;
            mapControl.ZoomToBox(env);
            mapControl.ZoomToBox(env);
            // This forces the loop below onto PrintLayer, so these layers are not cached. The flag
            // stays false for later calls on this renderer.
            ShowPartialRender = false;

            if (Layers == null || Layers.Count == 0)
                throw (new InvalidOperationException("No layers to render"));

            img = new Bitmap(BmpSize.Width, BmpSize.Height);

            using (Graphics g = Graphics.FromImage(img))
            {
                g.Clear(BackColor);

                //Draw layers appropriately
                double escala = mapControl.GetEscala();
                if (_RenderingEnabled)
                {
                    g.PageUnit = GraphicsUnit.Pixel;
                    for (int i = 0; i < Layers.Count; i++)
                    {
                        ILayer lyr = Layers[i];
                        if (lyr.Enabled && lyr.MaxVisible >= escala && lyr.MinVisible < escala)
                        {
                            if (ShowPartialRender)
                                RenderLayer(lyr, mapControl, g, img);
                            else
                                PrintLayer(lyr, mapControl, g, null);
                        }
                    }
                }
            }

            return img;
        }

        /// <summary>
        /// Draws straight onto the given Graphics with no caching, using the same scale rule as
        /// RenderMap.
        /// </summary>
        public void PrintMap(IMapControl map, Graphics g)
        {
            g.Clear(map.BackColor);

            double escala = map.GetEscala();
            if (_RenderingEnabled)
            {
                g.PageUnit = GraphicsUnit.Pixel;
                for (int i = 0; i < map.Layers.Count; i++)
                {
                    ILayer lyr = map.Layers[i];
                    if (lyr.Enabled && lyr.MaxVisible >= escala && lyr.MinVisible < escala)
                    {
                        PrintLayer(lyr, map, g, null);
                    }
                }
            }
        }
        /// <summary>
        /// Draws one layer straight onto g. Groups recurse into their sublayers. A layer of any
        /// other kind draws nothing.
        /// </summary>
        void PrintLayer(ILayer lyr, IMapControl m, Graphics g, Bitmap img)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (lyr is LayerGroup)
            {
                //Render all sublayer recursively
                foreach (ILayer l in ((LayerGroup)lyr).Layers)
                    PrintLayer(l, m, g, img);
            }
            else if (lyr is IVectorLayer)
            {
                SharpMap.Renderer.DefaultImage.DefaultVectorRenderer vr = new SharpMap.Renderer.DefaultImage.DefaultVectorRenderer();
                    vr.RenderLayer(lyr, m.GetMap(), g, null);
            }
            else if (lyr is IGdiRasterLayer)
            {
                (lyr as IGdiRasterLayer).DrawToGraphics(m.GetMap(), m.Envelope, g, null);
            }
            else if (lyr is ILabelLayer)
            { 
                SharpMap.Renderer.DefaultImage.DefaultLabelRenderer labelR = new SharpMap.Renderer.DefaultImage.DefaultLabelRenderer();
                    labelR.RenderLayer(lyr, m.GetMap(), g, null);
            }

            sw.Stop();
        }
        /// <summary>
        /// Draws a layer
        /// </summary>
        /// <param name="lyr">Reference to the layer to draw</param>
        /// <param name="m">Map object</param>
        /// <param name="g">Graphics object reference</param>
        protected void RenderLayer(ILayer lyr, IMapControl m, Graphics g, Bitmap img)
        {
            RenderBuffer rb = null;
            if (RenderBuffers.ContainsKey(lyr))
            {
                RenderBuffer guardado = RenderBuffers[lyr];
                if (guardado.Envelope.Equals(m.Envelope))
                    rb = guardado;
            }

            if (rb == null)
            {
                rb = new RenderBuffer();
                rb.image = new Bitmap(m.Size.Width, m.Size.Height);
                rc_image = rb.image;
                rb.Envelope = m.Envelope;
                using (Graphics rg = Graphics.FromImage(rb.image))
                {
                    // A transparent background lets the cached image be laid over the layers
                    // beneath it.
                    rg.Clear(Color.Transparent);
                    PrintLayer(lyr, m, rg, rb.image);
                }
                // The image drawn for the old envelope is disposed once replaced.
                RenderBuffer antigo;
                RenderBuffers.TryGetValue(lyr, out antigo);
                RenderBuffers[lyr] = rb;
                if (antigo != null)
                    antigo.image.Dispose();
            }
            // Drawn at the origin with no scaling, so the cached image must match the map size in
            // pixels.
            g.DrawImageUnscaled(rb.image, 0, 0);
            
            if (ShowPartialRender)
                m.LayerRendered(rc_image);
        }

        public void LayerPartialRenderedHandler(object sender, EventArgs e)
        {
            mapControl.LayerRendered(rc_image);
        }

        Dictionary<ILayer, RenderBuffer> RenderBuffers = new Dictionary<ILayer, RenderBuffer>();
        
        /// <summary>
        /// Gets or sets an indicator, if the rendering is enabled
        /// </summary>
        /// <remarks>
        /// If rendering is disabled, only the background is displayed.
        /// Setting this property to false instead of removing layers and/or changing the visibility flag of the individual layers, 
        /// is an easy way to speed up the map during configuration, as it eliminates the rendering time of the layers.
        /// </remarks>
        public bool RenderingEnabled
        {
            get { return _RenderingEnabled; }
            set { _RenderingEnabled = value; } 
        }
        
        /// <summary>
        /// Drops one layer's cached image so the next render redraws that layer.
        /// </summary>
        public void LimpaBuffers(ILayer lyr)
        {
            RenderBuffers.Remove(lyr);
        }
        /// <summary>
        /// Empties the cache, forcing all layers to redraw. The images are not disposed (as in
        /// LimpaBuffers(lyr)): a drawing under way may still hand one to the map's LayerRendered.
        /// </summary>
        public void LimpaBuffers()
        {
            RenderBuffers.Clear();
        }
        #region Members
        private bool _RenderingEnabled = true;
		private Bitmap img = null;
        private IMapControl mapControl;
	    private Bitmap rc_image;
	    #endregion
    }
    /// <summary>
    /// Cached rendering of one layer, valid only for the envelope it was drawn for.
    /// </summary>
    class RenderBuffer
    {
        internal BoundingBox Envelope;
        internal Bitmap image;
    }

    public class LayerRenderedEventArgs : EventArgs
    {
        private readonly ILayer _lyr;
        private readonly Image _img;
        private ILayer Layer { get { return _lyr; } }
        public Image img { get { return _img; } }

        public LayerRenderedEventArgs(ILayer lyr, Image img)
            : base()
        {
            _lyr = lyr;
            _img = img;
        }
    }
}
