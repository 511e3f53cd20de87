/*
 * Recognises raster image files by the end of their path and wraps a matching path in a raster
 * layer named after the file.
 */
using System;
using RenleVan.Base;
using System.IO;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Layers.LayerFactory
{
    class RasterFileLayerFactory : ILayerFactory
    {
        #region ILayerFactory Members

        public IVSLayer GetLayer(string LayerPath, RenleVan.Core.IApplicationUI app)
        {
            if (IsLayer(LayerPath))
            {
                return LayerFactory.CreateVSRasterLayer(Path.GetFileNameWithoutExtension(LayerPath), LayerPath, app);
            }
            return null;
        }

        public bool IsLayer(string LayerPath)
        {
            // Each entry is tested as a suffix of the whole path, ignoring case, so "w001001.adf"
            // matches a file name and not just an extension. ".tiff" needs its own entry because
            // ".tif" is not a suffix of it.
            string[] extensoes = { ".ecw", ".tiff", ".tif", ".sid", "w001001.adf", ".ascii",".jpg",".jpeg",".jp2000",".jp2" };

            foreach (string e in extensoes)
            {
                if (LayerPath.EndsWith(e, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        #endregion
    }
}
