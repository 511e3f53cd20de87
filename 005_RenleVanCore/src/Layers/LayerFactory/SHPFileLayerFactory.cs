/*
 * Turns a path ending in ".shp" into a vector layer backed by shapefile info and named after the
 * file; any other path gives null.
 */
using System;
using RenleVan.Base;
using System.IO;

namespace RenleVan.Core.Layers.LayerFactory
{
    class SHPFileLayerFactory : ILayerFactory 
    {
        #region ILayerFactory Members

        public IVSLayer GetLayer(string FileName, RenleVan.Core.IApplicationUI app)
        {
            if (IsLayer(FileName))
            {
                // The layer is named after the file without its extension, so "roads.shp" becomes
                // "roads".
                VSShapeFileLayerInfo info = new VSShapeFileLayerInfo(FileName);
                IVSVectorLayer layer = LayerFactory.CreateVSVectorLayer(Path.GetFileNameWithoutExtension(FileName), app);
                layer.Iniciar(info, false);
                return layer;

            }
            return null;
        }

        public bool IsLayer(string FileName)
        {
            // The check ignores case, so "ROADS.SHP" also matches.
            return FileName.EndsWith(".shp", StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion
    }
}
