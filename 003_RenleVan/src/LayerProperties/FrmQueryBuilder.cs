/*
 * Builds the text of a query filter for a vector layer in a Windows Forms dialog by appending
 * bracketed field names, operator tokens and distinct field values to a text box. Mostra opens the
 * form modally to edit a query and returns the final text, while Seleciona opens it modelessly so
 * the apply button runs the text as a selection on the layer. One of these two entry points must
 * run before any button handler, since they store the layer and application in fields that the
 * handlers read. Queries can also be saved by name into the application's per-layer query lists,
 * loaded back, or written to and read from files.
 */
namespace RenleVan.LayerProperties
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;
    using SharpMap.Data;
    using RenleVan.Base;
    using RenleVan.Core;
    using Core.Layers;

    public class FrmQueryBuilder : Form
    {
        /// <summary>
        /// Both stay null until Mostra or Seleciona assigns them, and the handlers that use them
        /// assume one of those calls has happened.
        /// </summary>
        private IApplicationUI app;
        private IVSVectorLayer lyr;
        private System.ComponentModel.IContainer components;
        private ListBox lstCampos;
        private Button btnIgual;
        private Button btnDiferente;
        private Button btnLike;
        private Button btnMaior;
        private Button btnMaiorIgual;
        private Button btnAnd;
        private Button btnMenor;
        private Button btnMenorIgual;
        private Button btnOr;
        private Button btnPercentagem;
        private Button btnUnderscore;
        private Button btnParenteses;
        private Button btnNot;
        private Button btnIs;
        private Label lblQuerySQL;
        private Button btnLimpar;
        private Button btnGravar;
        private ListBox lstValoresUnicos;
        private Button btnValoresUnicos;
        private TextBox txtSqlQuery;
        private Button btnAplicar;
        private NumericUpDown nValsPesq;
        private Label lblValoresPesq;
        private Label label1;
        private Button btnExportar;
        private Button btnImportar;
        /// <summary>
        /// Decides what btnAplicar_Click does: Constroi only closes the form, while Executa runs
        /// the selection on the layer.
        /// </summary>
        private ModoQueryBuilder modo;
        private Button btnCarregar;
        private Label labelAccao;
        private ComboBox comboBoxAccao;

        public FrmQueryBuilder()
        {
            InitializeComponent();

            // Gives the action combo a valid index before its value is cast in btnAplicar_Click.
            comboBoxAccao.SelectedIndex = 0;
        }

        /// <summary>
        /// Every operator button wired in InitializeComponent shares this handler, so the caption
        /// of the clicked button, after a space, is the token inserted into the query.
        /// </summary>
        private void btnIs_Click(object sender, EventArgs e)
        {
            txtSqlQuery.Text += " " + ((Button)sender).Text;
        }

        /// <summary>
        /// Returns whatever the text box holds once the dialog closes, however it was closed.
        /// Returns "" without showing the form when the data source is not an IVSProvider.
        /// </summary>
        internal string Mostra(string query, IVSVectorLayer lyr, IApplicationUI app)
        {
            modo = ModoQueryBuilder.Constroi;
            // Disables the action combo because in Constroi mode the apply button never reads it.
            labelAccao.Enabled = comboBoxAccao.Enabled = false;
            this.app = app;
            this.lyr = lyr;
            txtSqlQuery.Text = query;

            if (lyr.DataSource is IVSProvider)
            {
                // Adds the CampoInfo objects themselves, not their names, because
                // lstCampos_DoubleClick and btnValoresUnicos_Click cast SelectedItem back to
                // CampoInfo to read nome. Items are added without clearing the list first.
                foreach(Parser.CampoInfo c in lyr.ti.campos)
                {
                    lstCampos.Items.Add(c);
                }
            }
            else
            {
                MessageBox.Show(String.Format(Mensagens.NaoImplementado, lyr.DataSource.GetType().ToString()));
                return "";
            }

            lblQuerySQL.Text = "SELECT * FROM " + lyr.LayerName + " WHERE:";
            // ShowDialog blocks until the form closes, so the next line reads the user's final
            // text.
            ShowDialog();
            return txtSqlQuery.Text;
        }

        /// <summary>
        /// Unlike Mostra, Show returns at once and nothing is handed back to the caller. The query
        /// takes effect only through btnAplicar_Click while the form stays open.
        /// </summary>
        internal void Seleciona(string query, IVSVectorLayer lyr, ApplicationUI app)
        {
            modo = ModoQueryBuilder.Executa;
            labelAccao.Enabled = comboBoxAccao.Enabled = true;
            this.app = app;
            this.lyr = lyr;
            txtSqlQuery.Text = query;

            if (lyr.DataSource is IVSProvider)
            {
                foreach (Parser.CampoInfo c in lyr.ti.campos)
                {
                    lstCampos.Items.Add(c);
                }

            }
            else
            {
                MessageBox.Show(String.Format(Mensagens.NaoImplementado, lyr.DataSource.GetType().ToString()));
                return;
            }

            lblQuerySQL.Text = "SELECT * FROM " + lyr.LayerName + " WHERE:";
            TopLevel = true;
            Show();
        }

        private void btnLimpar_Click(object sender, EventArgs e)
        {
            txtSqlQuery.Clear();
        }

        private void lstCampos_DoubleClick(object sender, EventArgs e)
        {
            // Wraps the field name in square brackets, so a field named AREA appends " [AREA]".
            if (lstCampos.SelectedIndex != -1)
                txtSqlQuery.Text += " [" + (lstCampos.SelectedItem as Parser.CampoInfo).nome + "]";
        }

        /// <summary>
        /// Does nothing unless a field is selected. Otherwise it reads every row of the layer,
        /// turns each non-null value of that field into a query literal, and lists each distinct
        /// literal once.
        /// </summary>
        private void btnValoresUnicos_Click(object sender, EventArgs e)
        {
            if (lstCampos.SelectedIndex != -1)
            {
                lstValoresUnicos.Items.Clear();
                Dictionary<string, string> valoresunicos = new Dictionary<string, string>();

                IVSProvider vsprovider = (lyr.DataSource as IVSProvider);
                // Opens the provider only if it is closed, and leaves it open afterwards.
                if (!vsprovider.IsOpen)
                    vsprovider.Open();

                string campo = (lstCampos.SelectedItem as Parser.CampoInfo).nome;

                //seleccionar tudo do layer
                FeatureDataSet ds = vsprovider.ExecuteSelect("", "");
                // Reads only the first table of the returned data set.
                FeatureDataTable dt = ds.Tables[0];
                int cont = 0;
                object valfield;
                string literal;
                foreach (FeatureDataRow fr in dt.Rows)
                {
                    // Counts rows, including those whose value is null. The prompt check sits
                    // inside the null test, so a null value on a 1000th row skips that prompt.
                    cont++;
                    //valor deste campo nesta linha
                    valfield = fr[campo];

                    //vai dar erro se o campo estiver vazio
                    if (valfield != null)
                    {
                        //coloca delimitadores se precisar
                        if (valfield is string)
                            //adiciona os delimitadores de string
                            //nunca poe wildcards que isso ofusca o resultado
                            literal = vsprovider.CaracterString + valfield.ToString().Trim() + vsprovider.CaracterString;
                        else if (valfield is double)//estas conversoes garantem que a query fica no formato correcto dos EN-US por causa da virgula.
                            literal = (valfield as double?).Value.ToString(SharpMap.Map.numberFormat_EnUS);
                        else
                            literal = valfield.ToString();

                        //adiciona a chave no valoresunicos, embora seja um dictionary nao da erro
                        //se a chave ja existir
                        valoresunicos[literal] = literal;

                        //pergunta se continua cada 1000 registos
                        if ((cont % 1000 == 0) && (cont != 0))
                        {
                            // The interval is the literal 1000 in the test above. With 2500 rows,
                            // the prompt appears after rows 1000 and 2000. Answering No stops the
                            // scan, but the values gathered so far are still listed.
                            if (MessageBox.Show(String.Format(Mensagens.ConfirmaContinuar,cont),Mensagens.PesquisaValoresUnicos, MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.No)
                                break;
                        }
                    }
                }

                //preenche a listbox
                foreach(string key in valoresunicos.Keys)
                    lstValoresUnicos.Items.Add(key);
            }
        }

        private void lstValoresUnicos_DoubleClick(object sender, EventArgs e)
        {
            if (lstValoresUnicos.SelectedIndex != -1)
            {
                // Appends the literal exactly as built in btnValoresUnicos_Click, so string values
                // arrive already delimited.
                txtSqlQuery.Text += " " + (lstValoresUnicos.SelectedItem as string);
            }
        }

        /// <summary>
        /// In Executa mode, an empty text box does nothing. Any exception from the layer's
        /// selection is shown through FrmException and the form stays open.
        /// </summary>
        private void btnAplicar_Click(object sender, System.EventArgs e)
        {
            switch (modo)
            {
                case ModoQueryBuilder.Constroi:
                    Close();
                    break;
                case ModoQueryBuilder.Executa:
                    if (txtSqlQuery.Text != "")
                    {
                        try
                        {
                            // Casts the combo index straight to ComportamentoSelecao, so the order
                            // of the combo items must match the order of the enum values.
                            lyr.Seleciona(txtSqlQuery.Text, (ComportamentoSelecao)comboBoxAccao.SelectedIndex);
                            app.ActualizaEstadoInterface();
                        }
                        catch (Exception ex)
                        {
                            FrmException.Show(ex);
                        }
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores a query only when FrmQueryGrava returns a name, so a null name leaves app.Queries
        /// untouched. For a layer that already has a list, the new query is added to that same list
        /// object.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            List<Query> queries=null;

            if (!app.Queries.ContainsKey(lyr.LayerName))
            {
                queries = new List<Query>();
            }
            else
            {
                queries = app.Queries[lyr.LayerName];
            }

            FrmQueryGrava frminfo = new FrmQueryGrava(); 
            string nome = frminfo.Mostra();
            if (nome != null)
            {
                Query nova=new Query();
                nova.nome = nome;
                nova.sql = txtSqlQuery.Text;
                queries.Add(nova);
                app.Queries[lyr.LayerName] = queries;
            }    
        }

        private void btnExportar_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = Mensagens.VSigQueryFiles;
            // Suggests the layer name with a .vsqry extension as the file name, for example
            // Roads.vsqry.
            sfd.FileName = lyr.LayerName + ".vsqry";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // Writes the raw query text, replacing any existing file of that name.
                File.WriteAllText(sfd.FileName,this.txtSqlQuery.Text);
            }
        }

        private void btnImportar_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.AddExtension = true;
            ofd.DefaultExt = "vsqry";
            ofd.Filter = Mensagens.VSigQueryFiles;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Replaces the whole query rather than appending to it.
                string query = File.ReadAllText(ofd.FileName);
                this.txtSqlQuery.Text = query;
            }        
        }

        private void btnCarregar_Click(object sender, EventArgs e)
        {
            RenleVan.FrmQueryCarrega frminfo = new FrmQueryCarrega();
            // A null result means no query was chosen, and the text box is left as it was.
            Query query = frminfo.Mostra(app);
            if (query!=null)
            {
                this.txtSqlQuery.Text = query.sql;
            }                        
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Control positions and captions come from the form's resources. nValsPesq ranges up to
        /// 10000 and starts at 1000.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmQueryBuilder));
            this.lstCampos = new ListBox();
            this.btnIgual = new Button();
            this.btnDiferente = new Button();
            this.btnLike = new Button();
            this.btnMaior = new Button();
            this.btnMaiorIgual = new Button();
            this.btnAnd = new Button();
            this.btnMenor = new Button();
            this.btnMenorIgual = new Button();
            this.btnOr = new Button();
            this.btnPercentagem = new Button();
            this.btnUnderscore = new Button();
            this.btnParenteses = new Button();
            this.btnNot = new Button();
            this.btnIs = new Button();
            this.lblQuerySQL = new Label();
            this.btnLimpar = new Button();
            this.btnGravar = new Button();
            this.lstValoresUnicos = new ListBox();
            this.btnValoresUnicos = new Button();
            this.txtSqlQuery = new TextBox();
            this.btnAplicar = new Button();
            this.nValsPesq = new NumericUpDown();
            this.lblValoresPesq = new Label();
            this.label1 = new Label();
            this.btnExportar = new Button();
            this.btnImportar = new Button();
            this.btnCarregar = new Button();
            this.labelAccao = new System.Windows.Forms.Label();
            this.comboBoxAccao = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.nValsPesq)).BeginInit();
            this.SuspendLayout();
            // 
            // lstCampos
            // 
            this.lstCampos.AccessibleDescription = null;
            this.lstCampos.AccessibleName = null;
            resources.ApplyResources(this.lstCampos, "lstCampos");
            this.lstCampos.BackgroundImage = null;
            this.lstCampos.Font = null;
            this.lstCampos.FormattingEnabled = true;
            this.lstCampos.Name = "lstCampos";
            this.lstCampos.DoubleClick += new EventHandler(this.lstCampos_DoubleClick);
            // 
            // btnIgual
            // 
            this.btnIgual.AccessibleDescription = null;
            this.btnIgual.AccessibleName = null;
            resources.ApplyResources(this.btnIgual, "btnIgual");
            this.btnIgual.BackgroundImage = null;
            this.btnIgual.Font = null;
            this.btnIgual.Name = "btnIgual";
            this.btnIgual.UseVisualStyleBackColor = true;
            this.btnIgual.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnDiferente
            // 
            this.btnDiferente.AccessibleDescription = null;
            this.btnDiferente.AccessibleName = null;
            resources.ApplyResources(this.btnDiferente, "btnDiferente");
            this.btnDiferente.BackgroundImage = null;
            this.btnDiferente.Font = null;
            this.btnDiferente.Name = "btnDiferente";
            this.btnDiferente.UseVisualStyleBackColor = true;
            this.btnDiferente.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnLike
            // 
            this.btnLike.AccessibleDescription = null;
            this.btnLike.AccessibleName = null;
            resources.ApplyResources(this.btnLike, "btnLike");
            this.btnLike.BackgroundImage = null;
            this.btnLike.Font = null;
            this.btnLike.Name = "btnLike";
            this.btnLike.UseVisualStyleBackColor = true;
            this.btnLike.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnMaior
            // 
            this.btnMaior.AccessibleDescription = null;
            this.btnMaior.AccessibleName = null;
            resources.ApplyResources(this.btnMaior, "btnMaior");
            this.btnMaior.BackgroundImage = null;
            this.btnMaior.Font = null;
            this.btnMaior.Name = "btnMaior";
            this.btnMaior.UseVisualStyleBackColor = true;
            this.btnMaior.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnMaiorIgual
            // 
            this.btnMaiorIgual.AccessibleDescription = null;
            this.btnMaiorIgual.AccessibleName = null;
            resources.ApplyResources(this.btnMaiorIgual, "btnMaiorIgual");
            this.btnMaiorIgual.BackgroundImage = null;
            this.btnMaiorIgual.Font = null;
            this.btnMaiorIgual.Name = "btnMaiorIgual";
            this.btnMaiorIgual.UseVisualStyleBackColor = true;
            this.btnMaiorIgual.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnAnd
            // 
            this.btnAnd.AccessibleDescription = null;
            this.btnAnd.AccessibleName = null;
            resources.ApplyResources(this.btnAnd, "btnAnd");
            this.btnAnd.BackgroundImage = null;
            this.btnAnd.Font = null;
            this.btnAnd.Name = "btnAnd";
            this.btnAnd.UseVisualStyleBackColor = true;
            this.btnAnd.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnMenor
            // 
            this.btnMenor.AccessibleDescription = null;
            this.btnMenor.AccessibleName = null;
            resources.ApplyResources(this.btnMenor, "btnMenor");
            this.btnMenor.BackgroundImage = null;
            this.btnMenor.Font = null;
            this.btnMenor.Name = "btnMenor";
            this.btnMenor.UseVisualStyleBackColor = true;
            this.btnMenor.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnMenorIgual
            // 
            this.btnMenorIgual.AccessibleDescription = null;
            this.btnMenorIgual.AccessibleName = null;
            resources.ApplyResources(this.btnMenorIgual, "btnMenorIgual");
            this.btnMenorIgual.BackgroundImage = null;
            this.btnMenorIgual.Font = null;
            this.btnMenorIgual.Name = "btnMenorIgual";
            this.btnMenorIgual.UseVisualStyleBackColor = true;
            this.btnMenorIgual.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnOr
            // 
            this.btnOr.AccessibleDescription = null;
            this.btnOr.AccessibleName = null;
            resources.ApplyResources(this.btnOr, "btnOr");
            this.btnOr.BackgroundImage = null;
            this.btnOr.Font = null;
            this.btnOr.Name = "btnOr";
            this.btnOr.UseVisualStyleBackColor = true;
            this.btnOr.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnPercentagem
            // 
            this.btnPercentagem.AccessibleDescription = null;
            this.btnPercentagem.AccessibleName = null;
            resources.ApplyResources(this.btnPercentagem, "btnPercentagem");
            this.btnPercentagem.BackgroundImage = null;
            this.btnPercentagem.Font = null;
            this.btnPercentagem.Name = "btnPercentagem";
            this.btnPercentagem.UseVisualStyleBackColor = true;
            this.btnPercentagem.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnUnderscore
            // 
            this.btnUnderscore.AccessibleDescription = null;
            this.btnUnderscore.AccessibleName = null;
            resources.ApplyResources(this.btnUnderscore, "btnUnderscore");
            this.btnUnderscore.BackgroundImage = null;
            this.btnUnderscore.Font = null;
            this.btnUnderscore.Name = "btnUnderscore";
            this.btnUnderscore.UseVisualStyleBackColor = true;
            this.btnUnderscore.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnParenteses
            // 
            this.btnParenteses.AccessibleDescription = null;
            this.btnParenteses.AccessibleName = null;
            resources.ApplyResources(this.btnParenteses, "btnParenteses");
            this.btnParenteses.BackgroundImage = null;
            this.btnParenteses.Font = null;
            this.btnParenteses.Name = "btnParenteses";
            this.btnParenteses.UseVisualStyleBackColor = true;
            this.btnParenteses.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnNot
            // 
            this.btnNot.AccessibleDescription = null;
            this.btnNot.AccessibleName = null;
            resources.ApplyResources(this.btnNot, "btnNot");
            this.btnNot.BackgroundImage = null;
            this.btnNot.Font = null;
            this.btnNot.Name = "btnNot";
            this.btnNot.UseVisualStyleBackColor = true;
            this.btnNot.Click += new EventHandler(this.btnIs_Click);
            // 
            // btnIs
            // 
            this.btnIs.AccessibleDescription = null;
            this.btnIs.AccessibleName = null;
            resources.ApplyResources(this.btnIs, "btnIs");
            this.btnIs.BackgroundImage = null;
            this.btnIs.Font = null;
            this.btnIs.Name = "btnIs";
            this.btnIs.UseVisualStyleBackColor = true;
            this.btnIs.Click += new EventHandler(this.btnIs_Click);
            // 
            // lblQuerySQL
            // 
            this.lblQuerySQL.AccessibleDescription = null;
            this.lblQuerySQL.AccessibleName = null;
            resources.ApplyResources(this.lblQuerySQL, "lblQuerySQL");
            this.lblQuerySQL.Font = null;
            this.lblQuerySQL.Name = "lblQuerySQL";
            // 
            // btnLimpar
            // 
            this.btnLimpar.AccessibleDescription = null;
            this.btnLimpar.AccessibleName = null;
            resources.ApplyResources(this.btnLimpar, "btnLimpar");
            this.btnLimpar.BackgroundImage = null;
            this.btnLimpar.Font = null;
            this.btnLimpar.Name = "btnLimpar";
            this.btnLimpar.UseVisualStyleBackColor = true;
            this.btnLimpar.Click += new EventHandler(this.btnLimpar_Click);
            // 
            // btnGravar
            // 
            this.btnGravar.AccessibleDescription = null;
            this.btnGravar.AccessibleName = null;
            resources.ApplyResources(this.btnGravar, "btnGravar");
            this.btnGravar.BackgroundImage = null;
            this.btnGravar.Font = null;
            this.btnGravar.Name = "btnGravar";
            this.btnGravar.UseVisualStyleBackColor = true;
            this.btnGravar.Click += new EventHandler(this.btnSave_Click);
            // 
            // lstValoresUnicos
            // 
            this.lstValoresUnicos.AccessibleDescription = null;
            this.lstValoresUnicos.AccessibleName = null;
            resources.ApplyResources(this.lstValoresUnicos, "lstValoresUnicos");
            this.lstValoresUnicos.BackgroundImage = null;
            this.lstValoresUnicos.Font = null;
            this.lstValoresUnicos.FormattingEnabled = true;
            this.lstValoresUnicos.Name = "lstValoresUnicos";
            this.lstValoresUnicos.DoubleClick += new EventHandler(this.lstValoresUnicos_DoubleClick);
            // 
            // btnValoresUnicos
            // 
            this.btnValoresUnicos.AccessibleDescription = null;
            this.btnValoresUnicos.AccessibleName = null;
            resources.ApplyResources(this.btnValoresUnicos, "btnValoresUnicos");
            this.btnValoresUnicos.BackgroundImage = null;
            this.btnValoresUnicos.Font = null;
            this.btnValoresUnicos.Name = "btnValoresUnicos";
            this.btnValoresUnicos.UseVisualStyleBackColor = true;
            this.btnValoresUnicos.Click += new EventHandler(this.btnValoresUnicos_Click);
            // 
            // txtSqlQuery
            // 
            this.txtSqlQuery.AccessibleDescription = null;
            this.txtSqlQuery.AccessibleName = null;
            resources.ApplyResources(this.txtSqlQuery, "txtSqlQuery");
            this.txtSqlQuery.BackgroundImage = null;
            this.txtSqlQuery.Font = null;
            this.txtSqlQuery.Name = "txtSqlQuery";
            // 
            // btnAplicar
            // 
            this.btnAplicar.AccessibleDescription = null;
            this.btnAplicar.AccessibleName = null;
            resources.ApplyResources(this.btnAplicar, "btnAplicar");
            this.btnAplicar.BackgroundImage = null;
            this.btnAplicar.Font = null;
            this.btnAplicar.Name = "btnAplicar";
            this.btnAplicar.UseVisualStyleBackColor = true;
            this.btnAplicar.Click += new EventHandler(this.btnAplicar_Click);
            // 
            // nValsPesq
            // 
            this.nValsPesq.AccessibleDescription = null;
            this.nValsPesq.AccessibleName = null;
            resources.ApplyResources(this.nValsPesq, "nValsPesq");
            this.nValsPesq.Font = null;
            this.nValsPesq.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nValsPesq.Name = "nValsPesq";
            this.nValsPesq.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            // 
            // lblValoresPesq
            // 
            this.lblValoresPesq.AccessibleDescription = null;
            this.lblValoresPesq.AccessibleName = null;
            resources.ApplyResources(this.lblValoresPesq, "lblValoresPesq");
            this.lblValoresPesq.Font = null;
            this.lblValoresPesq.Name = "lblValoresPesq";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // btnExportar
            // 
            this.btnExportar.AccessibleDescription = null;
            this.btnExportar.AccessibleName = null;
            resources.ApplyResources(this.btnExportar, "btnExportar");
            this.btnExportar.BackgroundImage = null;
            this.btnExportar.Font = null;
            this.btnExportar.Name = "btnExportar";
            this.btnExportar.UseVisualStyleBackColor = true;
            this.btnExportar.Click += new EventHandler(this.btnExportar_Click);
            // 
            // btnImportar
            // 
            this.btnImportar.AccessibleDescription = null;
            this.btnImportar.AccessibleName = null;
            resources.ApplyResources(this.btnImportar, "btnImportar");
            this.btnImportar.BackgroundImage = null;
            this.btnImportar.Font = null;
            this.btnImportar.Name = "btnImportar";
            this.btnImportar.UseVisualStyleBackColor = true;
            this.btnImportar.Click += new EventHandler(this.btnImportar_Click);
            // 
            // btnCarregar
            // 
            this.btnCarregar.AccessibleDescription = null;
            this.btnCarregar.AccessibleName = null;
            resources.ApplyResources(this.btnCarregar, "btnCarregar");
            this.btnCarregar.BackgroundImage = null;
            this.btnCarregar.Font = null;
            this.btnCarregar.Name = "btnCarregar";
            this.btnCarregar.UseVisualStyleBackColor = true;
            this.btnCarregar.Click += new EventHandler(this.btnCarregar_Click);
            // 
            // labelAccao
            // 
            this.labelAccao.AccessibleDescription = null;
            this.labelAccao.AccessibleName = null;
            resources.ApplyResources(this.labelAccao, "labelAccao");
            this.labelAccao.Font = null;
            this.labelAccao.Name = "labelAccao";
            // 
            // comboBoxAccao
            // 
            this.comboBoxAccao.AccessibleDescription = null;
            this.comboBoxAccao.AccessibleName = null;
            resources.ApplyResources(this.comboBoxAccao, "comboBoxAccao");
            this.comboBoxAccao.BackgroundImage = null;
            this.comboBoxAccao.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAccao.Font = null;
            this.comboBoxAccao.FormattingEnabled = true;
            this.comboBoxAccao.Items.AddRange(new object[] {
            resources.GetString("comboBoxAccao.Items"),
            resources.GetString("comboBoxAccao.Items1"),
            resources.GetString("comboBoxAccao.Items2")});
            this.comboBoxAccao.Name = "comboBoxAccao";
            // 
            // FrmQueryBuilder
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.comboBoxAccao);
            this.Controls.Add(this.labelAccao);
            this.Controls.Add(this.btnCarregar);
            this.Controls.Add(this.btnExportar);
            this.Controls.Add(this.btnImportar);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblValoresPesq);
            this.Controls.Add(this.nValsPesq);
            this.Controls.Add(this.btnAplicar);
            this.Controls.Add(this.txtSqlQuery);
            this.Controls.Add(this.btnValoresUnicos);
            this.Controls.Add(this.lstValoresUnicos);
            this.Controls.Add(this.btnGravar);
            this.Controls.Add(this.btnLimpar);
            this.Controls.Add(this.lblQuerySQL);
            this.Controls.Add(this.btnIs);
            this.Controls.Add(this.btnNot);
            this.Controls.Add(this.btnParenteses);
            this.Controls.Add(this.btnUnderscore);
            this.Controls.Add(this.btnPercentagem);
            this.Controls.Add(this.btnOr);
            this.Controls.Add(this.btnMenorIgual);
            this.Controls.Add(this.btnMenor);
            this.Controls.Add(this.btnAnd);
            this.Controls.Add(this.btnMaiorIgual);
            this.Controls.Add(this.btnMaior);
            this.Controls.Add(this.btnLike);
            this.Controls.Add(this.btnDiferente);
            this.Controls.Add(this.btnIgual);
            this.Controls.Add(this.lstCampos);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FrmQueryBuilder";
            ((System.ComponentModel.ISupportInitialize)(this.nValsPesq)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
