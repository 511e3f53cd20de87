/*
 * Tool contract with activation, deactivation and input callbacks; mouse handlers receive a
 * SharpMap world point alongside the WinForms MouseEventArgs, and key presses arrive as Keys plus
 * a shift flag.
 */
using System;
using SharpMap.Geometries;
using System.Windows.Forms;

namespace RenleVan.Core.UI
{
    public interface ITool
    {
        string Tooltip { get; }

        void Activate();

        void Deactivate();

        void OnContextMenu(Int32 x, Int32 y);

        void OnDblClick();

        void OnKeyDown(Keys keyCode, bool shift);

        void OnMouseDown(Point WorldPos, MouseEventArgs ImagePos);

        void OnMouseMove(Point WorldPos, MouseEventArgs ImagePos);

        void OnMouseUp(Point WorldPos, MouseEventArgs ImagePos);

        void OnMouseLeave(System.EventArgs e);
    }
}
