/*
 * Edit function that moves, removes and inserts vertices in the selected features of the edit
 * layer. A vertex is found by matching the engine's active vertex against the rings and lines of
 * each selected geometry. During a drag, the two segments meeting at that vertex are previewed in
 * the engine's GeomsEdit collection, and releasing the mouse writes the new position back. Polygon
 * rings stay closed because their repeated first and last vertex are updated together. Each
 * changed feature is saved through _DSEdicao.Update and the edit layer is refreshed;
 * AdicionaVertice must set the engine field before its segment search, which reads the pixel width
 * through it.
 */
using System;
using RenleVan.Core.MapControl;
using SharpMap.Geometries;
using System.Windows.Forms;

namespace RenleVan.Edicao.Funcoes {
    class FVertice : IFuncaoEdicao {

        /// <summary>
        /// Set only by AdicionaVertice. The segment search reads the map's pixel width through it,
        /// so it is null until a vertex has been added.
        /// </summary>
        private MotorEdicao mEdicao;
        private Point WorldPos;


        #region IFuncaoEdicao Members

        /// <summary>
        /// Nothing happens on press; MouseMove and MouseUp read the drag state from the engine me.
        /// </summary>
        public void MouseDown(IMapControl mapBox, RenleVan.Edicao.MotorEdicao me, Point WorldPos, MouseEventArgs ImagePos) {
        }

        public void MouseLeave(IMapControl mapBox, RenleVan.Edicao.MotorEdicao me, System.EventArgs e) {
        }

        //Encontra o vertice na geometria.
        private int FindVertice(Geometry geom, Point pt, out LineString ls) {
            // Returns the index of pt in the first ring or line that holds it, or -1, and sets ls
            // to that ring or line. For polygons only the exterior ring is searched, and members
            // of multi-geometries and collections are tried in order until one matches.
            int idx = -1;

            ls = null;
            if (geom is Polygon) {
                ls = (geom as Polygon).ExteriorRing;
                idx = FindVertice(ls, pt);

            } else if (geom is MultiPolygon)  {
                foreach (Polygon p in (geom as MultiPolygon).Polygons) {
                    ls = p.ExteriorRing;
                    idx = FindVertice(ls, pt);
                    if (idx != -1) {
                        break;
                    }
                }

            }else if (geom is MultiLineString) {
                foreach (LineString linha in (geom as MultiLineString).LineStrings) {
                    ls = linha;
                    idx = FindVertice(ls, pt);
                    if (idx != -1) {
                        break;
                    }
                }
            } else if (geom is LineString) {
                ls = geom as LineString;
                idx = FindVertice(ls, pt);
            }else if (geom is GeometryCollection) {
                foreach (Geometry geomx in (geom as GeometryCollection).Collection) {
                    // Recursing lets nested members go through the same type tests; ls comes from
                    // the member that matched.
                    idx = FindVertice(geomx, pt, out ls);
                    if (idx != -1) {
                        break;
                    }
                }
            } else {
                // Any other type, such as a point, shows a message naming the type and returns -1.
                MessageBox.Show(Mensagens.MoverFeatureNaoImplementado + " " + geom.GetType().FullName);
            }

            return idx;
        }

        //Encontra o vertice na linestring
        private int FindVertice(LineString ls, Point pt) {
            // Linear scan that returns the first vertex equal to pt, so the shared start and end
            // point of a closed ring is reported as index 0.
            int idx = -1;

            for (int i = 0; i < ls.Vertices.Count; i++) {
                if (ls.Vertices[i] == pt) {
                    idx = i;
                    break;
                }
            }

            return idx;
        }

        private Point VerticeAnterior(LineString ls, int idx) {
            // Treats the line as a closed ring whose last vertex repeats the first, so at index 0
            // the previous vertex is at Count-2, skipping the duplicate. For ring A,B,C,D,A the
            // vertex before index 0 is D at index 3.
            if (idx == 0) {
                return ls.Vertices[ls.Vertices.Count - 2];
            }

            return ls.Vertices[idx - 1];
        }

