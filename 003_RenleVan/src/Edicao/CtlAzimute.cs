/*
 * Lets the user place a point by azimuth and distance from a stored map point. Mostra records the
 * editing engine and the start point and shows the panel. Typing redraws a small direction
 * preview. OK turns the typed values into an offset world point and passes it to the engine as a
 * left click, while Pan only moves the view there. Mostra must run first, because OK and Pan both
 * read what it stores.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SharpMap.Geometries;
using Point = SharpMap.Geometries.Point;

namespace RenleVan.Edicao
{
    public partial class CtlAzimute :UserControl
    {
        MotorEdicao motor = null;
        Point ptMapa = null;
        Point wp = null;

        public CtlAzimute()
        {
            InitializeComponent();
        }

        public void Mostra(System.Drawing.Point pt, Point ptMapa, MotorEdicao m)
        {
            motor = m;
            this.Location = pt;
            this.ptMapa = ptMapa;            
            this.Visible = true;
        }

        /// <summary>
        /// Draws a dot and a red radius-15 line from (15,15) on a new 30x30 bitmap. For azimuth 0,
        /// a is -180, so x is (int)0.5 = 0 and y is (int)15.5 = 15, and the line is drawn to (15,
        /// 0), straight up.
        /// </summary>
        private void ActualizaDireccao(int azimute)
        {        
            //mostrar a direccao
            int a = azimute - 180;
            //30x30
            int x = (int)(15.5 + Math.Cos(a * 2 * Math.PI / 360) * 15);            
            int y = (int)(15.5 + Math.Sin(a * 2 * Math.PI / 360) * 15);
            Bitmap img = new Bitmap(30, 30);
            using (Graphics g = Graphics.FromImage(img))
            {
                Pen p = new Pen(Color.Red);
                Brush b = new SolidBrush(Color.Black);
                g.Clear(Color.White);
                g.FillEllipse(b, new Rectangle(12, 12, 5, 5));
                g.DrawLine(p, 15, 15, y, x);
                pictureBox1.Image = img;
            }
            
        }

        /// <summary>
        /// Both text boxes use this handler, so editing the distance also redraws from the azimuth
        /// text. Text that does not parse draws azimuth 0, and values outside -360..360 keep the
        /// last preview.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            int az = 0;
            int.TryParse(txtAzimute.Text, out az);
            if ((az <= 360) && (az >= -360))
            {
                ActualizaDireccao(az);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // CalculaAzimute turns this image position back into world coordinates before adding
            // the offset. The mouse event below carries the start point's position, truncated to
            // whole pixels.
            PointF img = motor.owner.mapControl1.WorldToImage(ptMapa);
            Point p = CalculaAzimute(img);
            // CalculaAzimute has shown the error; the panel stays open to correct the values.
            if (p == null)
                return;
            MouseEventArgs ms = new MouseEventArgs(MouseButtons.Left, 1, (int)img.X, (int)img.Y, 0);

            //garantir que o editor não acrescenta nota no histórico!
            motor.Dragging = true;
            motor.MouseAction(p, ms);
            motor.Dragging = false;

            this.Hide();
        }

        /// <summary>
        /// The distance is parsed as an integer, and each offset is truncated toward zero. Example:
        /// azimuth 0 and distance 100 give azimute -180, dy = -100 and dx = 0, so Y grows by 100.
        /// Any failure shows the message and returns null.
        /// </summary>
        private Point CalculaAzimute(PointF pt)
        {
            try
            {
                Point pReturn = null;
                int azimute = -180 + int.Parse(txtAzimute.Text);
                pReturn =  motor.owner.mapControl1.ImageToWorld(pt);

                int dy = (int)(Math.Cos(azimute * 2 * Math.PI / 360) * int.Parse(txtDistancia.Text));
                int dx = (int)(Math.Sin(azimute * 2 * Math.PI / 360) * int.Parse(txtDistancia.Text));
                pReturn.X += dx;
                pReturn.Y -= dy;
                return pReturn;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Mensagens.ErroCalcularAzimute + "\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Moves the view only; nothing is edited and the panel stays open.
        /// </summary>
        private void btnPan_Click(object sender, EventArgs e)
        {
            try
            {
                Point p = CalculaAzimute(motor.owner.mapControl1.WorldToImage(ptMapa));
                motor.MostraCoordenada(p);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Mensagens.ErroDeslocarImagem + "\n" + ex.Message);
            }
        }

        private void ctlAzimute_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape hides the panel from either text box or from the control itself.
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Visible = false;
            }
        }

        private void btnTerminar_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
