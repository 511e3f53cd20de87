using System;
using System.Drawing;
using System.Windows.Forms;
using RenleVan.Core.MapControl;

namespace RenleVan.Edicao
{
    /// <summary>
    /// An editing function (new geometry, move, vertex, split, reshape): MotorEdicao passes it the
    /// map's mouse input, lets it paint its sketch, and asks it to finish, cancel or undo.
    /// </summary>
    public interface IFuncaoEdicao
    {
        void MouseDown(IMapControl mapBox, MotorEdicao me, SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos);
        void MouseUp(IMapControl mapBox, MotorEdicao me, SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos);
        void MouseMove(IMapControl mapBox, MotorEdicao me, SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos);
        void MouseLeave(IMapControl mapBox, MotorEdicao me, EventArgs e);
        void MapPaint(IMapControl mapBox, MotorEdicao me, Graphics g, Bitmap bmpToDaw);
        void Iniciar(MotorEdicao me);
        void Concluir(MotorEdicao me);
        void Cancelar(MotorEdicao me);
        void ApagarUltimoVertice(MotorEdicao me);
        /// <summary>
        /// True when the function works on the snapped vertex of the edited layer (MotorEdicao
        /// then keeps it as VerticeActivo).
        /// </summary>
        bool UsaVerticeActivo { get; }
        bool TemApagarUltimoVertice { get; }
    }

    /// <summary>
    /// An editing command whose button switches the engine to its function.
    /// </summary>
    public interface IEditCommand : RenleVan.Core.UI.ICommand
    {
        IFuncaoEdicao GetFuncao();
    }

    /// <summary>
    /// Raised when editing starts or ends on a layer; the start handlers can refuse by returning false.
    /// </summary>
    public delegate bool EdicaoHandler(MotorEdicao me, RenleVan.Core.CtlLayerTOC itemTOC, object caller, bool grava);

    /// <summary>
    /// The actions of the map's context menu while editing (MotorEdicao.ExecutaAccao).
    /// </summary>
    public enum AccoesEdicao
    {
        CoordenadaXY,
        CoordenadaGPS,
        CoordenadaAzimute,
        Concluir,
        Cancelar,
        ApagarUltimoVertice,
        AdicionarVertice,
        RemoverVertice
    }

    /// <summary>
    /// Which items the map's context menu shows: the normal ones or the editing ones.
    /// </summary>
    public enum ContextMenuMode
    {
        Normal,
        Edicao
    }
}
