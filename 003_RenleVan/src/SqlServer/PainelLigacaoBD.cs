using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenleVan.Core.Layers;

namespace RenleVan.Core.Layers.PainelLigacao
{
    /// <summary>
    /// Base dos painéis de ligação a uma base de dados: servidor, base de dados, utilizador e
    /// palavra-passe; o botão Ligar lista as tabelas espaciais ao dono do painel.
    /// </summary>
    public abstract class PainelLigacaoBD : UserControl, IPainelLigacao
    {
        protected TextBox txtServidor;
        protected TextBox txtBaseDados;
        protected TextBox txtUtilizador;
        protected TextBox txtPassword;
        private Button btnLigar;
        private TableLayoutPanel tabela;
        private IPainelLigacaoOwner owner;

        protected PainelLigacaoBD()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tabela = new TableLayoutPanel();
            tabela.ColumnCount = 2;
            tabela.AutoSize = true;
            tabela.Dock = DockStyle.Fill;
            tabela.Padding = new Padding(8);
            txtServidor = AdicionaCampo("Servidor", "localhost");
            txtBaseDados = AdicionaCampo("Base de dados");
            txtUtilizador = AdicionaCampo("Utilizador");
            txtPassword = AdicionaCampo("Palavra-passe");
            txtPassword.UseSystemPasswordChar = true;
            btnLigar = new Button();
            btnLigar.Text = Mensagens.Ligar;
            btnLigar.Anchor = AnchorStyles.Right;
            btnLigar.Click += new EventHandler(btnLigar_Click);
            tabela.Controls.Add(btnLigar, 1, tabela.RowCount++);
            Controls.Add(tabela);
        }

        private TextBox AdicionaCampo(string rotulo, string valor = "")
        {
            Label l = new Label();
            l.Text = rotulo;
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Left;
            TextBox t = new TextBox();
            t.Text = valor;
            t.Width = 220;
            tabela.Controls.Add(l, 0, tabela.RowCount);
            tabela.Controls.Add(t, 1, tabela.RowCount++);
            return t;
        }

        public UserControl GetControl(IPainelLigacaoOwner owner)
        {
            this.owner = owner;
            return this;
        }

        public abstract string GetConStr();

        public abstract string GetDescription { get; }

        /// <summary>
        /// Informação de layer vazia do tipo da base de dados, que lista as tabelas.
        /// </summary>
        protected abstract IVSLayerInfo2 CriaLayerInfo();

        /// <summary>
        /// Liga ao servidor e passa ao dono as tabelas espaciais; uma ligação que falha mostra o
        /// erro e deixa a lista como estava.
        /// </summary>
        public void ActualizaListaLayers()
        {
            List<IVSLayerInfo2> lista;
            try
            {
                Cursor = Cursors.WaitCursor;
                IVSLayerInfo2 info = CriaLayerInfo();
                info.ConnectionString = GetConStr();
                lista = info.Listar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Mensagens.OcorreuErro + "\n" + ex.Message, GetDescription);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            owner.ActualizaListaLayers(lista ?? new List<IVSLayerInfo2>());
        }

        private void btnLigar_Click(object sender, EventArgs e)
        {
            ActualizaListaLayers();
        }
    }
}
