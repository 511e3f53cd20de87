/*
 * Shows the active map's vector layers in a dialog and lets the user choose which ones editing
 * snaps to. Mostra fills the form's private layers list and the checked list box in the same loop,
 * so entry i of one always matches item i of the other. After OK, the ticks are written back into
 * each layer's UsadaParaSnap flag; Cancel leaves every flag as it was. Layers that are not
 * IVSVectorLayer are never listed and never touched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;

namespace RenleVan.Edicao
{
    /// <summary>
    /// The editing settings of a map: the vector layers whose vertices the editing snaps to
    /// (UsadaParaSnap), besides the layer being edited. They are read when editing starts.
    /// </summary>
    public class FrmEdicaoProps : Form
    {
        private Label lblLayers;
        private CheckedListBox lstLayers;
        private Button btnOK;
        private Button btnCancelar;
        /// <summary>
        /// Kept in step with lstLayers: the item at index i in the list box belongs to layers[i].
        /// Nothing may reorder either one alone.
        /// </summary>
        private List<IVSVectorLayer> layers = new List<IVSVectorLayer>();

        public FrmEdicaoProps()
        {
            lblLayers = new Label();
            lblLayers.Text = "Layers a que a edição se ajusta (snap):";
            lblLayers.Location = new System.Drawing.Point(8, 8);
            lblLayers.Size = new System.Drawing.Size(284, 18);
            lstLayers = new CheckedListBox();
            lstLayers.CheckOnClick = true;
            lstLayers.Location = new System.Drawing.Point(8, 30);
            lstLayers.Size = new System.Drawing.Size(284, 160);
            lstLayers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(136, 198);
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancelar = new Button();
            btnCancelar.Text = "Cancelar";
            btnCancelar.DialogResult = DialogResult.Cancel;
            btnCancelar.Location = new System.Drawing.Point(217, 198);
            btnCancelar.Size = new System.Drawing.Size(75, 23);
            btnCancelar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Text = "Configurar edição";
            ClientSize = new System.Drawing.Size(300, 230);
            Controls.Add(lblLayers);
            Controls.Add(lstLayers);
            Controls.Add(btnOK);
            Controls.Add(btnCancelar);
            AcceptButton = btnOK;
            CancelButton = btnCancelar;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Lists the map's vector layers, checked when used for snapping, and on OK keeps the
        /// ticks.
        /// </summary>
        public static void Mostra(IFrmMapa mapa)
        {
            // The using block disposes the dialog once the ticks have been read back, whichever
            // button closed it.
            using (FrmEdicaoProps f = new FrmEdicaoProps())
            {
                foreach (CtlLayerTOC item in mapa.TOC.lstLayers)
                {
                    // A raster or other non-vector layer gives null here and is skipped, so it
                    // never gets a row or a snap flag.
                    IVSVectorLayer lyr = item.Vslyr as IVSVectorLayer;
                    if (lyr != null)
                    {
                        f.layers.Add(lyr);
                        // The second argument sets the initial tick, so the box opens showing the
                        // layer's current UsadaParaSnap value.
                        f.lstLayers.Items.Add(lyr.LayerName, lyr.UsadaParaSnap);
                    }
                }
                if (f.ShowDialog() == DialogResult.OK)
                {
                    for (int i = 0; i < f.layers.Count; i++)
                    {
                        // The loop reads ticks by index and depends on the parallel order built
                        // above. For example, a second layer that was unticked and is now ticked
                        // gets UsadaParaSnap = true.
                        f.layers[i].UsadaParaSnap = f.lstLayers.GetItemChecked(i);
                    }
                }
            }
        }
    }
}
