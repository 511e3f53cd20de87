/*
 * Four docking sides for a toolbar, each with a Description attribute.
 */
using System.ComponentModel;

namespace RenleVan.Core.UI
{
    public enum ToolBarPosition
    {
        [Description("Cima")]
        Top,
        [Description("Esquerda")]
        Left,
        [Description("Direita")]
        Right,
        [Description("Beixo")]
        Bottom
    }
}
