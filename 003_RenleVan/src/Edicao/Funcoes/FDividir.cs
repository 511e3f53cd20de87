/*
 * Splits the selected polygon features along a line the user sketches in LinhaTemp. Left clicks
 * add points, and MouseMove drags the last one after the cursor. Concluir nodes the sketch against
 * each feature's outer rings and polygonizes the result. It writes the first piece back under the
 * original OID, inserts the others as new features with copied attributes, and selects the new
 * ones. OnProcessaGeometria can act on each piece, or keep it from being stored, and Cancelar then
 * clears the sketch and commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SharpMap.Geometries;
using SharpMap.Data;

using SharpMap.Converters.NTS;
using GisSharpBlog.NetTopologySuite.Operation.Union;
using GisSharpBlog.NetTopologySuite.Operation.Polygonize;

using RenleVan.Base;
using GeoAPI.Geometries;
using RenleVan.Core.Layers;


namespace RenleVan.Edicao.Funcoes
{
    public class FDividir : IFuncaoEdicao
    {
        public void MouseMove(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            // Rubber-band effect: once a click has stored a point, the last vertex follows the
            // cursor; before the first click there is nothing to move.
            if (me.LinhaTemp.Vertices.Count > 1)
            {
                me.LinhaTemp.Vertices[me.LinhaTemp.Vertices.Count - 1] = WorldPos;
            }
        }
        public void MouseUp(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, global::SharpMap.Geometries.Point WorldPos, MouseEventArgs ImagePos)
        {
            // adicionar novo ponto no click do botao esquerdo
            if (ImagePos.Button == MouseButtons.Left)
            {
                MotorEdicao.cmdCancelar.Enable(true);
                // Each left click adds the point twice; MouseMove then drags the second copy, and
                // Concluir drops the last vertex before splitting.
                me.LinhaTemp.Vertices.Add(WorldPos);
                me.LinhaTemp.Vertices.Add(WorldPos);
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

        public void Iniciar(MotorEdicao me)
        {
        }

        /// <summary>
        /// The handler gets the engine, the source row, one resulting piece and the OIDs inserted
        /// so far in this Concluir; returning false keeps that piece from being written or
        /// inserted.
        /// </summary>
        public delegate bool ProcessaGeometria(MotorEdicao me, FeatureDataRow row_original, SharpMap.Geometries.Geometry NovaGeom, List<long> novos);

        public event ProcessaGeometria OnProcessaGeometria;

        public void Concluir(MotorEdicao me)
        {
            try
            {
                // Removes the trailing rubber-band copy so the cursor position is not part of the
                // cut; on an empty sketch this throws into the catch below.
                me.LinhaTemp.Vertices.RemoveAt(me.LinhaTemp.Vertices.Count - 1);
                IGeometry g = GeometryConverter.ToNTSGeometry(me.LinhaTemp, MotorEdicao.gFact);
                List<long> novos = new List<long>();

                // Features of any other geometry type are skipped.
                foreach (FeatureDataRow row_orig in me.Selecionados)
                {
                    if (row_orig.Geometry is Polygon || row_orig.Geometry is MultiPolygon)
                    {
                        IGeometry gAtingidas = null;

                        if (row_orig.Geometry is Polygon)
                        {
                            // Only the outer ring is used, so the pieces carry none of the
                            // original's holes. Unioning two linear geometries in NTS nodes them
                            // where they cross, which the polygonizer needs in order to close
                            // faces.
                            SharpMap.Geometries.LinearRing ExteriorRingPol = (row_orig.Geometry as Polygon).ExteriorRing;
                            IGeometry gExt = GeometryConverter.ToNTSGeometry(ExteriorRingPol, MotorEdicao.gFact);
                            gAtingidas = g.Union(gExt);
                        }
                        if (row_orig.Geometry is MultiPolygon)
                        {
                            // Every part's outer ring goes into the same linework, so all parts of
                            // a multipolygon are split in one pass.
                            gAtingidas = g;
                            foreach (SharpMap.Geometries.Polygon p in (row_orig.Geometry as MultiPolygon))
                            {
                                SharpMap.Geometries.LinearRing ExteriorRingMultiPol = p.ExteriorRing;
                                IGeometry gExt = GeometryConverter.ToNTSGeometry(ExteriorRingMultiPol, MotorEdicao.gFact);
                                gAtingidas = gAtingidas.Union(gExt);
                            }
                        }

                        // Polygonizer builds the closed faces bounded by the noded linework;
                        // sketch ends sticking out past a ring form no face. E.g. a square crossed
                        // edge to edge gives two faces.
                        Polygonizer po = new Polygonizer();
                        po.Add(gAtingidas);
                        if (po.Polygons.Count > 0)
                        {

                            // converte o primeiro poligono sobre o original
                            IGeometry ngeomI = (po.Polygons[0] as IGeometry);
                            // The row's geometry is replaced before the handler runs, so it
                            // changes even when the handler returns false.
                            row_orig.Geometry = GeometryConverter.ToSharpMapGeometry(ngeomI as GisSharpBlog.NetTopologySuite.Geometries.Geometry);
                            Geometry ShpPoly = GeometryConverter.ToSharpMapGeometry(po.Polygons[0] as GisSharpBlog.NetTopologySuite.Geometries.Geometry);
                            if ((OnProcessaGeometria == null) || OnProcessaGeometria(me, row_orig, ShpPoly, novos))
                            {
                                me._DSEdicao.Update(row_orig.OID, ShpPoly, (object[])row_orig.ItemArray.Clone());
                            }

                            // converte os seguintes noutros poligonos novos
                            for (int i = 1; i < po.Polygons.Count; i++)
                            {
                                ngeomI = (po.Polygons[i] as IGeometry);
                                ShpPoly = GeometryConverter.ToSharpMapGeometry(ngeomI as GisSharpBlog.NetTopologySuite.Geometries.Geometry);
                                if ((OnProcessaGeometria == null) || OnProcessaGeometria(me, row_orig, ShpPoly, novos))
                                {
                                    // Each further face becomes a new feature with the original's
                                    // attribute values cloned.
                                    FeatureCacheItem fci = me._DSEdicao.Insert(ShpPoly, (object[])row_orig.ItemArray.Clone());

                                    // Collected so later handler calls see earlier pieces and the
                                    // pieces can be selected afterwards.
                                    novos.Add(fci.OID);
                                }
                            }

                        }
                        else
                        {
                            // No face means the sketch did not cut this feature, which is left
                            // unchanged.
                            me.ShapeDebug = null;
                        }
                    }
                }

                
                // New pieces are fetched back from the data source by OID and added to the edit
                // layer's selection.
                foreach (long n in novos)
                {
                    me.LayerEdicao.Seleccao.Add(me._DSEdicao.GetFeature(n));
                }
                
            }
            catch (Exception err)
            {
                

                // Pieces stored before the failure stay stored.
                MessageBox.Show(err.Message + "\n" + err.StackTrace);
            }
            // Runs on success and failure alike.
            Cancelar(me);
        }
        public void ApagarUltimoVertice(MotorEdicao me)
        {
        }

        /// <summary>
        /// No vertex undo for this tool, matching the empty ApagarUltimoVertice.
        /// </summary>
        public bool TemApagarUltimoVertice { get { return false; } }

        /// <summary>
        /// Also called by Concluir; clears the previews in GeomsEdit and the sketch, then redraws
        /// the edit layer.
        /// </summary>
        public void Cancelar(MotorEdicao me)
        {
            MotorEdicao.cmdConcluir.Enable(false);
            MotorEdicao.cmdCancelar.Enable(false);
            me.GeomsEdit.Collection.Clear();
            me.LinhaTemp.Vertices.Clear();
            me.mapBox.Refresh(me.LayerEdicao);
        }

        void IFuncaoEdicao.MapPaint(RenleVan.Core.MapControl.IMapControl mapBox, MotorEdicao me, Graphics g, Bitmap bmpToDaw)
        {
        }

        public bool UsaVerticeActivo
        {
            get { return false; }
        }
    }
}
