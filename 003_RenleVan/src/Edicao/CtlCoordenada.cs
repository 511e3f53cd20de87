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

        /// <summary>
        /// Shows the panel at screen position pt with ptMapa's coordinates. A null ptMapa only
        /// warns and hides the panel, so the fields keep their previous text.
        /// </summary>
        public void Mostra(System.Drawing.Point pt, Point ptMapa, MotorEdicao m)
        {
            motor = m;
            this.Location = pt;
            if (ptMapa != null)
            {
                // "{0:F}" keeps two decimals in the current culture, and Double.Parse reads the
                // text back in that same culture.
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

        private void btnOK_Click(object sender, EventArgs e)
        {
            //aplicar directamente sobre o ponteiro
            PointF img = motor.owner.mapControl1.WorldToImage(new Point(Double.Parse(txtX.Text), Double.Parse(txtY.Text)));
            // p is the typed point after a pass through image coordinates. The event below carries
            // that same pixel, truncated to int.
            Point p = motor.owner.mapControl1.ImageToWorld(img);
            MouseEventArgs ms = new MouseEventArgs(MouseButtons.Left, 1, (int)img.X, (int)img.Y, 0);
            motor.MouseAction(p, ms); 
            this.Hide();
        }

        private void btnPan_Click(object sender, EventArgs e)
        {
            PointF img = motor.owner.mapControl1.WorldToImage(new Point(Double.Parse(txtX.Text), Double.Parse(txtY.Text)));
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
            f.pt = new Point(Double.Parse(txtX.Text), Double.Parse(txtY.Text));
            // The fields change only when the dialog returns true.
            if (f.Mostra(motor.app))
            {
                txtX.Text = String.Format("{0:F}", f.pt.X);
                txtY.Text = String.Format("{0:F}", f.pt.Y);                
            }
        }


    }
}
