/*
 * Lets the user type X and Y world coordinates to place a point or pan to it, optionally filling
 * them from a coordinate dialog. Mostra fills the fields from a given point, and OK, Pan and the
 * dialog button read them back through PontoEscrito, which gives null when either field is not a
 * number.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SharpMap.Geometries;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Edicao
{
    public partial class CtlCoordenada : UserControl
    {
        MotorEdicao motor = null;
        public CtlCoordenada()
        {
            InitializeComponent();
        }

        public void Mostra(System.Drawing.Point pt, Point ptMapa, MotorEdicao m)
        {
            motor = m;
            this.Location = pt;
            if (ptMapa != null)
            {
                // {0:F} writes the current culture's default number of decimals, and PontoEscrito
                // parses with that same culture, so these values read back apart from rounding.
                this.txtX.Text = String.Format("{0:F}",ptMapa.X);
                this.txtY.Text = String.Format( "{0:F}",ptMapa.Y);
                this.Visible = true;
            }
            else
            {
                MessageBox.Show(Mensagens.SemCoordenadaGPS);
                this.Visible = false;
            }
         
        }

        /// <summary>
        /// The point typed in the fields, or null when either is not a number.
        /// </summary>
        private Point PontoEscrito()
        {
            double x, y;
            return Double.TryParse(txtX.Text, out x) && Double.TryParse(txtY.Text, out y) ? new Point(x, y) : null;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Point escrito = PontoEscrito();
            // A field that is not a number is reported, and the panel stays open to correct it.
            if (escrito == null)
            {
                MessageBox.Show(Mensagens.CoordenadasInvalidas);
                return;
            }
            //aplicar directamente sobre o ponteiro
            PointF img = motor.owner.mapControl1.WorldToImage(escrito);
            // p is the typed point passed through image coordinates and back. The mouse event
            // carries that same image position truncated to whole pixels.
            Point p = motor.owner.mapControl1.ImageToWorld(img);
            MouseEventArgs ms = new MouseEventArgs(MouseButtons.Left, 1, (int)img.X, (int)img.Y, 0);
            motor.MouseAction(p, ms); 
            this.Hide();
        }

        private void btnPan_Click(object sender, EventArgs e)
        {
            Point escrito = PontoEscrito();
            if (escrito == null)
            {
                MessageBox.Show(Mensagens.CoordenadasInvalidas);
                return;
            }
            PointF img = motor.owner.mapControl1.WorldToImage(escrito);
            Point p = motor.owner.mapControl1.ImageToWorld(img);
            motor.MostraCoordenada(p);
        }

        private void btnTerminar_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            FrmCoordenadas f = new FrmCoordenadas();
            // Fields that are not numbers open the dialog empty.
            f.pt = PontoEscrito();
            // The fields are overwritten only when the dialog's Mostra returns true, using the
            // same format as Mostra here.
            if (f.Mostra(motor.app))
            {
                txtX.Text = String.Format("{0:F}", f.pt.X);
                txtY.Text = String.Format("{0:F}", f.pt.Y);                
            }
        }


    }
}