        private Point VerticeSeguinte(LineString ls, int idx) {
            // Mirror of VerticeAnterior: at the last index the next vertex is index 1, because
            // index 0 is the same point. For A,B,C,D,A the vertex after index 4 is B.
            if (idx == ls.Vertices.Count - 1) {
                return ls.Vertices[1];
            }

            return ls.Vertices[idx + 1];
        }
        public void MouseMove(IMapControl mapBox, RenleVan.Edicao.MotorEdicao me, Point WorldPos, MouseEventArgs ImagePos) {
            LineString ls;
            int innerIdx;

            // Outside a drag, only the repaint at the end runs.
            if (me.Dragging) {
                me.DragImagePos = ImagePos;
                me.DragWorldPos = WorldPos;

                if (me.VerticeActivo != null) {
                    // Cleared on every move so the preview shows only the current drag position.
                    me.GeomsEdit.Collection.Clear();

                    foreach (SharpMap.Data.FeatureDataRow r in me._LayerEdicao.Seleccao.DataTable.Rows) {
                        innerIdx = FindVertice(r.Geometry, me.VerticeActivo, out ls);
                        if (innerIdx != -1) {
                            // The preview is a three-point line from the neighbour before, through
                            // the cursor, to the neighbour after, plus each of those three points
                            // on its own.
                            LineString newLs = new LineString();
                            newLs.Vertices.Add(VerticeAnterior(ls, innerIdx));
                            newLs.Vertices.Add(me.DragWorldPos);
                            newLs.Vertices.Add(VerticeSeguinte(ls, innerIdx));
                            me.GeomsEdit.Collection.Add(newLs);

                            foreach (Point p in newLs.Vertices) {
                                me.GeomsEdit.Collection.Add(p);
                            }
                        }
                    }
                }
            }

            // Repaints on every move, whether or not a drag is in progress.
            mapBox.Invalidate();            
        }

        public void MouseUp(IMapControl mapBox, RenleVan.Edicao.MotorEdicao me, Point WorldPos, MouseEventArgs ImagePos) {
            LineString ls;
            int innerIdx;

            // Only a release that ends a drag of an active vertex changes geometry. Each selected
            // feature holding that vertex is edited in place and written back.
            if (me.VerticeActivo != null && me.Dragging) {
                me.GeomsEdit.Collection.Clear();

                foreach (SharpMap.Data.FeatureDataRow r in me._LayerEdicao.Seleccao.DataTable.Rows) {
                    innerIdx = FindVertice(r.Geometry, me.VerticeActivo, out ls);
                    if (innerIdx != -1) {
                        ls.Vertices[innerIdx] = WorldPos;
                        // A ring's first and last vertex must stay equal. For ring A,B,C,A,
                        // dragging A matches index 0, so index 3 is moved as well.
                        if(r.Geometry.GeometryType == GeometryType2.Polygon || 
                            r.Geometry.GeometryType == GeometryType2.MultiPolygon ) {
                        if (innerIdx == 0)
                            ls.Vertices[ls.Vertices.Count - 1] = WorldPos;
                        if (innerIdx == ls.Vertices.Count - 1)
                            ls.Vertices[0] = WorldPos;
                        }
                        //mesmo que a geometria não seja editada pelo utilizador (poligonos,linhas) mantém a mesma integridade.

                        me._DSEdicao.Update(r.OID, r.Geometry, r.ItemArray);
                        // Refreshed once for each changed feature, inside the loop.
                        me.mapBox.Refresh(me.LayerEdicao);
                    }
                }
            }
            
            
        }

        public void MapPaint(IMapControl mapBox, RenleVan.Edicao.MotorEdicao me, System.Drawing.Graphics g, System.Drawing.Bitmap bmpToDaw) {
            
        }

        #endregion

        #region IFuncaoEdicao Members


        /// <summary>
        /// Starting, finishing, deleting the last vertex and cancelling need no work in this
        /// function.
        /// </summary>
        public void Iniciar(RenleVan.Edicao.MotorEdicao me) {
            
        }

        public void Concluir(RenleVan.Edicao.MotorEdicao me) {
            
        }

        public void ApagarUltimoVertice(RenleVan.Edicao.MotorEdicao me) {
            
        }

        public void Cancelar(RenleVan.Edicao.MotorEdicao me) {
            
        }

        public void RemoveVertice(MotorEdicao me) {
            LineString ls;

            if (me.VerticeActivo != null) {
                me.GeomsEdit.Collection.Clear();

                foreach (SharpMap.Data.FeatureDataRow r in me._LayerEdicao.Seleccao.DataTable.Rows) {
                    int innerIdx = FindVertice(r.Geometry, me.VerticeActivo, out ls);
                    if (innerIdx != -1) {
                        // The closing vertex is rebuilt before removal so the ring stays closed.
                        // Removing index 0 of A,B,C,D,A first turns the last vertex into a clone
                        // of B, giving A,B,C,D,B, and then B,C,D,B. Removing the last index sets
                        // index 0 to a clone of the vertex before it.
                        if (r.Geometry.GeometryType == GeometryType2.Polygon ||
                            r.Geometry.GeometryType == GeometryType2.MultiPolygon)  {
                            if (innerIdx == 0)
                                ls.Vertices[ls.Vertices.Count - 1] = ls.Vertices[1].Clone();
                            if (innerIdx == ls.Vertices.Count - 1)
                                ls.Vertices[0] = ls.Vertices[ls.Vertices.Count - 2].Clone();
                        }

                        ls.Vertices.RemoveAt(innerIdx);

                        // Written back for each feature; the single refresh comes after the loop.
                        me._DSEdicao.Update(r.OID, r.Geometry, r.ItemArray);                        
                    }
                }

                // Cleared after the loop, once every feature holding the vertex has lost it.
                me.VerticeActivo = null;
                me.mapBox.Refresh(me.LayerEdicao);
            }
        }

