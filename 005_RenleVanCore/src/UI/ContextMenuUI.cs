using System;
using System.ComponentModel;
using System.Windows.Forms;
using RenleVan.Base;

namespace RenleVan.Core.UI
{
    /// <summary>
    /// Menu de contexto feito de comandos: cada comando é um item com o seu ContextCaption e
    /// imagem, e o clique corre o OnClick. Os comandos são criados (OnCreate) com a aplicação
    /// deste menu. Estado e textos são refrescados sempre que o menu abre.
    /// </summary>
    public class ContextMenuUI
    {
        private IApplicationUI app;
        private ContextMenuStrip menu;

        public ContextMenuUI(IApplicationUI app)
        {
            this.app = app;
            menu = new ContextMenuStrip();
            menu.Opening += new CancelEventHandler(menu_Opening);
        }

        /// <summary>
        /// Acrescenta o comando no fim do menu.
        /// </summary>
        public void Add(ICommand cmd)
        {
            if (cmd == null)
                return;
            cmd.OnCreate(app);
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Tag = cmd;
            item.Click += new EventHandler(item_Click);
            ActualizaItem(item, cmd);
            menu.Items.Add(item);
        }

        /// <summary>
        /// Devolve sempre o mesmo menu, com um item por comando pela ordem em que foram
        /// acrescentados.
        /// </summary>
        public ContextMenuStrip getContextMenu()
        {
            return menu;
        }

        private void ActualizaItem(ToolStripMenuItem item, ICommand cmd)
        {
            try
            {
                item.Text = cmd.ContextCaption;
                item.Image = cmd.Bitmap;
                item.ToolTipText = cmd.Tooltip;
                item.Enabled = cmd.Enabled;
                item.Visible = cmd.Visivel;
                item.Checked = cmd.Checked;
            }
            catch (Exception)
            {
                // Um comando que não consegue avaliar o seu estado fica desactivado.
                item.Enabled = false;
            }
        }

        private void menu_Opening(object sender, CancelEventArgs e)
        {
            foreach (ToolStripItem ti in menu.Items)
            {
                ToolStripMenuItem item = ti as ToolStripMenuItem;
                if (item != null && item.Tag is ICommand)
                    ActualizaItem(item, item.Tag as ICommand);
            }
        }

        private void item_Click(object sender, EventArgs e)
        {
            ICommand cmd = (sender as ToolStripItem).Tag as ICommand;
            try
            {
                cmd.OnClick();
                if (app != null)
                    app.ActualizaEstadoInterface();
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }
    }
}
