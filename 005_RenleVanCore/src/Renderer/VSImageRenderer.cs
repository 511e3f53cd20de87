/*
 * Renders a SharpMap map to a bitmap and converts between a map's pixel width and a scale number,
 * using the physical width of a screen pixel read once in the constructor. Render works out the
 * current scale with GetEscala and draws only the enabled layers whose visible range contains it,
 * or none while OpenProject is set.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using SharpMap.Layers;
using SharpMap.Renderer.DefaultImage;
using SharpMap;
using RenleVan.Core.MapControl;

namespace RenleVan.Core.Renderer
{
    /// <summary>
    /// Default image renderer
    /// </summary>
    public class VSImageRenderer : SharpMap.Renderer.DefaultImageRenderer
    {
        /// <summary>
        /// Millimetres per pixel across the screen: the display's horizontal size in millimetres
        /// over its horizontal resolution.
        /// </summary>
        private double w_px_mon;

        public VSImageRenderer()
        {
            IntPtr hDC = Win32API.GetDC(IntPtr.Zero);
            double HorzSizeInMilimeters = Win32API.GetDeviceCaps(hDC, Win32API.HORZSIZE);
            double HorzResInPixels = Win32API.GetDeviceCaps(hDC, Win32API.HORZRES);
            w_px_mon = HorzSizeInMilimeters / HorzResInPixels;
        }
        public double GetEscala(IMapControl map)
        {
            // Example: PixelWidth 0.5 with w_px_mon 0.25 gives 0.5 / 0.25 * 1000 = 2000.
            return map.PixelWidth / w_px_mon * 1000;
        }
        public double GetEscala(Map map)
        {
            return map.PixelWidth / w_px_mon * 1000;
        }
        public double GetZoomFromEscala(Map map, int escala)
        {
            // Inverse of GetEscala, giving the map width for a scale: 2000 * 800 px * 0.25 / 1000
            // = 400, and 400 / 800 = 0.5 gives back 2000.
            return escala * map.Size.Width * w_px_mon / 1000.0;
        }
        public double GetZoomFromEscala(IMapControl map, int escala)
        {
            return escala * map.Size.Width * w_px_mon / 1000.0;
        }
        public override Image Render(Map map, out string mimeType)
        {
            if (map.Layers == null || map.Layers.Count == 0)
                throw (new InvalidOperationException("No layers to render"));

            img = new System.Drawing.Bitmap(map.Size.Width, map.Size.Height);
            double escala = GetEscala(map);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

                g.Clear(map.BackColor);
                g.PageUnit = System.Drawing.GraphicsUnit.Pixel;

                if (!OpenProject)
                {
                    for (int i = 0; i < map.Layers.Count; i++)
                    {
                        ILayer layer = map.Layers[i];
                        if (layer.Enabled)
                        {
                            // Both bounds are inclusive here, so a layer whose MinVisible equals
                            // the scale is still drawn.
                            if (layer.MaxVisible >= escala && layer.MinVisible <= escala)
                                RenderLayer(layer, map, g, img);
                        }
                    }
                }
                // Raised whether or not any layer was drawn.
                OnRenderDone();
            }
            mimeType = "image/bitmap";
            return img;
        }
        public bool OpenProject;
        void VSImageRenderer_LayerRendered(object sender, EventArgs e)
        {
            OnLayerRendered((sender as ILayer), img);
        }
    }
}
