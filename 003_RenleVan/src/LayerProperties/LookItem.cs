/*
 * Represents one key/description row of a lookup as two side-by-side text boxes. The properties
 * read and write the boxes directly, so no other copy of the values exists.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Uma linha de um lookup (frmLookups): o valor guardado no campo (Chave) e a descrição
    /// mostrada ao utilizador (Texto).
    /// </summary>
    public class LookItem : UserControl
    {
        private TextBox txtChave;
        private TextBox txtTexto;

        public LookItem()
        {
            txtChave = new TextBox();
            txtChave.Location = new Point(2, 2);
            txtChave.Size = new Size(100, 20);
            txtTexto = new TextBox();
            txtTexto.Location = new Point(106, 2);
            txtTexto.Size = new Size(222, 20);
            // Only the description box stretches when the row is widened. The key box keeps its
            // 100 px width.
            txtTexto.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(txtChave);
            Controls.Add(txtTexto);
            // Each row is 25 px high, which is the step a parent needs when stacking rows.
            Size = new Size(330, 25);
        }

        public LookItem(string chave, string texto)
            : this()
        {
            // Assigning through the properties puts the values straight into the text boxes that
            // the parameterless constructor created.
            Chave = chave;
            Texto = texto;
        }

        public string Chave
        {
            get { return txtChave.Text; }
            set { txtChave.Text = value; }
        }

        public string Texto
        {
            get { return txtTexto.Text; }
            set { txtTexto.Text = value; }
        }
    }
}