        public void AdicionaVertice(MotorEdicao me, Point ptMapa) {
            // Must come before the search below, which reads the pixel width through mEdicao.
            this.mEdicao = me;
            // The click is converted to an NTS point with the engine's factory gFact so distances
            // can be measured against it.
            GisSharpBlog.NetTopologySuite.Geometries.Point pt = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(ptMapa, MotorEdicao.gFact) as GisSharpBlog.NetTopologySuite.Geometries.Point;

            // Iterates me.Selecionados, not the selection table used by the other handlers. Only
            // features that accepted the vertex are written back, and the map is refreshed once
            // after the loop.
            foreach (SharpMap.Data.FeatureDataRow r in me.Selecionados) {
                if (AddPointToLineString(r.Geometry, pt)) {
                    me._DSEdicao.Update(r.OID, r.Geometry, r.ItemArray);                    
                }
            }
            me.mapBox.Refresh(me.LayerEdicao);
        }

        private bool AddPointToLineString(Geometry g, GisSharpBlog.NetTopologySuite.Geometries.Point pt) {
            // Polygons use only their exterior ring, multi-geometries stop at the first member
            // that accepts the point, and any other type returns false unchanged.
            if (g is Polygon) {
                return AddPointToLineString((g as Polygon).ExteriorRing, pt);
            } else if (g is MultiPolygon) {
                // Each member is tried in turn, and the first one near the click takes the vertex.
                foreach (Polygon p in (g as MultiPolygon).Polygons) {
                    if (AddPointToLineString(p.ExteriorRing, pt))
                        return true;
                }
            } else if (g is MultiLineString) {
                foreach (LineString linha in (g as MultiLineString).LineStrings) {
                    if (AddPointToLineString(linha, pt))
                        return true;
                }
            } else if (g is LineString) {
                return AddPointToLineString(g as LineString, pt);
            }

            return false;
        }

        private bool AddPointToLineString(LineString ls, GisSharpBlog.NetTopologySuite.Geometries.Point pt) {
            GeoAPI.Geometries.ICoordinate[] coords = null;
            GisSharpBlog.NetTopologySuite.Geometries.Geometry geomLinha = SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(ls, MotorEdicao.gFact);
            // ClosestPoints returns a pair whose first coordinate lies on pt, so coords[0] is the
            // clicked location.
            coords = GisSharpBlog.NetTopologySuite.Operation.Distance.DistanceOp.ClosestPoints(pt, geomLinha);

            int indice = -1;
            // The tolerance is two pixels in map units. A segment is chosen only if it is strictly
            // closer than this and than every earlier candidate.
            double distancia = mEdicao.mapBox.PixelWidth * 2;

            // Each segment runs from vertex i to vertex i+1. With PixelWidth 0.5 the tolerance is
            // 1.0; segments at distances 0.8 and 0.3 leave indice on the second, and a tie keeps
            // the earlier one. A line with fewer than two vertices has no segments and returns
            // false.
            for (int i = 0; i < ls.Vertices.Count - 1; i++) {
                GisSharpBlog.NetTopologySuite.Geometries.Coordinate coord0 = new GisSharpBlog.NetTopologySuite.Geometries.Coordinate(ls.Vertices[i].X, ls.Vertices[i].Y);
                GisSharpBlog.NetTopologySuite.Geometries.Coordinate coordN = new GisSharpBlog.NetTopologySuite.Geometries.Coordinate(ls.Vertices[i + 1].X, ls.Vertices[i + 1].Y);
                GisSharpBlog.NetTopologySuite.Geometries.LineSegment l = new GisSharpBlog.NetTopologySuite.Geometries.LineSegment(coord0, coordN);

                double dist = l.Distance(coords[0]);

                if (dist < distancia) {
                    indice = i;
                    distancia = dist;
                }
            }

            if (indice != -1) {
                // Inserting at indice+1 places the new vertex between the endpoints of the chosen
                // segment.
                ls.Vertices.Insert(indice + 1, new Point(pt.X, pt.Y));
                return true;
            }

            return false;
        }

        /// <summary>
        /// True, because this function works on the engine's active vertex.
        /// </summary>
        public bool UsaVerticeActivo {
            get { return true; }
        }

        #endregion


        #region IFuncaoEdicao Members


        /// <summary>
        /// False, matching the empty ApagarUltimoVertice: this function has no last-vertex
        /// deletion.
        /// </summary>
        public bool TemApagarUltimoVertice {
            get { return false; }
        }

        #endregion
    }
}
