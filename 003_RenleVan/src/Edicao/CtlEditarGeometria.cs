/*
 * Shows one feature's geometry as a tree of its parts and lets the user flash, delete and add
 * parts and vertices. DoEdit must run first: it stores the application, row and layer that every
 * handler reads, then builds the tree with CriaNo from row.Geometry. Selecting a node fills the
 * vertex list or the X/Y labels and sets which buttons are enabled. Edits change the geometry
 * objects held in the tree and list in place, then write row.Geometry back through the layer's
 * editable data source and refresh the active map image.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SharpMap.Geometries;
using SharpMap.Data;
using RenleVan.Core.Layers;
using RenleVan.Core;


namespace RenleVan.Edicao {
  public partial class CtlEditarGeometria : UserControl {
    public CtlEditarGeometria() {
      InitializeComponent();
    }
    /// <summary>
    /// Set only by DoEdit; the handlers use them to reach the active map, the edited row and the
    /// layer's data source.
    /// </summary>
    IApplicationUI app;
    FeatureDataRow row;
    IVSVectorLayer vslyr;
    /// <summary>
    /// Rebuilds the tree from the row's geometry and selects the root, which raises AfterSelect and
    /// so fills the vertex list for the whole feature.
    /// </summary>
    public void DoEdit(IVSVectorLayer vslyr, FeatureDataRow row) {
      app = vslyr.app;
      this.row = row;
      this.vslyr = vslyr;
      trvGeometrias.Nodes.Clear();
      this.trvGeometrias.Nodes.Add(CriaNo(row.Geometry));
      if (trvGeometrias.Nodes.Count > 0)
        trvGeometrias.SelectedNode = trvGeometrias.Nodes[0];
    }

    /// <summary>
    /// Builds the node for one geometry, recursing into its parts: multi-geometries and collections
    /// get one child per member, while a polygon's children are only its interior rings. The
    /// exterior ring shows in the vertex list when the polygon is selected instead. Types outside
    /// the switch get a node with empty text and no children.
    /// </summary>
    public TreeNode CriaNo(Geometry geom) {
      TreeNode trv = new TreeNode();
      switch (geom.GeometryType) {
        case GeometryType2.LineString:
          trv.Text = Mensagens.Linha;
          break;
        case GeometryType2.MultiLineString:
          trv.Text = Mensagens.LinhaMultipla;
          MultiLineString ml = geom as MultiLineString;
          foreach (LineString ls in ml.LineStrings) {
            trv.Nodes.Add(CriaNo(ls));
          }
          break;
        case GeometryType2.Polygon:
          trv.Text = Mensagens.Poligono;
          Polygon p = geom as Polygon;
          foreach (LinearRing lr in p.InteriorRings) {
            trv.Nodes.Add(CriaNo(lr));
          }
          break;
        case GeometryType2.MultiPolygon:
          trv.Text = Mensagens.PoligonoMultiplo;
          MultiPolygon mp = geom as MultiPolygon;
          foreach (Polygon p2 in mp.Polygons) {
            trv.Nodes.Add(CriaNo(p2));
          }
          break;
        case GeometryType2.Point:
          trv.Text = Mensagens.Ponto;
          break;
        case GeometryType2.MultiPoint:
          trv.Text = Mensagens.PontoMultiplo;
          MultiPoint mpt = geom as MultiPoint;
          foreach (Point pt in mpt.Points) {
            trv.Nodes.Add(CriaNo(pt));
          }
          break;
        case GeometryType2.GeometryCollection:
          trv.Text = Mensagens.ColeccaoDeGeometrias;
          GeometryCollection gc = geom as GeometryCollection;
          foreach(Geometry g in gc.Collection) {
            trv.Nodes.Add(CriaNo(g));
          }
          break;
      }
      // Each node keeps the geometry object itself, so the handlers edit the very parts that
      // row.Geometry holds.
      trv.Tag = geom;
      // This runs after the recursive calls, so the outermost geometry decides: a Point root shows
      // the X/Y panel, and anything else shows the vertex list, even a MultiPoint whose children
      // are points.
      pnlVertices.Visible =
        !(pnlVertice.Visible = geom is Point);
      return trv;
    }

    /// <summary>
    /// The list holds the Point objects of the selected line or exterior ring, not copies made
    /// here, so removing or inserting through it matches the geometry's own Vertices.
    /// </summary>
    private void trvGeometrias_AfterSelect(object sender, TreeViewEventArgs e) {
      if (e.Node.Tag != null) {
        Geometry geom = e.Node.Tag as Geometry;
        lstVertices.Items.Clear();
        switch (geom.GeometryType) {
          case GeometryType2.LineString :
            LineString ls = geom as LineString;
            foreach (Point pt in ls.Vertices)
              lstVertices.Items.Add(pt);
            // A line keeps at least two vertices: with 3 listed, delete is enabled; with 2, it is
            // not.
            btnApagar.Enabled = (lstVertices.Items.Count > 2);
            btnAdicionar.Enabled = true;
            break;
          case GeometryType2.Polygon:
            Polygon pl = geom as Polygon;
            LineString ls2 = pl.ExteriorRing;
            foreach (Point pt in ls2.Vertices)
              lstVertices.Items.Add(pt);
            // The exterior ring lists its first vertex again at the end, so a square has 5 entries
            // and allows deleting, while a triangle has 4 and does not.
            btnApagar.Enabled = (lstVertices.Items.Count > 4);
            btnAdicionar.Enabled = true;
            break;
          case GeometryType2.Point:
            lblX.Text = (geom as Point).X.ToString();
            lblY.Text = (geom as Point).Y.ToString();
            btnAdicionar.Enabled = false;
            break;
          default :
            btnAdicionar.Enabled = false;
            break;
        }
        // Only the root has no parent, so a whole feature cannot be deleted from here, only its
        // parts.
        btnApagarGeometria.Enabled = (e.Node.Parent != null);
      }
    }

    /// <summary>
    /// Flashes the selected vertex, only when the active map window is an FrmMapa.
    /// </summary>
    private void btnFlash_Click(object sender, EventArgs e) {
      if (lstVertices.SelectedItem != null) {
        Point pt = lstVertices.SelectedItem as Point;
        if (app != null && app.mapaActivo != null && app.mapaActivo is FrmMapa) {
          (app.mapaActivo as FrmMapa).FlashFeature(pt);
        }
      }
    }

    /// <summary>
    /// Flashes the whole geometry of the selected node, under the same FrmMapa check.
    /// </summary>
    private void btnFlashGeometria_Click(object sender, EventArgs e) {
      if (trvGeometrias.SelectedNode != null && trvGeometrias.SelectedNode.Tag != null) {
        Geometry geo = trvGeometrias.SelectedNode.Tag as Geometry;
        if (app != null && app.mapaActivo != null && app.mapaActivo is FrmMapa) {
          (app.mapaActivo as FrmMapa).FlashFeature(geo);
        }
      }
    }

    /// <summary>
    /// Removes the selected part from its parent, but only while the parent keeps more than one
    /// part, so a parent is never emptied. A hole under a polygon goes to the default case and only
    /// shows a message. The data source is updated even when nothing was removed.
    /// </summary>
    private void btnApagarGeometria_Click(object sender, EventArgs e) {
      if (trvGeometrias.SelectedNode != null && trvGeometrias.SelectedNode.Tag != null &&
        trvGeometrias.SelectedNode.Tag is Geometry &&
        trvGeometrias.SelectedNode.Parent != null) {

        Geometry geom1 = trvGeometrias.SelectedNode.Parent.Tag as Geometry;
        Geometry geom = trvGeometrias.SelectedNode.Tag as Geometry;
        switch (geom1.GeometryType) {
          case GeometryType2.GeometryCollection:
            GeometryCollection gc = geom1 as GeometryCollection;
            if (gc.Collection.Count > 1) {
              gc.Collection.Remove(geom);
              // With one part left, a collection that is the whole feature is stored as that
              // single geometry instead of a one-item collection; a nested one stays in place.
              if(gc.Collection.Count==1 && geom1 == row.Geometry)
                row.Geometry = gc.Collection[0];
            }
            break;
          case GeometryType2.MultiPoint:
            MultiPoint mp = geom1 as MultiPoint;
            if (mp.Points.Count > 1) {
              if (geom is Point) {
                mp.Points.Remove(geom as Point);
              }
              // Same collapse to a single geometry as for a collection.
              if(mp.Points.Count==1 && geom1 == row.Geometry)
                row.Geometry = mp.Points[0];
            }
            break;
          case GeometryType2.MultiLineString:
            MultiLineString ml = geom1 as MultiLineString;
            if (ml.LineStrings.Count > 1) {
              if (geom is LineString) {
                ml.LineStrings.Remove(geom as LineString);
              }
              if(ml.LineStrings.Count==1 && geom1 == row.Geometry)
                row.Geometry = ml.LineStrings[0];
            }
            break;
          case GeometryType2.MultiPolygon:
            MultiPolygon pg = geom1 as MultiPolygon;
            if (pg.Polygons.Count > 1) {
              if (geom is Polygon) {
                pg.Polygons.Remove(geom as Polygon);
              }
              if(pg.Polygons.Count==1 && geom1 == row.Geometry)
                row.Geometry = pg.Polygons[0];
            }
            break;
          default :
            MessageBox.Show(Mensagens.GeometriaInvalida);
            break;
        }
        // The tree is rebuilt from row.Geometry because the root may now be a different geometry;
        // its root is selected, as in DoEdit, so the list and buttons follow it.
        trvGeometrias.Nodes.Clear();
        trvGeometrias.Nodes.Add(CriaNo(row.Geometry));
        lstVertices.Items.Clear();
        trvGeometrias.SelectedNode = trvGeometrias.Nodes[0];
        // The map is redrawn before the changed geometry is written to the data source.
        app.mapaActivo.MapImage.Refresh(true);
        (vslyr.DataSourceVS as IVSEditavel).Update(row.OID, row.Geometry, row.ItemArray);
      }
    }

    /// <summary>
    /// Deletes the selected vertex from the selected line, ring or exterior ring, within the same
    /// minimums as the button states. A Point node leaves the geometry unchanged.
    /// </summary>
    private void btnApagarVertice_Click(object sender, EventArgs e) {
      if (lstVertices.SelectedItem is Point) {
        btnApagar.Enabled = true;
        Point pt = lstVertices.SelectedItem as Point;
        if (trvGeometrias.SelectedNode.Tag != null && trvGeometrias.SelectedNode.Tag is Geometry) {
          Geometry geom = trvGeometrias.SelectedNode.Tag as Geometry;
          switch (geom.GeometryType) {
            case GeometryType2.LineString:
              LineString ls = geom as LineString;
              // Same two-vertex minimum as the button state in AfterSelect. A polygon's hole, a
              // ring, keeps four and stays closed, its closing vertex moved onto its first.
              if (ls.Vertices.Count > (ls is LinearRing ? 4 : 2)) {
                ls.Vertices.Remove(pt);
                if (ls is LinearRing) {
                  ls.EndPoint.X = ls.StartPoint.X;
                  ls.EndPoint.Y = ls.StartPoint.Y;
                }
                lstVertices.Items.Remove(pt);
              }
              break;
            // The exterior ring must stay closed. Selecting the first vertex of A B C D A removes
            // it, leaving B C D A, and then the closing vertex is moved onto B, giving B C D B.
            case GeometryType2.Polygon:
              Polygon pl = geom as Polygon;
              LineString ls2 = pl.ExteriorRing;
              if (ls2.Vertices.Count > 4) {
                if (pt.X == ls2.StartPoint.X && pt.Y == ls2.StartPoint.Y) {
                  ls2.Vertices.Remove(pt);
                  ls2.EndPoint.X = ls2.Vertices[0].X;
                  ls2.EndPoint.Y = ls2.Vertices[0].Y;
                }else if(pt==ls2.StartPoint) {
                  ls2.Vertices.Remove(pt);
                  ls2.Vertices[ls2.Vertices.Count - 1].X = ls2.StartPoint.X;
                  ls2.Vertices[ls2.Vertices.Count - 1].Y = ls2.StartPoint.Y;
                } else
                  ls2.Vertices.Remove(pt);
                // The list item is the same Point, so the list keeps matching the ring.
                lstVertices.Items.Remove(pt);
              }
              break;
            case GeometryType2.Point:
              break;
            default:
              btnApagar.Enabled = false;
              break;
          }
          (vslyr.DataSourceVS as IVSEditavel).Update(row.OID, row.Geometry, row.ItemArray);
          app.mapaActivo.MapImage.Refresh(true);
        }
      }
    }

    /// <summary>
    /// Asks for coordinates in FrmCoordenadas; when Mostra returns true, frm.pt is inserted into
    /// the selected line or exterior ring right after the selected vertex.
    /// </summary>
    private void btnAdicionar_Click(object sender, EventArgs e) {
      FrmCoordenadas frm = new FrmCoordenadas();
      if (frm.Mostra(app) && trvGeometrias.SelectedNode.Tag != null &&
        trvGeometrias.SelectedNode.Tag is Geometry) {
        Geometry geom = trvGeometrias.SelectedNode.Tag as Geometry;
        int index = 0;
        switch (geom.GeometryType) {
          case GeometryType2.Polygon:
            index = (geom as Polygon).ExteriorRing.Vertices.IndexOf(lstVertices.SelectedItem as Point);
            // The new vertex goes right after the selected one, always before the closing vertex.
            // With 5 vertices (indices 0 to 4), selecting index 1 inserts at 2. Selecting index 3,
            // or nothing (-1), inserts it at 4; index 4 is found as its equal, index 0.
            if (index >= 0 && index < (geom as Polygon).ExteriorRing.Vertices.Count - 2) {
              (geom as Polygon).ExteriorRing.Vertices.Insert(++index, frm.pt);
            } else {
              (geom as Polygon).ExteriorRing.Vertices.Insert((geom as Polygon).ExteriorRing.Vertices.Count - 1, frm.pt);
              // The new vertex now sits just before the closing vertex, so index points at it for
              // the list insert below.
              index = (geom as Polygon).ExteriorRing.Vertices.Count - 2;
            }
            break;
          case GeometryType2.LineString:
            // For a line of 3 vertices (0 to 2), selecting 0 inserts at 1; selecting 2, or
            // nothing, appends at 3.
            index = (geom as LineString).Vertices.IndexOf(lstVertices.SelectedItem as Point);
            if (index >= 0 && index < (geom as LineString).Vertices.Count - 1) {
              (geom as LineString).Vertices.Insert(++index, frm.pt);
            } else {
              // A polygon's hole, a ring, keeps its closing vertex last.
              index = (geom as LineString).Vertices.Count - (geom is LinearRing ? 1 : 0);
              (geom as LineString).Vertices.Insert(index, frm.pt);
            }
            break;
          default:
            MessageBox.Show(String.Format(Mensagens.NaoEPossivelAdicionarVertices,geom.GeometryType));
            break;
        }
        // index is where the new vertex went in Vertices, keeping the list in the same order as
        // the geometry.
        lstVertices.Items.Insert(index, frm.pt);
        (vslyr.DataSourceVS as IVSEditavel).Update(row.OID, row.Geometry, row.ItemArray);
        // Unlike vertex deletion, the data source is updated before the map is redrawn.
        app.mapaActivo.MapImage.Refresh(true);
      }
    }

  }
}
