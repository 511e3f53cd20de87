/*
 * Recognises DXF files by their extension and offers four layer infos for each one, one per CAD
 * subtype: point, line, polygon and text.
 */
using RenleVan.Core.Layers.CAD;

namespace RenleVan.Core.Layers.LayerInfoFactory
{
    public class DXFLayerInfoFactory : IVSLayerInfoFactory
    {
        #region IVSLayerInfoFactory Members

        public string FactoryKey
        {
            get { return "DXF"; }
        }

        public string IsDatabase(string path)
        {
            // The comparison ignores case, so "Plan.DXF" matches and returns "DXF". Any other path
            // returns null, which callers treat as "not handled".
            return !path.EndsWith(".dxf", System.StringComparison.CurrentCultureIgnoreCase) ? null : FactoryKey;
        }

        public void EnumerateDatabase(string path, System.Collections.Generic.List<string> files,
                                      System.Collections.Generic.List<IVSLayerInfo> result)
        {
            // Only the path decides whether layers are added; the files list is not consulted.
            if (IsDatabase(path) != null)
            {
                result.Add(new VSCADLayerInfo(path, CADSubType.Point));
                result.Add(new VSCADLayerInfo(path, CADSubType.Line));
                result.Add(new VSCADLayerInfo(path, CADSubType.Polygon));
                result.Add(new VSCADLayerInfo(path, CADSubType.Text));
            }
        }

        #endregion
    }
}
