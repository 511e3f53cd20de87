/*
 * Builds an editing form for one feature row. For each field of the layer's table description that
 * is visible, editable and present among the row's columns, it adds a label and an input control
 * chosen by the field's display type, and keeps that control in the field's Tag. Gravar later
 * walks the same fields, reads each Tag back and writes the values into the row. The save button
 * then hands the row to the layer's editable data source and hides the hosting form. DoEdit must
 * run first, because it sets the layer, row and update flag that the other methods share.
 */
using System;
using System.Data;
using System.Windows.Forms;
using SharpMap.Data;
using SharpMap.Layers;


namespace RenleVan.Edicao
{
    public partial class CtlEditarAtributos : UserControl
    {
        RenleVan.Core.Layers.IVSVectorLayer vslyr = null;
        FeatureDataRow row = null;
        /// <summary>
        /// When false, saving changes only the in-memory row, and storing it is left to the caller.
        /// </summary>
        bool fazUpdate = true;

        public CtlEditarAtributos()
        {
            InitializeComponent();
        }

        public void DoEdit(RenleVan.Core.Layers.IVSVectorLayer vslyr, FeatureDataRow row)
        {
            DoEdit(vslyr, row, true);
        }

        /// <summary>
        /// The previous controls are removed before the checks, so a null layer or row, or a data
        /// source that is not editable, leaves an empty panel.
        /// </summary>
        public void DoEdit(RenleVan.Core.Layers.IVSVectorLayer vslyr, FeatureDataRow row, bool fazUpdate)
        {
            //limpar controlos criados anterionmente            
            pnlControls.Controls.Clear();

            if ((vslyr == null) || (row == null) || (!(vslyr.DataSourceVS is RenleVan.Core.Layers.IVSEditavel)))
                return;

            this.vslyr = vslyr;
            this.row = row;
            this.fazUpdate = fazUpdate;
            // Layout grows downwards. Each field takes a row 25 pixels below the last, starting at
            // 10, with labels at x 4 and inputs at x 110; zoom scales these sizes.
            int zoom = 1;
            int top = 10;
            this.Text = Mensagens.EditarRegisto+" " + vslyr.LayerName + " - " + row.OID;
            // The panel is shown again only after every control is built; if building throws, it
            // stays hidden.
            pnlControls.Visible = false;

            try
            {
                foreach (Parser.CampoInfo campo in vslyr.ti.campos)
                {
                   if ((campo.visivel) && (campo.editavel) && (row.Table.Columns.IndexOf(campo.nome) >=0))
                    {
                        //criar label
                        Label l = new Label();
                        l.Height = 20 * zoom;
                        l.Text = campo.descricao;
                        l.Left = 4 * zoom;
                        l.Top = top;
                        l.Parent = pnlControls;
                        Control c = null;
                        // A date field gets a picker unless its display type is 0, in which case
                        // the read-only label branch below handles it.
                        if ((campo.tipoDados ==  Parser.CampoInfo.TIPO_DATA) && (campo.tipoShow != 0))
                        {
                               //datetimepicker
                            DateTimePicker control = new DateTimePicker();
                            control.Format = DateTimePickerFormat.Custom;
                            control.CustomFormat = "d-M-yyyy HH:mm";
                            c = control;
                            // A null date leaves the picker unticked, and Gravar writes only a
                            // ticked picker's value.
                            if (!row.IsNull(campo.nome))
                            {
                                control.Value = (DateTime)row[campo.nome];
                            }
                            else
                            {
                                control.ShowCheckBox = true;
                                control.Checked = false;
                            }
                        }
                        else if (campo.tipoShow == 1)
                        {
                            //text box                            
                            TextBox control = new TextBox();
                            control.Text = row[campo.nome].ToString();
                            c = control;
                        }
                        else if (campo.tipoShow == 0) //readonly
                        {
                            // Gravar never reads labels back, so these fields are shown but not
                            // saved.
                            Label control = new Label();
                            control.Height = 20 * zoom;
                            control.Text = row[campo.nome].ToString();
                            c = control;
                        }
                        else if ((campo.tipoShow == 3) || (campo.tipoShow == 2))
                        {
                            ComboBox control = new ComboBox();
                            control.DropDownStyle = ComboBoxStyle.DropDownList;
                            if (campo.temLookup())
                            {
                                foreach (Parser.CampoLookupData opcao in campo.lookup.items)
                                {
                                    control.Items.Add(opcao);
                                    // The stored value's string form is compared with each lookup
                                    // key. A later match overrides an earlier one, and no match
                                    // leaves nothing selected, which makes Gravar leave the field
                                    // unchanged.
                                    if (opcao.Chave == row[campo.nome].ToString())
                                    {
                                        control.SelectedItem = opcao;
                                    }
                                }

                            }
                            c = control;
                        }
                        // Gravar finds the input for a field only through this Tag, and a later
                        // DoEdit on the same field definitions replaces it.
                        campo.Tag = c;
                        c.Left = 110 * zoom;
                        c.Top = top;
                        c.Width = 200;
                        c.Anchor |= AnchorStyles.Right;
                        top += 25 * zoom;
                        c.Parent = pnlControls;
                        // The size follows the last input. With three fields the last top is 60,
                        // so the height is 60 plus the input's height plus 60, and the width is
                        // 110 + 200 + 10 = 320.
                        this.Height = c.Top + c.Height + 60;
                        this.Width = c.Right + 10;
                        
                    }
                }
                pnlControls.Visible = true;
                // A hosting form that is not yet visible is opened modally, so DoEdit returns only
                // after that form closes.
                if (!this.ParentForm.Visible)
                {
                    this.ParentForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                RenleVan.Base.FrmException.Show(Mensagens.ErroEditar, ex);
            }
        }

        /// <summary>
        /// Returns true when the edit must stay open, either after an error or when DoEdit never
        /// set up an editable layer and row. False means every value was written to the row.
        /// </summary>
        private bool Gravar()
        {
            if ((vslyr == null) || (row == null) || (!(vslyr.DataSourceVS is RenleVan.Core.Layers.IVSEditavel)))
                return true;

            Parser.CampoInfo campoActual = null; //manter o campo actual para devolver o campo browsable em caso de erro
            bool MostrarProperties = false;
            try
            {
                try
                {
                    foreach (Parser.CampoInfo campo in vslyr.ti.campos)
                    {
                        campoActual = campo;
                        try
                        {
                            if ((campo.visivel) && (campo.editavel) && (row.Table.Columns.IndexOf(campo.nome) >= 0))
                            {
                                //encontrar coluna por nome
                                DataColumn col = row.Table.Columns[campo.nome];
                                if (col == null)
                                {
                                    throw new Exception(
                                        String.Format(
                                        Mensagens.ColunaNaoExiste,
                                        campo.descricao,
                                        campo.ti.nome,
                                        campo.nome,
                                        vslyr.LayerName)
                                        ); //nao deve acontecer
                                }
                                // A null string and DateTime.MinValue both mean nothing to write.
                                // An empty text box, a combo with no selection or an unticked
                                // picker therefore leaves the row's current value as it is.
                                string valorCampo = null;
                                DateTime dtValue = DateTime.MinValue;
                                if (campo.Tag is TextBox)
                                {
                                    valorCampo = ((TextBox)campo.Tag).Text;
                                }
                                else if (campo.Tag is ComboBox)
                                {
                                    //obter chave
                                    ComboBox cbTmp = (ComboBox)campo.Tag;
                                    Parser.CampoLookupData opcao = (Parser.CampoLookupData)cbTmp.SelectedItem;
                                    if (opcao != null)
                                    {
                                        valorCampo = opcao.Chave;
                                    }
                                }
                                else if (campo.Tag is DateTimePicker && ((DateTimePicker)campo.Tag).Checked)
                                {
                                    dtValue = ((DateTimePicker)campo.Tag).Value;
                                }
                                if (valorCampo != null)
                                {
                                    if (valorCampo != "")
                                    {
                                        // The row converts the text to the column's type; a
                                        // conversion failure is caught below.
                                        row[col] = valorCampo;
                                    }                                    
                                }
                                else if (dtValue != DateTime.MinValue)
                                {
                                    row[col] = dtValue;
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            //sera que existe o tag
                            //se tiver tag
                            if (campo.Tag is Control)
                            {
                                ((Control)campo.Tag).Focus();
                            }
                            // Processing stops at the first bad field, but fields written before
                            // it keep their new values in the row. The rethrown exception reaches
                            // the general handler, which reports it and returns true.
                            throw new Exception(Mensagens.ValorInvalidoCampo + " " + campo.descricao + " - " + ex.Message);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    MessageBox.Show(Mensagens.FormatoDadosInvalidoNoCampo + " " + campoActual.descricao);
                    ((Control)campoActual.Tag).Focus();
                    MostrarProperties = true;
                }
            }
            catch (Exception ex)
            {
                RenleVan.Base.FrmException.Show(Mensagens.ErroGravar, ex);
                MostrarProperties = true;
            }
            return MostrarProperties;

        }

        private void btnGravar_Click(object sender, EventArgs e)
        {
            try
            {                
                // True means stay open with nothing stored.
                if (Gravar())
                {
                    return;
                }
                RenleVan.Core.Layers.IVSEditavel ivs = (vslyr.DataSourceVS as RenleVan.Core.Layers.IVSEditavel);
                // The whole row, geometry included, is passed to the data source under its OID. A
                // failed update shows the source's message, but the form is still hidden below.
                if ((fazUpdate) && (!(ivs.Update(row.OID, row.Geometry, row.ItemArray))))
                {
                    MessageBox.Show(ivs.MensagemErro);
                }
                // Only a form that directly contains this control is hidden.
                if (Parent is Form)
                {
                    Parent.Visible = false;
                }
            }
            catch (Exception ex)
            {
                RenleVan.Base.FrmException.Show(Mensagens.ErroGravar, ex);
            }
        }
    }
}
