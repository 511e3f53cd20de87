using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using SharpMap.Geometries;
using SharpMap.Data;

using RenleVan.Base;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Edicao.Funcoes
{
    /// <summary>
    /// Sketch tool that builds a temporary line in LinhaTemp, which Concluir puts in place of part
    /// of the chosen line or polygon; ApagarUltimoVertice removes only the last vertex.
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
                // The rubber-band point gives way to two copies: the first fixes the clicked vertex
                // and the second becomes the rubber-band point that MouseMove drags.
                if (me.LinhaTemp.Vertices.Count > 1)
                    me.LinhaTemp.Vertices.RemoveAt(me.LinhaTemp.Vertices.Count - 1);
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

        /// <summary>
        /// Of the chosen lines and polygon rings, the one with a vertex nearest the sketch's first
        /// vertex has its vertices from that one to the one nearest the sketch's last vertex
        /// replaced by the sketch; on a ring, the shorter way round between them is replaced.
        /// </summary>
        public void Concluir(MotorEdicao me)
        {
            try
            {
                // The last vertex is the rubber-band copy; a vertex clicked twice is kept once.
                List<Point> esboco = new List<Point>();
                for (int i = 0; i < me.LinhaTemp.Vertices.Count - 1; i++)
                {
                    if (esboco.Count == 0 || !esboco[esboco.Count - 1].Equals(me.LinhaTemp.Vertices[i]))
                        esboco.Add(me.LinhaTemp.Vertices[i].Clone());
                }

                FeatureDataRow escolhido = null;
                LineString parte = null;
                double dist = double.MaxValue;
                if (esboco.Count > 1)
                {
                    foreach (FeatureDataRow row in me.Selecionados)
                    {
                        foreach (LineString ls in Partes(row.Geometry))
                        {
                            int idx = MaisProximo(ls.Vertices, esboco[0]);
                            if (idx >= 0 && ls.Vertices[idx].Distance(esboco[0]) < dist)
                            {
                                dist = ls.Vertices[idx].Distance(esboco[0]);
                                escolhido = row;
                                parte = ls;
                            }
                        }
                    }
                }

                if (parte != null)
                {
                    Remodela(parte, esboco, parte is LinearRing);
                    me._DSEdicao.Update(escolhido.OID, escolhido.Geometry, escolhido.ItemArray);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            Cancelar(me);
        }

        private static IEnumerable<LineString> Partes(Geometry g)
        {
            if (g is Polygon)
            {
                yield return (g as Polygon).ExteriorRing;
            }
            else if (g is LineString)
            {
                yield return g as LineString;
            }
            else if (g is GeometryCollection)
            {
                foreach (Geometry p in (g as GeometryCollection))
                {
                    foreach (LineString ls in Partes(p))
                        yield return ls;
                }
            }
        }

        private static int MaisProximo(IList<Point> vertices, Point pt)
        {
            int idx = -1;
            for (int i = 0; i < vertices.Count; i++)
            {
                if (idx < 0 || vertices[i].Distance(pt) < vertices[idx].Distance(pt))
                    idx = i;
            }
            return idx;
        }

        private static void Remodela(LineString ls, List<Point> esboco, bool anel)
        {
            List<Point> v = new List<Point>(ls.Vertices);
            if (anel)
            {
                // The closing copy of the first vertex is put back at the end.
                v.RemoveAt(v.Count - 1);
            }
            int i = MaisProximo(v, esboco[0]);
            int j = MaisProximo(v, esboco[esboco.Count - 1]);
            if (i > j)
            {
                esboco.Reverse();
                int t = i;
                i = j;
                j = t;
            }

            List<Point> novo = new List<Point>();
            if (anel && j - i - 1 > v.Count - (j - i + 1))
            {
                // Replacing the way round through the ring's start keeps more of it: the kept
                // vertices from i to j, then the sketch back from j to i.
                novo.AddRange(v.GetRange(i + 1, j - i - 1));
                esboco.Reverse();
                novo.AddRange(esboco);
            }
            else
            {
                novo.AddRange(v.GetRange(0, i));
                novo.AddRange(esboco);
                novo.AddRange(v.GetRange(j + 1, v.Count - j - 1));
            }
            if (anel)
            {
                novo.Add(novo[0].Clone());
            }

            ls.Vertices.Clear();
            foreach (Point p in novo)
            {
                ls.Vertices.Add(p);
            }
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
