/*
 * Enumerates four CAD geometry sub-kinds, numbered 0 to 3, each with a Description attribute.
 */
using System.ComponentModel;

namespace RenleVan.Core.Layers.CAD
{
    public enum CADSubType
    {
        [Description("Ponto")]
        Point = 0,
        [Description("Linha")]
        Line = 1,
        [Description("Poligono")]
        Polygon = 2,
        [Description("Texto")]
        Text=3
    }
}
