/*
 * Moves the selected features by offsetting every vertex of their geometries in place and writing
 * each one back to the edit data source. While the engine reports dragging, MouseMove shifts them
 * by the offset from the engine's last drag position to the cursor and shows them in GeomsEdit.
 * Otherwise a press and a release at different places move them by the whole offset between the
 * two. _PtMouseDown holds the press point and is reset on leave, start, finish and cancel;
 * NecessitaRefresh records a drag so that MouseUp redraws the layer once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SharpMap.Data;
using SharpMap.Geometries;

using RenleVan.Base;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Edicao.Funcoes
{
    class FMover : IFuncaoEdicao
    {
        /// <summary>
        /// Set during a drag so the next MouseUp refreshes the whole layer rather than only
        /// invalidating the control.
        /// </summary>
        private bool NecessitaRefresh;
        /// <summary>
        /// Copy of the press position; null means there is no press to measure a move from.
        /// </summary>
        private SharpMap.Geometries.Point _PtMouseDown;

        public void MouseMove(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            if (me.Dragging)
            {
                // Rebuilt on each move so the preview holds only the current geometries.
                me.GeomsEdit.Collection.Clear();
                Geometry g;
                foreach (FeatureDataRow row in me.Selecionados)
                {
                    g = row.Geometry;
                    if (g != null)
                    {
                        // Geometries change in place, so the row's geometry and the preview entry
                        // are the same object.
                        MoverFeature(g, WorldPos.X - me.LastDragWorldPos.X, WorldPos.Y - me.LastDragWorldPos.Y);
                        me._DSEdicao.Update(row.OID, g, row.ItemArray);
                        me.GeomsEdit.Collection.Add(g);
                        mapBox.Invalidate();
                        NecessitaRefresh = true;
                    }
                }
            }
        }

        public void MouseUp(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            // Moves only on a release away from the press point and outside a drag. E.g. press at
            // (10,5) and release at (13,1) shift every vertex by dx = 3, dy = -4.
            if (_PtMouseDown != null && !_PtMouseDown.Equals(WorldPos) && !me.Dragging)
            {
                me.GeomsEdit.Collection.Clear();
                Geometry g;
                foreach (FeatureDataRow row in me.Selecionados)
                {
                    g = row.Geometry;
                    if(g!=null)
                    {
                        MoverFeature(g, WorldPos.X - _PtMouseDown.X, WorldPos.Y - _PtMouseDown.Y);
                        me._DSEdicao.Update(row.OID, g, row.ItemArray);
                        me.GeomsEdit.Collection.Add(g);
                    }
                }
            }

            // refresh para ocultar as linhas novas
            if (NecessitaRefresh)
            {
                // Drag steps only invalidated the control; this redraws the layer from the stored
                // data.
                mapBox.Refresh(me.LayerEdicao);
                NecessitaRefresh = false;
            }

        }
        public void MouseLeave(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, EventArgs e)
        {
            // Leaving the map forgets the press, so a release back inside moves nothing.
            _PtMouseDown = null;
        }

        public void MouseDown(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            // Cloned so the press position keeps its own coordinates.
            _PtMouseDown = WorldPos.Clone();
        }
        /// <summary>
        /// Collections recurse into their members, so nested collections are handled. An
        /// unsupported type is reported and left in place, but the caller still writes it back and
        /// shows it.
        /// </summary>
        private void MoverFeature(Geometry g, double dx, double dy)
        {
            if (g is Polygon)
            {
                MoverFeature(g as Polygon, dx, dy);
            }
            else if (g is MultiPolygon)
            {
                foreach (Polygon p in (g as MultiPolygon).Polygons)
                {
                    MoverFeature(p, dx, dy);
                }
            }
            else if (g is LineString)
            {
                MoverFeature(g as LineString, dx, dy);
            }
            else if (g is MultiLineString)
            {
                foreach (LineString l in (g as MultiLineString).LineStrings)
                {
                    MoverFeature(l, dx, dy);
                }
            }
            else if (g is Point)
            {
                MoverFeature(g as Point, dx, dy);
            }
            else if (g is MultiPoint)
            {
                foreach (Point p in (g as MultiPoint).Points)
                {
                    MoverFeature(p, dx, dy);
                }
            }
            else if(g is GeometryCollection)
            {
                foreach (Geometry g1 in (g as GeometryCollection).Collection)
                {
                    MoverFeature(g1, dx, dy);
                }
            }
            else 
            {
                MessageBox.Show(Mensagens.MoverFeatureNaoImplementado + " " + g.GetType().FullName);
            }
        }
        /// <summary>
        /// Holes move with the outer ring, so the polygon keeps its shape.
        /// </summary>
        private void MoverFeature(Polygon p, double dx, double dy)
        {
            MoverFeature(p.ExteriorRing, dx, dy);
            foreach(LinearRing l in p.InteriorRings)
            {
                MoverFeature(l, dx, dy);
            }

        }
        /// <summary>
        /// Every other overload ends here; this is where coordinates actually change.
        /// </summary>
        private void MoverFeature(Point pt, double dx, double dy)
        {
            pt.X += dx;
            pt.Y += dy;
        }

        // moves all the vertices of the line given
        private void MoverFeature(LineString r, double dx, double dy)
        {
            // Anda todos os nodes da linha dx e dy
            foreach (Point p in r.Vertices)
            {
                MoverFeature(p, dx, dy);
            }
        }

        void IFuncaoEdicao.MapPaint(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, Graphics g, Bitmap bmpToDaw)
        {
        }

        /// <summary>
        /// Clears any press left from earlier use so the first release cannot move features.
        /// </summary>
        public void Iniciar(MotorEdicao me)
        {
            _PtMouseDown = null;
        }

        public void Concluir(MotorEdicao me)
        {
            _PtMouseDown = null;
        }


        public void ApagarUltimoVertice(MotorEdicao me)
        {
        }

        public void Cancelar(MotorEdicao me)
        {
            _PtMouseDown = null;
        }

        public bool UsaVerticeActivo
        {
            get { return false; }
        }

        public bool TemApagarUltimoVertice { get { return false; } }
    }
}
