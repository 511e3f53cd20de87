/*
 * Contract for a panel that supplies a UserControl for an owner, a connection string and a
 * description.
 */
using System.Windows.Forms;

namespace RenleVan.Core.Layers
{
    public interface IPainelLigacao
    {
        UserControl GetControl(IPainelLigacaoOwner owner);

        string GetConStr();
        string GetDescription { get; }

        void ActualizaListaLayers();
    }
}
