using System.Windows.Forms;
using RenleVan.Core.Layers;
using RenleVan.Core.UI;
using Parser;

namespace RenleVan.Core
{
    /// <summary>
    /// Dialog que gere as propriedades de VSLayer apenas
    /// </summary>
    public interface IPropertiesVectorLayer
    {
        /// <summary>
        /// The layer whose properties are shown. Show receives the same layer and map control as
        /// parameters.
        /// </summary>
        IVSLayer st { get; set; }
        RenleVan.Core.MapControl.IMapControl mapimage { get; set; }
        TabelaInfo ti { get; set; }

        /// <summary>
        /// Opens the dialog for the given layer on the given map control.
        /// </summary>
        void Show(IVSLayer st, RenleVan.Core.MapControl.IMapControl mapImage);
    }
}
