using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Parser;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Uma linha da lista de atributos (ctlListaAtributos): o campo, a sua descrição, se é visível
    /// e editável, e o seu lookup (lookItemns e sqlExpression, editados pelo frmLookups). Grava
    /// passa tudo para o CampoInfo.
    /// </summary>
    public class ctlAtributo : UserControl
    {
        public List<LookItem> lookItemns;
        public string sqlExpression;

        private CampoInfo campo;
        private Label lblNome;
        private TextBox txtDescricao;
        private CheckBox chkVisivel;
        private CheckBox chkEditavel;
        private Button btnLookup;

        public ctlAtributo(CampoInfo campo)
        {
            this.campo = campo;
            lblNome = new Label();
            lblNome.Name = "lblNome";
            lblNome.Location = new Point(3, 6);
            lblNome.Size = new Size(110, 16);
            lblNome.Text = campo.nome;
            txtDescricao = new TextBox();
            txtDescricao.Name = "txtDescricao";
            txtDescricao.Location = new Point(116, 3);
            txtDescricao.Size = new Size(170, 20);
            txtDescricao.Text = campo.descricao;
            chkVisivel = new CheckBox();
            chkVisivel.Name = "chkVisivel";
            chkVisivel.Location = new Point(305, 3);
            chkVisivel.Size = new Size(20, 20);
            chkVisivel.Checked = campo.visivel;
            chkEditavel = new CheckBox();
            chkEditavel.Name = "chkEditavel";
            chkEditavel.Location = new Point(360, 3);
            chkEditavel.Size = new Size(20, 20);
            chkEditavel.Checked = campo.editavel;
            btnLookup = new Button();
            btnLookup.Name = "btnLookup";
            btnLookup.Location = new Point(405, 2);
            btnLookup.Size = new Size(70, 22);
            btnLookup.Text = "Lookup...";
            btnLookup.Click += new EventHandler(btnLookup_Click);
            Controls.Add(lblNome);
            Controls.Add(txtDescricao);
            Controls.Add(chkVisivel);
            Controls.Add(chkEditavel);
            Controls.Add(btnLookup);
            Size = new Size(480, 26);

            // Os valores vindos do SQL não entram na lista: voltam a ser lidos da sqlExpression.
            lookItemns = new List<LookItem>();
            sqlExpression = "";
            if (campo.lookup != null)
            {
                foreach (CampoLookupData d in campo.lookup.items)
                {
                    if (!d.OrigemSQL)
                        lookItemns.Add(new LookItem(d.Chave, d.Texto));
                }
                sqlExpression = campo.lookup.LookSQL;
            }
        }

        public CampoInfo Campo
        {
            get { return campo; }
        }

        private void btnLookup_Click(object sender, EventArgs e)
        {
            // O frmLookups não é libertado: os LookItem da lista são os controlos do seu painel.
            new frmLookups().Mostra(this);
        }

        /// <summary>
        /// Escreve a descrição, a visibilidade, a edição e o lookup no campo. Sem valores nem SQL o
        /// campo fica sem lookup.
        /// </summary>
        public void Grava()
        {
            campo.descricao = txtDescricao.Text;
            campo.visivel = chkVisivel.Checked;
            campo.editavel = chkEditavel.Checked;
            if (lookItemns.Count > 0 || !string.IsNullOrEmpty(sqlExpression))
            {
                CampoLookupInfo lookup = new CampoLookupInfo();
                lookup.LookSQL = sqlExpression ?? "";
                foreach (LookItem l in lookItemns)
                    lookup.addItem(l.Chave, l.Texto, false);
                campo.lookup = lookup;
                // O formulário de edição só mostra os valores de um lookup quando o campo é uma
                // lista.
                campo.tipoShow = 3;
            }
            else if (campo.lookup != null)
            {
                campo.lookup = null;
                if (campo.tipoShow == 3)
                    campo.tipoShow = 1;
            }
        }
    }
}
