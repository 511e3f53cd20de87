using System.ComponentModel;

namespace RenleVan.Core.UI
{
    /// <summary>
    /// When a command is enabled; each value names a state of the map, the active layer or editing.
    /// Values combine with |: a command with several is enabled when all of them hold.
    /// </summary>
    [System.Flags]
    public enum CondicoesActivo
    {
        [Description("Nenhum mapa")]
        Nunca = 0,
        [Description("Sempre activo")]
        Sempre = 1 << 0,
        /// <summary>
        /// Manual leaves the enabled state to the command itself.
        /// </summary>
        [Description("Gerida internamente")]
        Manual = 1 << 1,
        [Description("Mapa activo")]
        MapaActivo = 1 << 2,
        [Description("Mapa activo com Layers")]
        MapaActivoComLayers = 1 << 3,
        [Description("Layer activo")]
        LayerActivo = 1 << 4,
        [Description("Layer Vector activo")]
        LayerActivoVector = 1 << 5,
        [Description("Layer Vector activo com seleccao")]
        LayerActivoVectorComSeleccao = 1 << 6,
        /// <summary>
        /// The Edicao values need an active layer that is IVSEditavel in edit mode, and the
        /// PodeInserir or PodeApagar values also need those flags.
        /// </summary>
        [Description("Layer activo é IVSEditavel")]
        LayerActivoIVSEditavel = 1 << 7,
        [Description("Edicao activa em layer IVSEditavel")]
        EdicaoActiva = 1 << 8,
        [Description("Edicao activa e pode inserir")]
        EdicaoActivaPodeInserir = 1 << 9,
        [Description("Edicao activa e pode apagar")]
        EdicaoActivaPodeApagar = 1 << 10,
        [Description("Edicao com registo seleccionado")]
        EdicaoComRegistoSeleccionado = 1 << 11,
        [Description("Edicao com registo seleccionado e pode apagar")]
        EdicaoComRegistoSeleccionadoPodeApagar = 1 << 12,
        [Description("Edicao com registo seleccionado e Poligono ou linha")]
        EdicaoComRegistoSeleccionadoPolygonLine = 1 << 13,
        /// <summary>
        /// Always true while the program runs.
        /// </summary>
        [Description("Aplicacao aberta")]
        AplicacaoAberta = 1 << 14,
        /// <summary>
        /// The command decides its own state (its Enabled getter).
        /// </summary>
        [Description("Activo")]
        Attivo = 1 << 15,
        /// <summary>
        /// A map (data frame) is open.
        /// </summary>
        [Description("Existe um mapa")]
        DataFrameExistente = 1 << 16,
        /// <summary>
        /// The active layer of the TOC is a vector layer.
        /// </summary>
        [Description("Layer seleccionado")]
        LayerSelecionado = 1 << 17,
        /// <summary>
        /// The editing values from MapaValido on are the program's: its QueryActivo handler
        /// evaluates them from the active map's editing engine.
        /// The active map is open and being edited.
        /// </summary>
        [Description("Mapa valido")]
        MapaValido = 1 << 18,
        /// <summary>
        /// The active map is editing a layer.
        /// </summary>
        [Description("Em edicao")]
        EmEdicao = 1 << 19,
        /// <summary>
        /// The active map is not editing.
        /// </summary>
        [Description("Fora de edicao")]
        ForaEdicao = 1 << 20,
        /// <summary>
        /// The active layer can be edited (IVSEditavel), or the map is editing.
        /// </summary>
        [Description("Layer editavel")]
        LayerEditavel = 1 << 21,
        /// <summary>
        /// Editing, with features chosen.
        /// </summary>
        [Description("Registo em edicao seleccionado")]
        Seleccionado = 1 << 22,
        /// <summary>
        /// Editing, with a chosen feature that has a geometry.
        /// </summary>
        [Description("Geometria seleccionada")]
        ExisteGeometriaSelecionada = 1 << 23,
        /// <summary>
        /// Editing a line or polygon layer, with features chosen.
        /// </summary>
        [Description("Linha ou poligono seleccionado")]
        multiplo = 1 << 24
    }
}
