/*
 * Modal picker for the saved queries of the active map's active layer, found in app.Queries by the
 * layer's name. After the dialog closes, Mostra returns the selected query unless the close button
 * was used. Delete removes the query from both the list and the application's store.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenleVan.Base;
using RenleVan.Core;

namespace RenleVan
{
    partial class FrmQueryCarrega : Form
    {
        IApplicationUI app;
        /// <summary>
        /// Set only by the close button, so that Mostra returns null.
        /// </summary>
        bool fecha = false;
        
        public FrmQueryCarrega()
        {
            InitializeComponent();
        }

        public RenleVan.Core.Query Mostra(IApplicationUI app)
        {
            RenleVan.Core.Query retorno = null;
            this.app = app;
            ShowDialog();
            if (lstQuerys.SelectedItem != null && !fecha)
                retorno =(lstQuerys.SelectedItem as RenleVan.Core.Query);

            Close();
            return retorno;
        }

        private void FrmQueryCarrega_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing active map or layer throws here and is reported through FrmException;
                // a layer with no entry leaves the list empty.
                if (app.Queries.ContainsKey(app.mapaActivo.TOC.LayerActivo.Vslyr.LayerName))
                    foreach (RenleVan.Core.Query q in app.Queries[app.mapaActivo.TOC.LayerActivo.Vslyr.LayerName])
                    {
                        lstQuerys.Items.Add(q);
                    }
                // The first query is preselected so that load works without a click.
                if (lstQuerys.Items.Count > 0)
                    lstQuerys.SelectedIndex = 0;
             }
             catch (Exception ex) { FrmException.Show(Mensagens.NaoFoiPossivelCarregarPesquisa, ex); }
         }

        private void btnCarregar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnApagar_Click(object sender, EventArgs e)
        {
            if (lstQuerys.SelectedIndex != -1)
            {
                app.Queries[app.mapaActivo.TOC.LayerActivo.Vslyr.LayerName].Remove(lstQuerys.SelectedItem as RenleVan.Core.Query);
                lstQuerys.Items.Remove(lstQuerys.SelectedItem);
            }
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            fecha = true;
            Close();
        }


    }
}
