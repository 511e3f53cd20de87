/*
 * Edits the lookup items and SQL expression held by a ctlAtributo. Mostra binds the attribute,
 * moves its existing LookItem controls into pnlItems and shows the form modally. The plus and
 * minus buttons add an item or drop the last one. btnAplicar writes the panel's items and the text
 * back to the attribute, and the button's DialogResult of OK then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenleVan.LayerProperties
{
    public partial class frmLookups : Form
    {
        /// <summary>
        /// Set by Mostra and read by btnAplicar, so Mostra must run before the dialog is used.
        /// </summary>
        ctlAtributo atributo;
        public frmLookups()
        {
            InitializeComponent();
        }

        private void btnMais_Click(object sender, EventArgs e)
        {
            LookItem li = new LookItem();
            li.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            li.Dock = DockStyle.Top;
            li.Parent = pnlItems;
            pnlItems.Controls.Add(li);
            btnMenos.Enabled = true;
        }

        private void btnMenos_Click(object sender, EventArgs e)
        {
            // Mostra and this handler disable btnMenos once the panel is empty, keeping Count - 1
            // from reaching -1.
            pnlItems.Controls.RemoveAt(pnlItems.Controls.Count - 1);
            btnMenos.Enabled = pnlItems.Controls.Count > 0;
        }
        private void btnAplicar_Click(object sender, EventArgs e)
        {
            if (atributo.lookItemns == null)
                atributo.lookItemns = new List<LookItem>();
            atributo.lookItemns.Clear();
            atributo.sqlExpression = txtExpressaoSQL.Text;
            // The same LookItem controls are held by both the panel and the attribute's list.
            foreach (LookItem l in pnlItems.Controls)
            {
                atributo.lookItemns.Add(l);
            }
        }

        internal void Mostra(ctlAtributo ctlAtributo)
        {
            atributo = ctlAtributo;
            if (atributo.lookItemns != null)
            {
                foreach (LookItem l in atributo.lookItemns)
                {
                    l.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                    l.Dock = DockStyle.Top;
                    l.Parent = pnlItems;
                    pnlItems.Controls.Add(l);
                }
            }
            txtExpressaoSQL.Text = atributo.sqlExpression;
            btnMenos.Enabled = pnlItems.Controls.Count > 0;
            ShowDialog();
        }
    }
}
