using System.ComponentModel;

namespace RenleVan.Core.UI
{
    /// <summary>
    /// When a command is enabled; each value names a state of the map, the active layer or editing.
    /// </summary>
    public enum CondicoesActivo
    {
        [Description("Nenhum mapa")]
        Nunca,
        [Description("Sempre activo")]
        Sempre,
        /// <summary>
        /// Manual leaves the enabled state to the command itself.
        /// </summary>
        [Description("Gerida internamente")]
        Manual,
        [Description("Mapa activo")]
        MapaActivo,
        [Description("Mapa activo com Layers")]
        MapaActivoComLayers,
        [Description("Layer activo")]
        LayerActivo,
        [Description("Layer Vector activo")]
        LayerActivoVector,
        [Description("Layer Vector activo com seleccao")]
        LayerActivoVectorComSeleccao,
        /// <summary>
        /// The Edicao values need an active layer that is IVSEditavel in edit mode, and the
        /// PodeInserir or PodeApagar values also need those flags.
        /// </summary>
        [Description("Layer activo é IVSEditavel")]
        LayerActivoIVSEditavel,
        [Description("Edicao activa em layer IVSEditavel")]
        EdicaoActiva,
        [Description("Edicao activa e pode inserir")]
        EdicaoActivaPodeInserir,
        [Description("Edicao activa e pode apagar")]
        EdicaoActivaPodeApagar,
        [Description("Edicao com registo seleccionado")]
        EdicaoComRegistoSeleccionado,
        [Description("Edicao com registo seleccionado e pode apagar")]
        EdicaoComRegistoSeleccionadoPodeApagar,
        [Description("Edicao com registo seleccionado e Poligono ou linha")]
        EdicaoComRegistoSeleccionadoPolygonLine
    }
}
