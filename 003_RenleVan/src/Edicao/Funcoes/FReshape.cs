using System;
using System.Windows.Forms;
using System.Drawing;
using SharpMap.Geometries;
using SharpMap.Data;

using RenleVan.Base;

namespace RenleVan.Edicao.Funcoes
{
    /// <summary>
    /// Sketch tool that builds a temporary line in LinhaTemp; it has no Concluir of its own, and
    /// ApagarUltimoVertice removes only the last vertex.
    /// </summary>
    class FReshape : IFuncaoEdicao
    {

        public void MouseMove(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            // Adicionar ponto temporario no ultimo ponto construido. (efeito 'borracha')
            if (me.LinhaTemp.Vertices.Count > 1)
            {
                // The last vertex is the rubber-band point that follows the cursor, so it is
                // overwritten rather than appended to.
                me.LinhaTemp.Vertices[me.LinhaTemp.Vertices.Count - 1] = WorldPos;
            }

        }
        public void MouseUp(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            // adicionar novo ponto no click do botao esquerdo
            if (ImagePos.Button == MouseButtons.Left)
            {
                MotorEdicao.cmdCancelar.Enable(true);
                // Two copies are added: the first fixes the clicked vertex and the second becomes
                // the rubber-band point that MouseMove drags.
                me.LinhaTemp.Vertices.Add(WorldPos);
                me.LinhaTemp.Vertices.Add(WorldPos);
                // After the double add this is always true, so finishing is enabled from the first
                // click.
                if (me.LinhaTemp.Vertices.Count >= 2)
                {
                    MotorEdicao.cmdConcluir.Enable(true);
                }
            }
        }
        public void MouseLeave(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, EventArgs e)
        {
        }

        public void MouseDown(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
        }

        void IFuncaoEdicao.MapPaint(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, Graphics g, Bitmap bmpToDaw)
        {
        }

        public void Concluir(MotorEdicao me)
        {
            throw new NotImplementedException();
        }

        public void Iniciar(MotorEdicao me)
        {
        }


        public void ApagarUltimoVertice(MotorEdicao me)
        {
            if (me.LinhaTemp != null && me.LinhaTemp.Vertices.Count > 0)
            {
                // Because this removes only the trailing point, undo after a click removes the
                // rubber-band copy before the fixed vertex.
                me.LinhaTemp.Vertices.RemoveAt(me.LinhaTemp.Vertices.Count - 1);
            }
        }

        public bool TemApagarUltimoVertice { get { return true; } }

        public void Cancelar(MotorEdicao me)
        {
            MotorEdicao.cmdConcluir.Enable(false);
            MotorEdicao.cmdCancelar.Enable(false);
            // Clearing the vertices also stops MouseMove's rubber-band update, which needs more
            // than one vertex.
            me.LinhaTemp.Vertices.Clear();
            me.GeomsEdit.Collection.Clear();
            me.mapBox.Refresh(me.LayerEdicao);
        }

        public bool UsaVerticeActivo
        {
            get { return false; }
        }
    }
}
