/*
 * Recognises ".gdb" paths, opens them through OGR and adds one VSOgrLayerInfo per layer found in
 * the data source. If the data source cannot be opened, the user sees a message box instead of an
 * exception, and nothing is added.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using OSGeo.OGR;

namespace RenleVan.Core.Layers.LayerInfoFactory
{
    public class GDBLayerInfoFactory : IVSLayerInfoFactory
    {
        #region IVSLayerInfoFactory Members

        public string FactoryKey
        {
            get { return "GDB"; }
        }

        public string IsDatabase(string path)
        {
            return !path.EndsWith(".gdb", System.StringComparison.CurrentCultureIgnoreCase) ? null : FactoryKey;
        }

        public void EnumerateDatabase(string path, System.Collections.Generic.List<string> files,
                                      System.Collections.Generic.List<IVSLayerInfo> result)
        {
            if (IsDatabase(path) != null)
            {
                // The second argument 0 asks OGR for read-only access. Open returns null rather
                // than throwing when no driver can read the path.
                var ds = Ogr.Open(path, 0);
                if (ds != null)
                {
                    var count = ds.GetLayerCount();
                    for (var idx = 0; idx < count; idx++)
                    {
                        var layer = ds.GetLayerByIndex(idx);

                        // The path is passed as both the first and second argument, and the OGR
                        // layer name as the third.
                        result.Add(new VSOgrLayerInfo(path, path, layer.GetName()));
                    }
                }
                else
                    MessageBox.Show("Error loading FileGDB driver");
            }
        }

        #endregion
    }
}
