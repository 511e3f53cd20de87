using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenleVan.Wizard
{
    /// <summary>
    /// Um passo do assistente: o título que o assistente mostra por cima, o aviso de que foi
    /// mostrado e a confirmação antes de avançar.
    /// </summary>
    public interface IPassoWizard
    {
        string Titulo { get; }

        /// <summary>
        /// O passo acabou de ser mostrado; avancar é false quando se recuou para ele.
        /// </summary>
        void Entra(FrmWizard wizard, bool avancar);

        /// <summary>
        /// Guarda o que o passo escolheu antes de avançar; false fica no passo.
        /// </summary>
        bool Sai();
    }

    /// <summary>
    /// Assistente modal que mostra os passos um a um, com Anterior, Seguinte, Terminar (no último
    /// passo) e Cancelar.
    /// </summary>
    public class FrmWizard : Form
    {
        private Label lblTitulo;
        private Panel pnlPasso;
        private Button btnAnterior;
        private Button btnSeguinte;
        private Button btnTerminar;
        private Button btnCancelar;
        private Control[] passos;
        private int actual;

        public FrmWizard()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.ClientSize = new Size(520, 360);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;

            lblTitulo = new Label();
            lblTitulo.Dock = DockStyle.Top;
            lblTitulo.Height = 32;
            lblTitulo.Padding = new Padding(8, 0, 0, 0);
            lblTitulo.TextAlign = ContentAlignment.MiddleLeft;
            lblTitulo.Font = new Font(lblTitulo.Font, FontStyle.Bold);

            pnlPasso = new Panel();
            pnlPasso.Dock = DockStyle.Fill;
            pnlPasso.Padding = new Padding(8);

            btnCancelar = new Button();
            btnCancelar.Text = "Cancelar";
            btnCancelar.DialogResult = DialogResult.Cancel;
            btnTerminar = new Button();
            btnTerminar.Text = Mensagens.Terminar;
            btnTerminar.DialogResult = DialogResult.OK;
            btnSeguinte = new Button();
            btnSeguinte.Text = Mensagens.Seguinte;
            btnSeguinte.Click += new EventHandler(btnSeguinte_Click);
            btnAnterior = new Button();
            btnAnterior.Text = "Anterior";
            btnAnterior.Click += new EventHandler(btnAnterior_Click);
            FlowLayoutPanel botoes = new FlowLayoutPanel();
            botoes.FlowDirection = FlowDirection.RightToLeft;
            botoes.Dock = DockStyle.Bottom;
            botoes.Height = 34;
            botoes.Controls.AddRange(new Control[] { btnCancelar, btnTerminar, btnSeguinte, btnAnterior });

            this.Controls.Add(pnlPasso);
            this.Controls.Add(lblTitulo);
            this.Controls.Add(botoes);
            this.CancelButton = btnCancelar;
        }

        /// <summary>
        /// Os passos, pela ordem em que são mostrados.
        /// </summary>
        public Control[] Passos
        {
            get { return passos; }
        }

        /// <summary>
        /// Mostra o assistente, a começar no primeiro passo, até Terminar ou Cancelar.
        /// </summary>
        public void Mostra(Control[] passos, string titulo)
        {
            this.passos = passos;
            this.Text = titulo;
            MostraPasso(0, true);
            ShowDialog();
        }

        private void MostraPasso(int i, bool avancar)
        {
            actual = i;
            Control passo = passos[i];
            passo.Dock = DockStyle.Fill;
            pnlPasso.Controls.Clear();
            pnlPasso.Controls.Add(passo);
            IPassoWizard p = passo as IPassoWizard;
            lblTitulo.Text = p != null ? p.Titulo : "";
            btnAnterior.Enabled = i > 0;
            btnSeguinte.Enabled = i < passos.Length - 1;
            btnTerminar.Enabled = i == passos.Length - 1;
            AcceptButton = btnTerminar.Enabled ? btnTerminar : btnSeguinte;
            Refresh();
            if (p != null)
                p.Entra(this, avancar);
        }

        private void btnSeguinte_Click(object sender, EventArgs e)
        {
            IPassoWizard p = passos[actual] as IPassoWizard;
            if (p == null || p.Sai())
                MostraPasso(actual + 1, true);
        }

        private void btnAnterior_Click(object sender, EventArgs e)
        {
            MostraPasso(actual - 1, false);
        }
    }
}
