using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenleVan.Core.Layers;
using RenleVan.Base;

namespace RenleVan.Core.Layers.VSDB
{
    /// <summary>
    /// Creates layer-info objects from a string of the form "TypeName:connection string".
    /// </summary>
    public class VSDBFactory
    {
        /// <summary>
        /// The type name must be a full type name from the RenleVan.Core assembly that implements
        /// IVSLayerInfo2. Only the first ':' splits the string, so colons inside the connection
        /// string are kept. With no ':', IndexOf returns -1 and Substring throws.
        /// </summary>
        public static IVSLayerInfo2 GetInstance(string vsdbStr)
        {
            //Dividir 
            int colonIndex=vsdbStr.IndexOf(':');
           string layerInfoType=vsdbStr.Substring(0,colonIndex);
           string conStr = vsdbStr.Substring(colonIndex + 1);
            
            IVSLayerInfo2 layer =
               (IVSLayerInfo2)Activator.CreateInstance("RenleVan.Core", layerInfoType).Unwrap();
            layer.ConnectionString = conStr;
            return layer;

        }

        /// <summary>
        /// Errors are shown in a message box and an empty list is returned instead, so callers
        /// never receive null.
        /// </summary>
        public static List<IVSLayerInfo2> Listar(string vsdbStr)
        {
            try
            {
            
            IVSLayerInfo2 layer = GetInstance(vsdbStr);
            
            return layer.Listar();
            }
            catch (Exception ex)
            {

                MessageBox.Show("Erro ao instanciar " + vsdbStr + "\n" + ex.Message + "\n" + ex.StackTrace);
            }
            return new List<IVSLayerInfo2>();

        }
    }
}
