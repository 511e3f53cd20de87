using System.Windows.Forms;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// representa um item no explorer
    /// </summary>
    public interface IVSLayerInfoExplorer
    {
        /// <summary>
        /// Builds the list view item that shows this entry in the explorer.
        /// </summary>
        ListViewItem GetExplorerItem(IApplicationUI app);
    }
}
