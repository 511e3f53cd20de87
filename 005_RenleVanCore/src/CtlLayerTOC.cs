using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RenleVan.Core.Layers;
using RenleVan.Core.MapControl;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;

namespace RenleVan.Core
{
    /// <summary>
    /// Uma linha do SharpMapTOC: caixa de visibilidade (chkLayerName), ícone de edição opcional e
    /// a legenda desenhada pela própria layer (nome e classes). Clique torna-a a layer activa,
    /// duplo clique corre o primeiro comando do menu do TOC, botão direito abre esse menu, e
    /// arrastar uma linha para cima de outra muda a ordem das layers.
    /// </summary>
    public class CtlLayerTOC : UserControl
    {
        /// <summary>
        /// Altura de cada linha da legenda (nome, campo, cada classe), em pixels.
        /// </summary>
        private const int AlturaLinha = 14;
        /// <summary>
        /// Espaço livre acima e abaixo da legenda.
        /// </summary>
        private const int Margem = 3;
        private const int LarguraIcone = 16;

        private static readonly Color CorActiva = Color.FromArgb(204, 228, 247);
        private static Bitmap _ImagemLapis = null;

        public CheckBox chkLayerName;
        private PictureBox imgEdicao;

        private IVSLayer _Vslyr;
        private IMapControl mapImage;
        private SharpMapTOC toc;
        private bool _IsActiveLayer = false;
        private bool _ImgEdicaoVisible = false;
        private Point inicioArrasto = Point.Empty;
        private bool podeArrastar = false;

        public CtlLayerTOC(IVSLayer lyr, IMapControl mapImage, SharpMapTOC toc)
        {
            _Vslyr = lyr;
            this.mapImage = mapImage;
            this.toc = toc;
            InitializeComponent();
            // O estado inicial é posto antes de ligar o evento, para não mexer no mapa já aqui.
            chkLayerName.Checked = lyr.Enabled;
            chkLayerName.CheckedChanged += new EventHandler(chkLayerName_CheckedChanged);
            ActualizaTamanhos();
        }

        #region Propriedades

        public IVSLayer Vslyr
        {
            get { return _Vslyr; }
        }

        /// <summary>
        /// A linha da layer activa fica realçada.
        /// </summary>
        public bool IsActiveLayer
        {
            get { return _IsActiveLayer; }
            set
            {
                _IsActiveLayer = value;
                BackColor = value ? CorActiva : Color.White;
                Invalidate();
            }
        }

        /// <summary>
        /// Mostra o lápis que indica que a layer está em edição.
        /// </summary>
        public bool ImgEdicaoVisible
        {
            get { return _ImgEdicaoVisible; }
            set
            {
                _ImgEdicaoVisible = value;
                imgEdicao.Visible = value;
                ActualizaTamanhos();
                Invalidate();
            }
        }

        #endregion

        /// <summary>
        /// Recalcula a altura pela legenda da layer (nas vectoriais com classes: nome, campo e uma
        /// linha por classe) e arruma a caixa e o ícone à esquerda.
        /// </summary>
        public void ActualizaTamanhos()
        {
            int linhas = 1;
            IVSVectorLayer vl = _Vslyr as IVSVectorLayer;
            try
            {
                if (vl != null && vl.LyrLeg != null && vl.LyrLeg.Legends.Count > 0 && vl.LyrLeg.Legends[0].Breaks.Count > 0)
                    linhas = vl.LyrLeg.Legends[0].Breaks.Count + 2;
            }
            catch (Exception)
            {
                linhas = 1;
            }
            // As linhas abaixo da primeira estão separadas por 5 pixels (como em DesenhaLegenda).
            int alturaLegenda = AlturaLinha + (linhas - 1) * (AlturaLinha + 5);
            int altura = Math.Max(alturaLegenda + 2 * Margem, chkLayerName.Height + 2);

            chkLayerName.Location = new Point(2, Margem + (AlturaLinha - chkLayerName.Height) / 2 + 1);
            imgEdicao.Location = new Point(chkLayerName.Right + 1, Margem);
            if (Height != altura)
                Height = altura;
            Invalidate();
        }

