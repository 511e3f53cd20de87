/*
 * Digitizes a new feature of the edit data source's geometry type from left clicks, or extends an
 * existing one. MouseUp creates the row on the first click. NovoPonto adds each clicked point both
 * to the row's geometry and to a preview in GeomsEdit, whose cursor slot MouseMove keeps at the
 * pointer; a point type finishes at once. Concluir closes polygon rings, then either inserts the
 * row after the attribute form or, after EditaFeatureExistente, updates it. It then calls
 * Cancelar, which resets all state, and ApagarUltimoVertice undoes the last click in both
 * geometries.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SharpMap.Geometries;
using SharpMap.Data;
using OSGeo.OGR;
using SharpMap.Layers;
using RenleVan.Base;
using RenleVan.Core.Layers;
using Point = SharpMap.Geometries.Point;


namespace RenleVan.Edicao.Funcoes
{
    public class FNovaGeom : IFuncaoEdicao
    {

        /// <summary>
        /// Row being built; null until the first left click or EditaFeatureExistente.
        /// </summary>
        private FeatureDataRow novoRegisto;
        /// <summary>
        /// True after EditaFeatureExistente, making Concluir update the row instead of inserting
        /// it.
        /// </summary>
        private bool modoUpdate;
        /// <summary>
        /// Preview for line types: the clicked points followed by one cursor slot.
        /// </summary>
        private LineString linhaEdit;
        /// <summary>
        /// Preview for polygon types: the clicked points, then the cursor slot, then the first
        /// point closing the ring.
        /// </summary>
        private Polygon polyEdit;

        public void MouseDown(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
        }

        private void NovoPonto(MotorEdicao me, global::SharpMap.Geometries.Point WorldPos)
        {
            // One copy is shared by the row's geometry and the preview; MouseMove replaces list
            // entries rather than changing this object.
            Point NovoPto = WorldPos.Clone();

            switch (me._DSEdicao.TipoGeometria)
            {
                case wkbGeometryType.wkbPoint:
                case wkbGeometryType.wkbMultiPoint:
                    {
                        Point point;
                        if (novoRegisto.Geometry == null)
                        {
                            point = new Point();
                            novoRegisto.Geometry = point;
                        }
                        else
                        {
                            point = novoRegisto.Geometry as Point;
                        }
                        point.X = WorldPos.X;
                        point.Y = WorldPos.Y;
                        // A point needs a single click, so the row is stored right away.
                        this.Concluir(me);
                    }
                    break;

                case wkbGeometryType.wkbLineString:
                case wkbGeometryType.wkbMultiLineString:
                    LineString linha;
                    if (novoRegisto.Geometry == null)
                    {
                        linha = new LineString();
                        novoRegisto.Geometry = linha;
                    }
                    else
                    {
                        linha = novoRegisto.Geometry as LineString;
                    }
                    // The row's line holds only clicked points, never the cursor.
                    linha.Vertices.Add(NovoPto);

                    if (linhaEdit == null)
                    {
                        linhaEdit = new LineString();
                        me.GeomsEdit.Collection.Add(linhaEdit);
                        // The preview line ends with the cursor point, which MouseMove moves.
                        linhaEdit.Vertices.Add(NovoPto);
                    }

                    // Inserted before the cursor slot. Trace: the first click gives [p1, p1],
                    // whose last entry MouseMove moves; a second click gives [p1, p2, cursor],
                    // which enables Concluir.
                    linhaEdit.Vertices.Insert(linhaEdit.Vertices.Count - 1, NovoPto);
                    MotorEdicao.cmdConcluir.Enable(linhaEdit.Vertices.Count > 2);
                    MotorEdicao.cmdCancelar.Enable(linhaEdit.Vertices.Count > 0);
                    break;

                case wkbGeometryType.wkbPolygon:
                case wkbGeometryType.wkbMultiPolygon:
                    Polygon pol;
                    if (novoRegisto.Geometry == null)
                    {
                        pol = new Polygon();
                        novoRegisto.Geometry = pol;

                        // A new polygon gets its first point twice in the row's ring, here and
                        // just below; each later click adds one.
                        pol.ExteriorRing.Vertices.Add(NovoPto);
                    }
                    else
                    {
                        pol = novoRegisto.Geometry as Polygon;
                    }

                    pol.ExteriorRing.Vertices.Add(NovoPto);

                    if (polyEdit == null)
                    {
                        polyEdit = new Polygon();
                        me.GeomsEdit.Collection.Add(polyEdit);

                        // These two become the cursor slot and the closing point once the insert
                        // below puts the first point at the front.
                        polyEdit.ExteriorRing.Vertices.Add(NovoPto);
                        polyEdit.ExteriorRing.Vertices.Add(NovoPto);
                    }

                    // Inserted before the cursor slot and closing point. Trace: the first click
                    // gives [p1, p1, p1], a move makes it [p1, c, p1], a second click [p1, p2, c,
                    // p1] and a third [p1, p2, p3, c, p1].
                    polyEdit.ExteriorRing.Vertices.Insert(polyEdit.ExteriorRing.Vertices.Count - 2, NovoPto);
                    // Enabled once three vertices are clicked, when the preview ring holds them and
                    // the cursor and closing points.
                    MotorEdicao.cmdConcluir.Enable(polyEdit.ExteriorRing.Vertices.Count > 4);
                    MotorEdicao.cmdCancelar.Enable(polyEdit.ExteriorRing.Vertices.Count > 0);

                    break;

                default:
                    // Any other type is reported and nothing is added.
                    MessageBox.Show(Mensagens.NovaGeomNovoPontoTipoDeDadosNaoSuportado + " " + me._DSEdicao.TipoGeometria);
                    break;
            }
        }

        public void MouseLeave(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, EventArgs e)
        {
        }

        public void MouseMove(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            switch (me._DSEdicao.TipoGeometria)
            {
                case wkbGeometryType.wkbLineString:
                case wkbGeometryType.wkbMultiLineString:
                    if (linhaEdit != null)
                    {
                        // The last entry is the line's cursor slot.
                        linhaEdit.Vertices[linhaEdit.Vertices.Count - 1] = WorldPos;
                    }
                    break;

                case wkbGeometryType.wkbPolygon:
                case wkbGeometryType.wkbMultiPolygon:
                    if (polyEdit != null)
                    {
                        // Second-to-last is the polygon's cursor slot; the last stays the closing
                        // first point.
                        polyEdit.ExteriorRing.Vertices[polyEdit.ExteriorRing.Vertices.Count - 2] = WorldPos;
                    }
                    break;
            }
            // Invalidated on every move so the preview redraws.
            mapBox.Invalidate();
        }
        public void MouseUp(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            // adicionar novo ponto no click do botao esquerdo
            if (ImagePos.Button == MouseButtons.Left)
            {
                if (novoRegisto == null)
                {
                    // Created lazily, so after Iniciar or Cancelar the next click starts a fresh
                    // row.
                    novoRegisto = me._DSEdicao.NewRow();
                }
                this.NovoPonto(me, WorldPos);
            }
        }

        public void MapPaint(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, Graphics g, Bitmap bmpToDaw)
        {
        }

        public void Iniciar(MotorEdicao me)
        {
            // Leaves the previews alone; Cancelar is what clears them.
            novoRegisto = null;
            modoUpdate = false;
        }

        public void Concluir(MotorEdicao me)
        {
            if (me._DSEdicao.TipoGeometria == wkbGeometryType.wkbPolygon || me._DSEdicao.TipoGeometria == wkbGeometryType.wkbMultiPolygon)
            {
                Polygon pol = novoRegisto.Geometry as Polygon;
                // Closes the ring by repeating the first vertex object; the preview's closing
                // point is not used.
                pol.ExteriorRing.Vertices.Add(pol.ExteriorRing.Vertices[0]);
            }

            if (modoUpdate)
            {
                // Writes the extended geometry back under the row's existing OID.
                me._DSEdicao.Update(novoRegisto.OID, novoRegisto.Geometry, novoRegisto.ItemArray);
            }
            else
            {
                // Opens the attribute form for the new row before it is inserted.
                FrmEditar fe = new FrmEditar();
                fe.DoEdit(me._LayerEdicao, novoRegisto, false);
                me._DSEdicao.Insert(novoRegisto.Geometry, novoRegisto.ItemArray);
            }
            // Resets the tool for the next feature.
            Cancelar(me);
        }


        public void ApagarUltimoVertice(MotorEdicao me)
        {
            switch (me._DSEdicao.TipoGeometria)
            {
                case wkbGeometryType.wkbLineString:
                case wkbGeometryType.wkbMultiLineString:
                    // Undo always keeps at least two vertices, so the line never falls below two
                    // fixed points plus the cursor point; it removes the one before the cursor.
                    if (linhaEdit != null && linhaEdit.Vertices.Count > 3)
                    {
                        linhaEdit.Vertices.RemoveAt(linhaEdit.Vertices.Count - 2);

                        LineString linha = novoRegisto.Geometry as LineString;
                        if (linha != null && linha.Vertices.Count > 2) linha.Vertices.RemoveAt(linha.Vertices.Count - 1);
                    }
                    break;

                case wkbGeometryType.wkbPolygon:
                case wkbGeometryType.wkbMultiPolygon:
                    if (polyEdit != null && polyEdit.ExteriorRing.Vertices.Count > 3)
                    {
                        // Removes the cursor slot; the previous clicked point then sits in that
                        // slot and the next MouseMove overwrites it. E.g. [p1, p2, c, p1] becomes
                        // [p1, p2, p1], and the row's ring goes from [p1, p1, p2] to [p1, p1]. The
                        // count check stops at the single-click state.
                        polyEdit.ExteriorRing.Vertices.RemoveAt(polyEdit.ExteriorRing.Vertices.Count - 2);

                        Polygon pol = novoRegisto.Geometry as Polygon;
                        if (pol != null && pol.ExteriorRing.Vertices.Count > 2) pol.ExteriorRing.Vertices.RemoveAt(pol.ExteriorRing.Vertices.Count - 1);
                    }
                    break;

                case wkbGeometryType.wkbPoint:
                case wkbGeometryType.wkbMultiPoint:
                    // A point is stored on its click, so there is nothing to undo.
                    break;

                default:
                    MessageBox.Show(Mensagens.NovaGeomApagarUltimoVerticeTipoDeDadosNaoSuportado + " " + me._DSEdicao.TipoGeometria);
                    break;
            }
        }

        public void Cancelar(MotorEdicao me)
        {
            // Resetting the preview references and modoUpdate makes the next click start a new
            // geometry, to be inserted.
            novoRegisto = null;
            modoUpdate = false;
            linhaEdit = null;
            polyEdit = null;
            MotorEdicao.cmdConcluir.Enable(false);
            MotorEdicao.cmdCancelar.Enable(false);
            // Removes the previews from the map overlay before the layer is redrawn.
            me.GeomsEdit.Collection.Clear();
            me.LinhaTemp.Vertices.Clear();
            me.mapBox.Refresh(me.LayerEdicao);
        }

        /// <summary>
        /// The last vertex of the sketch (the new line, or the new polygon's ring), or null before
        /// the first.
        /// </summary>
        internal Point UltimoVertice
        {
            get
            {
                LineString linha = novoRegisto == null ? null : novoRegisto.Geometry is Polygon ? (novoRegisto.Geometry as Polygon).ExteriorRing : novoRegisto.Geometry as LineString;
                return linha == null ? null : linha.EndPoint;
            }
        }

        public bool UsaVerticeActivo
        {
            get { return false; }
        }

        /// <summary>
        /// Later clicks append after the row's current last vertex, and Concluir updates it instead
        /// of inserting. Iniciar clears both fields again.
        /// </summary>
        public void EditaFeatureExistente(FeatureDataRow row)
        {
            novoRegisto = row;
            modoUpdate = true;
        }

        /// <summary>
        /// Undo is offered because ApagarUltimoVertice handles lines and polygons.
        /// </summary>
        public bool TemApagarUltimoVertice { get { return true; } }
    }
}
