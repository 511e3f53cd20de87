using System;
using System.Data;
using System.Windows.Forms;
using SharpMap.Data;
using RenleVan.Core.Layers;
using RenleVan.Core;
using RenleVan.Edicao;
using System.Xml.Serialization;
using SharpMap.Layers;

namespace RenleVan.UI
{
    public partial class FrmColar : Form
    {
        private ApplicationUI app;

        MotorEdicao me;
       
        public FrmColar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the clipboard item.
        /// </summary>
        /// <param name="T">The T.</param>
        protected static ListaSeleccaoClipboard GetFromClipboard(Type T)
        {
            ListaSeleccaoClipboard result = null;
            IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
            System.Windows.Forms.DataFormats.Format format = System.Windows.Forms.DataFormats.GetFormat(T.FullName);
            string formatName = T.FullName;

            // The data is looked up by the type's full name, and the "as" cast gives null for any
            // other payload (or an empty clipboard, which Mono gives as null), so callers treat a
            // null result as "nothing to paste".
            if (data != null && data.GetDataPresent(formatName))
            {
                object o = data.GetData(formatName);
                result = o as ListaSeleccaoClipboard;
            }
            return result;
        }

        internal void Mostra(ApplicationUI app)
        {
            this.app = app;

            this.me = (app.mapaActivo as FrmMapa).mEdicao;

            ListaSeleccaoClipboard lst = GetFromClipboard(typeof(ListaSeleccaoClipboard));

            // Update writes into the first selected row only, so it is offered only when the
            // clipboard holds exactly one item.
            rbActualizar.Enabled = (lst != null) && (lst.items.Length == 1);
            rbNovo.Enabled = (lst != null) && (lst.items.Length > 0);

            // OK also needs an active editor with an edit layer, because every paste writes
            // through that layer's data source.
            btnOK.Enabled = (lst != null) && (lst.items.Length > 0) && (me != null) && (me.LayerEdicao != null);

            // With nothing on the clipboard the dialog is never shown; only the message appears.
            if (lst == null)
            {
                MessageBox.Show(Mensagens.NaoExistemDadosNoClipboardParaColar, Mensagens.Colar,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            ShowDialog();
        }

        /// <summary>
        /// Insert or update geometry and slected attributes to layer. If update is true one record is expected
        /// on clipboard.
        /// </summary>
        /// <param name="lst">clipboard copied data</param>
        /// <param name="update">true to update</param>
        /// <param name="geom">copies geometry, else copies attribures only</param>
        /// <param name="atribs">copies atributes too</param>
        private void InsertOrUpdate(ListaSeleccaoClipboard lst, bool update, bool geom, bool atribs)
        {
            try
            {
                foreach (FeatureCacheItem fciLST in lst.items)
                {
                    // The scratch row comes from the selection table, so its columns follow the
                    // edit layer's schema.
                    FeatureDataRow nfRow = me.LayerEdicao.Seleccao.DataTable.NewRow();
                    // verificar se a geometria do clip procede da mesma famila que a selecção 
                    if (!UtilsGeo.GeometriaCompativelOGR(me.LayerEdicao.DataSourceVS.TipoGeometria, lst.tipoDados))
                    {
                        MessageBox.Show(Mensagens.NaoEPossivelCopiarOsDadosGeometriasNaoCompativeis,
                            Mensagens.Colar, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return;
                    }
                    nfRow.OID = fciLST.OID;
                    nfRow.Geometry = fciLST.Geometry;
                    FeatureDataRow oldRow = null;

                    if (update)
                    {
                        // verificar se a selecção contém algum registo
                        if (me.LayerEdicao.Seleccao.DataTable.Count == 0)
                        {
                            MessageBox.Show(Mensagens.NaoEPossivelCopiarOsDadosGeometriasNaoCompativeis,
                                Mensagens.Actualizar,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            MessageBox.Show(Mensagens.NecessarioRegistoSeleccionado);
                            return;
                        }


                        // Basta agora recuperar a primeira linha a partir da selecção.
                        oldRow = me.LayerEdicao.Seleccao.DataTable[0];
                    }
                    else
                    {
                        // No caso de ser para inserir criar uma nova linha a partir da ref da selecção
                        oldRow = me.LayerEdicao.Seleccao.DataTable.NewRow();
                    }
                    // The copy starts from the row's own values, so the fields not copied (the
                    // primary key among them) keep them.
                    nfRow.ItemArray = oldRow.ItemArray;

                    // copiar atributos do registo da clipboard
                    if (atribs)
                    {
                        // Field names and item values are parallel arrays: campos[p] names the
                        // value at ItemArray[p]. Fields the layer lacks are skipped, and the
                        // primary key field is never overwritten.
                        for (int p = 0; p < lst.campos.Length; p++)
                        {
                            string nomeCampo = lst.campos[p];
                            foreach (DataColumn dc in nfRow.Table.Columns)
                                if (nomeCampo.Equals(dc.ColumnName))
                                    if (me.LayerEdicao.ti.campoPK == null || !me.LayerEdicao.ti.campoPK.nome.Equals(nomeCampo))
                                        nfRow[nomeCampo] = fciLST.ItemArray[p];

                        }
                    }

                    // copiar atributos para o registo existente.
                    if (atribs)
                        oldRow.ItemArray = nfRow.ItemArray;

                    // Copiar geometria da clipboard
                    if (geom)
                    {
                        if (update)
                            // gravar actualização na fonte de dados
                            me._DSEdicao.Update(oldRow.OID, nfRow.Geometry, oldRow.ItemArray);
                        else
                            me._DSEdicao.Insert(nfRow.Geometry, oldRow.ItemArray);
                    }
                    else
                    {
                        // Without geometry the row keeps the geometry it already has, and only its
                        // attributes are written.
                        if (update)
                            // gravar actualização na fonte de dados
                            me._DSEdicao.Update(oldRow.OID, oldRow.Geometry, oldRow.ItemArray);
                        else
                            me._DSEdicao.Insert(oldRow.Geometry, oldRow.ItemArray);
                    }

                }
                // The layer is refreshed once, after all items have been written.
                me.mapBox.Refresh(me.LayerEdicao);
                MessageBox.Show(Mensagens.Concluido, Mensagens.Colar, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception)
            {
                MessageBox.Show(Mensagens.ErroAoColarRegisto);
            }
        }

        private void Colar(ListaSeleccaoClipboard lst)
        {
            if (rbActualizar.Checked)
            {
                // The else branches mean attributes only, the third choice in the group.
                if (rbGeometriaAtributos.Checked)
                    ActualizaTudo(lst);
                else if (rbGeometria.Checked)
                    ActualizaGeometria(lst);
                else
                    ActualizaAtributos(lst);
            }
            else
            {
                if (rbGeometriaAtributos.Checked)
                    InsereTudo(lst);
                else if (rbGeometria.Checked)
                    InsereGeometria(lst);
                else
                    InsereAtributos(lst);
            }
        }

        private void InsereAtributos(ListaSeleccaoClipboard lst)
        {
            InsertOrUpdate(lst, false, false, true);
        }

        private void InsereGeometria(ListaSeleccaoClipboard lst)
        {
            InsertOrUpdate(lst, false, true, false);
        }

        private void InsereTudo(ListaSeleccaoClipboard lst)
        {
            InsertOrUpdate(lst, false, true, true);
        }


        private void ActualizaAtributos(ListaSeleccaoClipboard lst)
        {
            InsertOrUpdate(lst, true, false, true);
        }

        private void ActualizaGeometria(ListaSeleccaoClipboard lst)
        {
            InsertOrUpdate(lst, true, true, false);
        }

        private void ActualizaTudo(ListaSeleccaoClipboard lst)
        {
            InsertOrUpdate(lst, true, true, true);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The clipboard is read again when OK is clicked, so the paste uses its current
            // contents rather than what Mostra saw.
            ListaSeleccaoClipboard lst = GetFromClipboard(typeof(ListaSeleccaoClipboard));
            Colar(lst);
        }

        private void rbNovo_CheckedChanged(object sender, EventArgs e)
        {
            // The attributes-only choice is not offered for new records. If it was selected when
            // switching to new, the choice moves to geometry plus attributes.
            rbAtributos.Enabled = !rbNovo.Checked;
            if (rbAtributos.Checked && !rbAtributos.Enabled)
                rbGeometriaAtributos.Checked = rbNovo.Checked;
        }
    }
}
