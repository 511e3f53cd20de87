using System.Windows.Forms;
using SharpMap.Data;
using RenleVan.Core.Layers;

namespace RenleVan.Edicao
{
    /// <summary>
    /// The window of CtlEditarAtributos, for one feature's attributes: the control fills in its
    /// fields and shows this form modally, and its Gravar button closes it.
    /// </summary>
    public class FrmEditar : Form
    {
        private CtlEditarAtributos ctlEditarAtributos1;

        public FrmEditar()
        {
            ctlEditarAtributos1 = new CtlEditarAtributos();
            ctlEditarAtributos1.Location = new System.Drawing.Point(0, 0);
            // The control sizes itself to its fields and names the feature; the form follows it.
            ctlEditarAtributos1.SizeChanged += delegate { ClientSize = ctlEditarAtributos1.Size; };
            ctlEditarAtributos1.TextChanged += delegate { Text = ctlEditarAtributos1.Text; };
            Controls.Add(ctlEditarAtributos1);
            ClientSize = ctlEditarAtributos1.Size;
            Text = Mensagens.EditarRegisto;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Gravar hides the form to end ShowDialog; it is closed as well, since under Mono a hidden
        /// dialog leaves the program's other windows disabled.
        /// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible && Modal)
                Close();
        }

        /// <summary>
        /// Edits the row's attributes in a modal window; with fazUpdate the row is also written
        /// to the layer's data source.
        /// </summary>
        public void DoEdit(IVSVectorLayer vslyr, FeatureDataRow row, bool fazUpdate)
        {
            ctlEditarAtributos1.DoEdit(vslyr, row, fazUpdate);
        }
    }
}
