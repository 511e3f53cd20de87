/*
 * Plays a frame animation in a control, using icons read from numbered .ico files that share a
 * prefix. Setting IconFilePrefix loads the frames. StartAnimation turns on a timer whose ticks
 * advance currentFrame through DrawFrame and invalidate the control, and OnPaint then draws that
 * frame at the top-left corner. A loop counter goes up each time the frame index wraps to zero,
 * and it stops the timer after the requested number of passes unless the count is -1. stop halts
 * the timer and hides the control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using RenleVan.Core.MapControl;

namespace RenleVan
{
    public class Animacao : UserControl
    {
        Graphics graphics;
        Timer fTimer;
        int loopCounter;
        int loopCount;
        int currentFrame;
        string _IconFilePrefix;
        IMapControl _backMap;
        ImageList bitmap;


        /// <summary>
        /// Frames in playback order; the list starts empty and is replaced, not cleared, on each
        /// load.
        /// </summary>
        List<System.Drawing.Icon> _Icons=new List<Icon>();




        public Animacao()
        {
            // Obtained once here; OnPaint and Draw draw through this object rather than through
            // the Graphics supplied with each paint event.
            graphics = this.CreateGraphics();
            fTimer = new Timer();
            fTimer.Tick += new EventHandler(timer1_Tick);

            InitializeComponent();
        }

       /// <summary>
       /// Gets or sets the file prefix that is used to load the animation icons.
       /// If prefix is 'animation' the files loaded will be 'animation1.ico, animation2.ico...animationN.ico'
       /// </summary>
        public string IconFilePrefix
        {
            get { return _IconFilePrefix; }
            set
            {
                _IconFilePrefix = value;
                LoadIcons();
            }
        }

        public List<System.Drawing.Icon> Icons
        {
            get { return _Icons; }
        }

        /// <summary>
        /// Probes prefix1.ico, prefix2.ico and so on, stopping at the first missing number, so a
        /// gap ends the sequence: with files 1, 2 and 4, only two frames load. A null prefix yields
        /// the names 1.ico, 2.ico, and relative names resolve against the process's current
        /// directory.
        /// </summary>
        private void LoadIcons()
        {
            _Icons = new List<Icon>();
            int i=1;
            string ficheiro = _IconFilePrefix + i + ".ico";
            while (File.Exists(ficheiro))
            {
                _Icons.Add(new Icon(File.OpenRead(ficheiro)));
                i++;
                ficheiro = _IconFilePrefix + i + ".ico";
            }
        }


        /// <summary>
        /// Gets or sets the associated map control.
        /// </summary>
        public IMapControl BackMap
        {
            get { return _backMap; }
            set { SetBackMap(value); }
        }

        private void SetBackMap(IMapControl backMap)
        {
            _backMap = backMap;
        }

        void BackMapPainted(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        public ImageList Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }

        private void Draw(int iframe)
        {
            if (Icons != null)
            {
                // OnPaintBackground is overridden to do nothing, so this call does not clear the
                // previous frame.
                OnPaintBackground(null);
                graphics.DrawIcon(Icons[iframe], 0, 0);
            }
            else
            {
                graphics.FillRectangle(new SolidBrush(System.Drawing.Color.White), Bounds);
                object o = bitmap.Images[iframe];
                if (o is Icon)
                {
                    graphics.DrawIcon((Icon)o, 0, 0);
                }
                else
                {
                    graphics.DrawImage(bitmap.Images[iframe], 0, 0);
                }
            }
        }

        /// <summary>
        /// DelayInterval is the tick period in milliseconds and must be at least 1 for the WinForms
        /// timer; a LoopCount of -1 repeats forever. Only the loop counter is reset, so playback
        /// continues from the current frame.
        /// </summary>
        public void StartAnimation(int DelayInterval, int LoopCount)
        {
            Visible = true;

            loopCount = LoopCount;
            loopCounter = 0;
            fTimer.Interval = DelayInterval;
            fTimer.Enabled = true;
        }

        public void stop()
        {
            fTimer.Enabled = false;
            Visible = false;
        }


        void timer1_Tick(object sender, EventArgs e)
        {
            if (loopCount == -1)
            {
                DrawFrame();
                return;
            }
            // Example with three icons and LoopCount 2: ticks show frames 1, 2, 0 (counter 1),
            // then 1, 2, 0 (counter 2), and the next tick stops the timer, leaving frame 0 on
            // screen and the control still visible.
            if (loopCount == loopCounter)
            {
                fTimer.Enabled = false;
                return;
            }
            DrawFrame();
        }

        private void DrawFrame()
        {
            // With no icons, Count - 1 is -1, so every tick takes the wrap branch and only the
            // loop counter moves.
            if (currentFrame < _Icons.Count - 1)
                currentFrame++;
            else
            {
                loopCounter++;
                currentFrame = 0;
            }
            Invalidate();
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // An index outside the loaded frames, such as 0 when no icons are loaded, paints the
            // control red instead.
            if (currentFrame >= 0 && currentFrame < Icons.Count)
                graphics.DrawIcon(Icons[currentFrame], 0, 0);
            else
                graphics.Clear(Color.Red);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {// nao deixa pintar o fundo
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        }
        #endregion
        #endregion
    }
}
