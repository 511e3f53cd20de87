/*
 * Command that, when the active map's selected layer is a VSRasterLayer, shows FrmCurvasNivel and,
 * if the user confirms it, adds the file the dialog names to the map's table of contents as a
 * VSShapeFileLayerInfo. The Enabled getter repeats the same raster check on every read and stores
 * the result in the base property.
 */
#region

using System;
using System.Windows.Forms;
using GeoAPI.Geometries;
using SharpMap.Rendering;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.UI;
using SharpMap.Layers;

#endregion

namespace RenleVan.RasterTools
{
    internal class CurvasNivel : BaseCommand
    {
        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                var elevationSurfaceForm = new FrmCurvasNivel();
                // The dialog is built before this check but is only shown when the selected layer
                // is a raster.
                if (app.mapaActivo.TOC.LayerActivo.Vslyr is VSRasterLayer)
                {
                    elevationSurfaceForm.SetApp(app);
                    if (elevationSurfaceForm.ShowDialog() == DialogResult.OK)
                        AddData(elevationSurfaceForm.FileName);
                }
            }
        }

        private void AddData(string filename)
        {
            // Garbage is collected and pending window messages are processed before the new layer
            // is loaded.
            GC.Collect();
            System.Windows.Forms.Application.DoEvents();
            GC.Collect();
            app.mapaActivo.TOC.AddData(new VSShapeFileLayerInfo(filename, false), true);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.Attivo;
        }

        public override bool Enabled
        {
            get
            {
                try
                {
                    // If any link in this chain throws, such as when no map is active, the command
                    // is disabled.
                    base.Enabled = app.mapaActivo.TOC.LayerActivo.Vslyr is VSRasterLayer;
                }
                catch (Exception)
                {
                    base.Enabled = false;
                }
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;

            }
        }
    }
}