        /// <summary>
        /// X onde começa a legenda: depois da caixa e, quando visível, do ícone de edição.
        /// </summary>
        private int InicioLegenda
        {
            get { return (_ImgEdicaoVisible ? imgEdicao.Right : chkLayerName.Right) + 3; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                _Vslyr.DesenhaLegenda(g, InicioLegenda, Margem, AlturaLinha, Font);
            }
            catch (Exception)
            {
                // Uma layer que não consegue desenhar a legenda (p.ex. imagem em falta) mostra só
                // o nome.
                using (Brush b = new SolidBrush(Color.Black))
                    g.DrawString(_Vslyr.LayerName, Font, b, InicioLegenda + 20, Margem);
            }
            if (_IsActiveLayer)
            {
                using (Pen p = new Pen(Color.FromArgb(120, 170, 220)))
                    g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            }
        }

        #region Rato

        private void chkLayerName_CheckedChanged(object sender, EventArgs e)
        {
            // O TOC passa o estado das caixas para as layers e redesenha o mapa.
            toc.ActualizaMapa(true);
        }

        private void Linha_MouseDown(object sender, MouseEventArgs e)
        {
            Point p = PontoNaLinha(sender, e.Location);
            if (e.Button == MouseButtons.Left)
            {
                inicioArrasto = p;
                podeArrastar = true;
                toc.LayerActivo = this;
            }
            else if (e.Button == MouseButtons.Right)
            {
                podeArrastar = false;
                toc.LayerActivo = this;
            }
        }

        private void Linha_MouseMove(object sender, MouseEventArgs e)
        {
            if (!podeArrastar || e.Button != MouseButtons.Left)
                return;
            Point p = PontoNaLinha(sender, e.Location);
            Size d = SystemInformation.DragSize;
            if (Math.Abs(p.X - inicioArrasto.X) > d.Width / 2 || Math.Abs(p.Y - inicioArrasto.Y) > d.Height / 2)
            {
                podeArrastar = false;
                // A própria linha vai como dado, como o SharpMapTOC espera no DragDrop.
                DoDragDrop(this, DragDropEffects.Move);
            }
        }

        private void Linha_MouseUp(object sender, MouseEventArgs e)
        {
            podeArrastar = false;
            if (e.Button == MouseButtons.Right)
                MostraMenu(PontoNaLinha(sender, e.Location));
        }

        private void Linha_DoubleClick(object sender, EventArgs e)
        {
            podeArrastar = false;
            toc.LayerActivo = this;
            if (toc.ContextMenuStrip != null)
                toc.PerformDoubleClick();
        }

        private Point PontoNaLinha(object sender, Point p)
        {
            Control c = sender as Control;
            if (c == null || c == this)
                return p;
            return new Point(p.X + c.Left, p.Y + c.Top);
        }

        private void MostraMenu(Point p)
        {
            ContextMenuStrip menu = toc.ContextMenuStrip;
            if (menu != null && menu.Items.Count > 0)
                menu.Show(this, p);
        }

        /// <summary>
        /// O menu de contexto é aberto só pelo MouseUp do botão direito (ou pela tecla de menu),
        /// para não aparecer também pelo TOC.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_CONTEXTMENU = 0x007B;
            if (m.Msg == WM_CONTEXTMENU)
            {
                // lParam -1: pedido pelo teclado.
                if (m.LParam.ToInt64() == -1)
                {
                    toc.LayerActivo = this;
                    MostraMenu(new Point(InicioLegenda, Height / 2));
                }
                return;
            }
            base.WndProc(ref m);
        }

        #endregion

        #region Arrastar

