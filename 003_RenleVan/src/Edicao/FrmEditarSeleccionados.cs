/*
 * Lists the rows selected in a MotorEdicao so that one can be picked and edited. Mostra must be
 * called first: it fills the list and keeps the engine. Each pick narrows the engine's selection
 * to that row, redraws the map, and loads the feature into the geometry and attribute editors.
 */
using System;
using System.Windows.Forms;
using SharpMap.Data;
using RenleVan.Core.Layers;

namespace RenleVan.Edicao
{
    public partial class FrmEditarSeleccionados : Form
    {
        /// <summary>
        /// Construtor
        /// </summary>
        public FrmEditarSeleccionados()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list entry keeps the selected row and shows the layer's description of the stored
        /// feature with the same OID.
        /// </summary>
        private class lstItem
        {
            internal FeatureDataRow row;
            private string desc;

            public lstItem(FeatureDataRow row, IVSVectorLayer vslyr)
            {
                this.row = row;
                FeatureDataRow wRow = vslyr.DataSourceVS.GetFeature(row.OID);
                desc = vslyr.GetRowDescription(wRow);
            }

            public override string ToString()
            {
                return desc;
            }
        }

        MotorEdicao me;

        /// <summary>
        /// Pede para mostrar
        /// </summary>
         internal void Mostra(MotorEdicao me)
         {
             this.me = me ;

             foreach (FeatureDataRow r in me.Selecionados)
             {
                 lstFeatures.Items.Add(new lstItem(r, me.LayerEdicao));
             }

             // Setting the index raises SelectedIndexChanged, so the editors open on the first row
             // at once.
             if (lstFeatures.Items.Count > 0)
                 lstFeatures.SelectedIndex = 0;
         }

         private void lstFeatures_SelectedIndexChanged(object sender, EventArgs e)
         {
             if (lstFeatures.SelectedIndex > -1 && me != null)
             {
                 me.Selecionados.Clear();
                 me.Selecionados.Add((lstFeatures.SelectedItem as lstItem).row);
                 me.mapBox.Invalidate();

                 // The editors get the feature fetched again by OID, not the selected row object.
                 FeatureDataRow lRow = me._LayerEdicao.DataSourceVS.GetFeature((lstFeatures.SelectedItem as lstItem).row.OID);
                 ctlEditarGeometria1.DoEdit(me.LayerEdicao, lRow);
                 ctlEditarAtributos1.DoEdit(me.LayerEdicao, lRow);
             }
         }
    }
}
