using System;
using System.Windows.Forms;
using RenleVan.Core.UI;

namespace RenleVan
{
    /// <summary>
    /// Configuração da interface: os comandos da aplicação por categoria do ribbon, cada um com a
    /// caixa que o mostra ou esconde (ICommand.Visivel). A alteração é aplicada logo.
    /// </summary>
    public class FrmConfigUI : Form
    {
        private TreeView tvComandos;
        private bool aCarregar;

        public FrmConfigUI()
        {
            tvComandos = new TreeView();
            tvComandos.CheckBoxes = true;
            tvComandos.Dock = DockStyle.Fill;
            tvComandos.AfterCheck += new TreeViewEventHandler(tvComandos_AfterCheck);
            Controls.Add(tvComandos);
        }

        public void Mostra(ApplicationUI app)
        {
            aCarregar = true;
            tvComandos.Nodes.Clear();
            foreach (ICommand c in app.allCommands)
            {
                string categoria = string.IsNullOrEmpty(c.Category) ? "Geral" : c.Category;
                TreeNode cat = tvComandos.Nodes[categoria];
                if (cat == null)
                    cat = tvComandos.Nodes.Add(categoria, categoria);
                TreeNode n = cat.Nodes.Add(c.Name, c.Caption);
                n.Tag = c;
                n.Checked = c.Visivel;
                // A category is checked while one of its commands is shown.
                cat.Checked |= c.Visivel;
            }
            tvComandos.ExpandAll();
            aCarregar = false;
        }

        private void tvComandos_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (aCarregar)
                return;
            ICommand c = e.Node.Tag as ICommand;
            if (c == null)
            {
                // The box of a category shows or hides all of its commands.
                foreach (TreeNode n in e.Node.Nodes)
                    n.Checked = e.Node.Checked;
                return;
            }
            c.Visivel = e.Node.Checked;
            if (c.AssociatedComponent is RibbonItem)
                (c.AssociatedComponent as RibbonItem).ToolStripItem.Visible = c.Visivel;
        }
    }
}