        private void CtlLayerTOC_DragEnter(object sender, DragEventArgs e)
        {
            CtlLayerTOC ct = e.Data.GetData(typeof(CtlLayerTOC)) as CtlLayerTOC;
            e.Effect = (ct != null && ct != this && ct.toc == toc) ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// A linha largada sobre a metade de cima desta fica por cima dela; sobre a metade de
        /// baixo, por baixo. Largar abaixo de todas as linhas é tratado pelo SharpMapTOC (vai
        /// para o fim).
        /// </summary>
        private void CtlLayerTOC_DragDrop(object sender, DragEventArgs e)
        {
            CtlLayerTOC ct = e.Data.GetData(typeof(CtlLayerTOC)) as CtlLayerTOC;
            if (ct == null || ct == this || ct.toc != toc)
                return;
            toc.lstLayers.Remove(ct);
            int idx = toc.lstLayers.IndexOf(this);
            if (idx < 0)
                idx = toc.lstLayers.Count;
            else if (PointToClient(new Point(e.X, e.Y)).Y > Height / 2)
                idx++;
            toc.lstLayers.Insert(idx, ct);
            toc.ActualizaMapa(false);
            toc.OrdenaMapa();
            // Um desenho em curso é cancelado antes de redesenhar com a nova ordem.
            if (mapImage.IsRenderering)
                mapImage.CancelRenderer();
            mapImage.Refresh();
        }

        #endregion

        /// <summary>
        /// Lápis de 16x16 desenhado uma vez e partilhado por todas as linhas.
        /// </summary>
        private static Bitmap ImagemLapis
        {
            get
            {
                if (_ImagemLapis == null)
                {
                    Bitmap bmp = new Bitmap(LarguraIcone, LarguraIcone);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.Clear(Color.Transparent);
                        // Corpo amarelo na diagonal, ponta de madeira e grafite, borracha rosa.
                        PointF[] corpo = { new PointF(11, 1), new PointF(15, 5), new PointF(6, 14), new PointF(2, 10) };
                        PointF[] ponta = { new PointF(2, 10), new PointF(6, 14), new PointF(1, 15) };
                        PointF[] borracha = { new PointF(11, 1), new PointF(15, 5), new PointF(13.5f, 6.5f), new PointF(9.5f, 2.5f) };
                        using (Brush b = new SolidBrush(Color.Gold))
                            g.FillPolygon(b, corpo);
                        using (Brush b = new SolidBrush(Color.BurlyWood))
                            g.FillPolygon(b, ponta);
                        using (Brush b = new SolidBrush(Color.HotPink))
                            g.FillPolygon(b, borracha);
                        using (Brush b = new SolidBrush(Color.Black))
                            g.FillPolygon(b, new PointF[] { new PointF(1, 15), new PointF(2.5f, 12.5f), new PointF(3.5f, 13.5f) });
                        using (Pen p = new Pen(Color.FromArgb(90, 70, 20)))
                        {
                            g.DrawPolygon(p, corpo);
                            g.DrawPolygon(p, ponta);
                        }
                    }
                    _ImagemLapis = bmp;
                }
                return _ImagemLapis;
            }
        }

        private void InitializeComponent()
        {
            chkLayerName = new CheckBox();
            imgEdicao = new PictureBox();
            SuspendLayout();

            chkLayerName.AutoSize = false;
            chkLayerName.Size = new Size(15, 15);
            chkLayerName.Text = "";
            chkLayerName.BackColor = Color.White;
            chkLayerName.TabStop = false;
            chkLayerName.Name = "chkLayerName";
            chkLayerName.MouseDown += new MouseEventHandler(Linha_MouseDown);
            chkLayerName.MouseUp += new MouseEventHandler(Linha_MouseUp);

            imgEdicao.Size = new Size(LarguraIcone, LarguraIcone);
            imgEdicao.SizeMode = PictureBoxSizeMode.CenterImage;
            imgEdicao.Image = ImagemLapis;
            imgEdicao.BackColor = Color.Transparent;
            imgEdicao.Visible = false;
            imgEdicao.Name = "imgEdicao";
            imgEdicao.MouseDown += new MouseEventHandler(Linha_MouseDown);
            imgEdicao.MouseMove += new MouseEventHandler(Linha_MouseMove);
            imgEdicao.MouseUp += new MouseEventHandler(Linha_MouseUp);
            imgEdicao.DoubleClick += new EventHandler(Linha_DoubleClick);

            Controls.Add(chkLayerName);
            Controls.Add(imgEdicao);

            BackColor = Color.White;
            DoubleBuffered = true;
            Name = "CtlLayerTOC";
            Size = new Size(165, AlturaLinha + 2 * Margem);
            MouseDown += new MouseEventHandler(Linha_MouseDown);
            MouseMove += new MouseEventHandler(Linha_MouseMove);
            MouseUp += new MouseEventHandler(Linha_MouseUp);
            DoubleClick += new EventHandler(Linha_DoubleClick);
            DragEnter += new DragEventHandler(CtlLayerTOC_DragEnter);
            DragDrop += new DragEventHandler(CtlLayerTOC_DragDrop);
            ResumeLayout(false);
        }
    }
}
