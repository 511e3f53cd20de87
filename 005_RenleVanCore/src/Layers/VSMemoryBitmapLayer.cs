/*
 * Draws an in-memory bitmap as a map layer, stretched over a world bounding box. DrawToGraphics
 * converts the box's corners to image pixels, rounds them and draws the bitmap into that
 * rectangle. Envelope reports the same box. Project saving, loading and property application do
 * nothing, so such a layer is not written out or restored.
 */
using System;
using System.Drawing;
using System.Xml;
using SharpMap;
using SharpMap.Geometries;
using SharpMap.Layers;

namespace RenleVan.Core.Layers
{
    public class VSMemoryBitmapLayer : Layer, IGdiRasterLayer, IVSLayer
    {
        public VSMemoryBitmapLayer()
        {

        }
        public VSMemoryBitmapLayer(string LayerName, BoundingBox BitmapEnvelope, Bitmap BitmapToDraw)
        {
            // LayerName is assigned through base because the constructor parameter of the same
            // name hides it.
            base.LayerName = LayerName;
            this.BitmapEnvelope = BitmapEnvelope;
            this.BitmapToDraw = BitmapToDraw;
        }

        public Bitmap BitmapToDraw {get;set;}
        public BoundingBox BitmapEnvelope {get;set;}

        #region IGdiRasterLayer Members

        public void DrawToGraphics(Map m, BoundingBox e, Graphics g, EventHandler LayerPartialRendered)
        {
            BitmapEnvelope.CheckMinMax();
            PointF BitmapTopLeft = m.WorldToImage(BitmapEnvelope.TopLeft);
            PointF BitmapBottomRight = m.WorldToImage(BitmapEnvelope.BottomRight);

            Rectangle r = new Rectangle();
            // Adding 0.5 before the int cast rounds non-negative values. For corners (10.4, 20.6)
            // and (110.7, 70.2), the rectangle is X=10, Y=21, Width=(int)100.8=100,
            // Height=(int)50.1=50. Width and height come from the unrounded difference.
            r.X = (int)(BitmapTopLeft.X + 0.5);
            r.Y = (int)(BitmapTopLeft.Y + 0.5);
            r.Width = (int)(BitmapBottomRight.X - BitmapTopLeft.X + 0.5);
            r.Height = (int)(BitmapBottomRight.Y - BitmapTopLeft.Y + 0.5);

            // DrawImage scales the whole bitmap to fill the rectangle, whatever its pixel size.
            g.DrawImage(BitmapToDraw, r);
        }

        #endregion

        #region IVSLayer Members


        public IApplicationUI app { get; set; }

        public void AplicaPropriedades(IApplicationUI app, IFrmMapa mapa)
        {
        }

        #endregion

        #region IVSLayer Members


        public void GravaProjecto(XmlWriter wr)
        {
        }

        #endregion

        #region IVSLayer Members


        public IFrmMapa Mapa
        {
            get;
            set;
        }

        public bool CarregaProjecto(XmlNode childnode, IApplicationUI app)
        {
            // Reports success without reading anything from the node.
            return true;
        }

        #endregion

        #region IVSLayer Members


        public SharpMap.CoordinateSystems.ICoordinateSystem CoordinateSystem
        {
            // The layer declares no coordinate system, so its envelope is used in whatever units
            // the map draws with.
            get { return null; }
        }

        public string Caminho
        {
            // A layer named "Ortho" gives the path "Memory\Ortho".
            get { return "Memory\\" + LayerName; }
        }

        public void DesenhaLegenda(System.Drawing.Graphics g, int offsetx, int offsety, int altura, System.Drawing.Font f)
        {
            // The name is drawn in black, 20 pixels right of offsetx, at offsety.
            g.DrawString(this.LayerName, f, new SolidBrush(Color.Black), new PointF(offsetx+15+5, offsety));
        }

        #endregion

        public override BoundingBox Envelope
        {
            get
            {
                return BitmapEnvelope;
            }
        }

        public override object Clone()
        {
            // The clone gets the same Bitmap reference, not a copy of the pixels.
            VSMemoryBitmapLayer r = new VSMemoryBitmapLayer();
            r.BitmapToDraw = BitmapToDraw;
            r.BitmapEnvelope = BitmapEnvelope;
            return r;
        }
    }
}
