/*
 * Provides the Labels tab of a vector layer. Setting vslyr copies the layer's VSLabelLayer into
 * the controls, its script and expression into fields, and its font and colour into the two
 * dialogs. Labels come either from a chosen field or from a C# expression, which Codigo turns into
 * a script from ModeloScript unless a script already matches the expression. Aplicar writes
 * everything back to the label layer, compiles the script only in expression mode, and redraws the
 * labels on the active map.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Parser;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.Scripting;

namespace RenleVan.LayerProperties
{
    /// <summary>
    /// Separador Rótulos: liga ou desliga a layer de rótulos da layer (VSLabelLayer), o texto de
    /// cada rótulo (um campo, ou uma expressão: ExpressaoActiva, ExpressaoRotulo, compilada do
    /// CodigoScript), a fonte e a cor.
    /// </summary>
    public class ctlRotulo : UserControl
    {
        /// <summary>
        /// Script de rótulos feito a partir da expressão quando não há outro.
        /// </summary>
        private const string ModeloScript =
@"using System;
using SharpMap.Data;
using RenleVan.Core.Scripting;

namespace RenleVan.Scripts
{
    public class ScriptRotulo : IScriptRotulo
    {
        public void Initialize(IVSHost Host)
        {
        }

        public string FuncaoRotulo(FeatureDataRow row)
        {
            return Convert.ToString([%expressao%]);
        }
    }
}
";

        /// <summary>
        /// Must be set before Aplicar, which redraws through app.mapaActivo.
        /// </summary>
        public IApplicationUI app;

        private IVSVectorLayer _vslyr;
        // O script de rótulos e a expressão de que foi feito.
        private string codigo;
        /// <summary>
        /// When this differs from the expression box, Codigo builds a new script, so a hand-edited
        /// script lasts only while the expression text is unchanged.
        /// </summary>
        private string expressaoDoCodigo;
        private CheckBox chkActivo;
        private RadioButton rbCampo;
        private ComboBox cboCampo;
        private RadioButton rbExpressao;
        private TextBox txtExpressao;
        private Button btnScript;
        private Button btnFonte;
        private Label lblFonte;
        private Button btnCor;
        private Panel pnlCor;
        private Button btnAplicar;
        private FontDialog dlgFonte = new FontDialog();
        private ColorDialog dlgCor = new ColorDialog();

        public ctlRotulo()
        {
            // First, so the anchored controls keep their margins when the control is sized.
            Size = new Size(409, 323);
            chkActivo = new CheckBox();
            chkActivo.Name = "chkActivo";
            chkActivo.Text = "Mostrar rótulos";
            chkActivo.Location = new Point(8, 8);
            chkActivo.Size = new Size(200, 20);
            rbCampo = new RadioButton();
            rbCampo.Name = "rbCampo";
            rbCampo.Text = "Campo:";
            rbCampo.Location = new Point(8, 38);
            rbCampo.Size = new Size(90, 20);
            cboCampo = new ComboBox();
            cboCampo.Name = "cboCampo";
            cboCampo.DropDownStyle = ComboBoxStyle.DropDownList;
            cboCampo.Location = new Point(100, 37);
            cboCampo.Size = new Size(200, 21);
            rbExpressao = new RadioButton();
            rbExpressao.Name = "rbExpressao";
            rbExpressao.Text = "Expressão:";
            rbExpressao.Location = new Point(8, 68);
            rbExpressao.Size = new Size(90, 20);
            txtExpressao = new TextBox();
            txtExpressao.Name = "txtExpressao";
            txtExpressao.Location = new Point(100, 67);
            txtExpressao.Size = new Size(210, 20);
            btnScript = new Button();
            btnScript.Name = "btnScript";
            btnScript.Text = "Script...";
            btnScript.Location = new Point(316, 65);
            btnScript.Size = new Size(80, 23);
            btnScript.Click += new EventHandler(btnScript_Click);
            Label exemplo = new Label();
            // The example shows that an expression reads columns through row, the FeatureDataRow
            // parameter of FuncaoRotulo in ModeloScript.
            exemplo.Text = "Expressão em C#, por exemplo: row[\"NOME\"] + \" - \" + row[\"AREA\"]";
            exemplo.ForeColor = SystemColors.GrayText;
            exemplo.Location = new Point(100, 92);
            exemplo.Size = new Size(440, 16);
            btnFonte = new Button();
            btnFonte.Name = "btnFonte";
            btnFonte.Text = "Fonte...";
            btnFonte.Location = new Point(8, 124);
            btnFonte.Size = new Size(80, 23);
            btnFonte.Click += new EventHandler(btnFonte_Click);
            lblFonte = new Label();
            lblFonte.Name = "lblFonte";
            lblFonte.Location = new Point(100, 129);
            lblFonte.Size = new Size(296, 16);
            btnCor = new Button();
            btnCor.Name = "btnCor";
            btnCor.Text = "Cor...";
            btnCor.Location = new Point(8, 156);
            btnCor.Size = new Size(80, 23);
            btnCor.Click += new EventHandler(btnCor_Click);
            pnlCor = new Panel();
            pnlCor.Name = "pnlCor";
            pnlCor.BorderStyle = BorderStyle.FixedSingle;
            pnlCor.Location = new Point(100, 158);
            pnlCor.Size = new Size(40, 20);
            btnAplicar = new Button();
            btnAplicar.Name = "btnAplicar";
            btnAplicar.Text = "Aplicar";
            btnAplicar.Location = new Point(316, 290);
            btnAplicar.Size = new Size(80, 23);
            btnAplicar.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            btnAplicar.Click += new EventHandler(btnAplicar_Click);
            Controls.AddRange(new Control[] { chkActivo, rbCampo, cboCampo, rbExpressao, txtExpressao, btnScript, exemplo,
                btnFonte, lblFonte, btnCor, pnlCor, btnAplicar });
        }

        public IVSVectorLayer vslyr
        {
            get { return _vslyr; }
            set
            {
                _vslyr = value;
                VSLabelLayer rot = _vslyr.LayerRotulo;
                chkActivo.Checked = rot.Activo;
                cboCampo.Items.Clear();
                foreach (CampoInfo c in _vslyr.ti.campos)
                    cboCampo.Items.Add(c.nome);
                // If LabelColumn is not one of the fields, nothing is selected. Aplicar then
                // refuses field mode while labels are on.
                cboCampo.SelectedItem = rot.LabelColumn;
                rbExpressao.Checked = rot.ExpressaoActiva;
                rbCampo.Checked = !rot.ExpressaoActiva;
                txtExpressao.Text = rot.ExpressaoRotulo;
                // The stored script is paired with the stored expression, so opening the tab does
                // not replace an existing script.
                codigo = rot.CodigoScript;
                expressaoDoCodigo = rot.ExpressaoRotulo;
                // The dialogs hold the chosen font and colour until Aplicar. Cancelling either
                // dialog keeps the earlier choice.
                dlgFonte.Font = rot.Style.Font;
                dlgCor.Color = rot.Style.ForeColor;
                MostraFonteECor();
            }
        }

        private void MostraFonteECor()
        {
            // Shows a summary such as "Arial, 8.25pt" next to the button.
            lblFonte.Text = dlgFonte.Font.Name + ", " + dlgFonte.Font.SizeInPoints + "pt";
            pnlCor.BackColor = dlgCor.Color;
        }

        /// <summary>
        /// O script de rótulos: o que há, ou um novo feito da expressão quando ela mudou.
        /// </summary>
        private string Codigo()
        {
            // A new script is built when none exists or the expression was edited. For example,
            // row["NOME"] becomes return Convert.ToString(row["NOME"]); inside FuncaoRotulo.
            if (string.IsNullOrEmpty(codigo) || txtExpressao.Text != expressaoDoCodigo)
            {
                codigo = ModeloScript.Replace("[%expressao%]", txtExpressao.Text);
                expressaoDoCodigo = txtExpressao.Text;
            }
            return codigo;
        }

        private void btnScript_Click(object sender, EventArgs e)
        {
            using (frmScript f = new frmScript())
            {
                // The editor opens on the script that Aplicar would use. ScriptSource is read back
                // after the dialog closes, and expressaoDoCodigo is left as is, so the edited
                // script is kept while the expression stays unchanged.
                f.ScriptSource = Codigo();
                f.ShowDialog();
                codigo = f.ScriptSource;
            }
            // Opening the script editor switches to expression mode, so the script is what Aplicar
            // will compile.
            rbExpressao.Checked = true;
        }

        private void btnFonte_Click(object sender, EventArgs e)
        {
            if (dlgFonte.ShowDialog() == DialogResult.OK)
                MostraFonteECor();
        }

        private void btnCor_Click(object sender, EventArgs e)
        {
            if (dlgCor.ShowDialog() == DialogResult.OK)
                MostraFonteECor();
        }

        private void btnAplicar_Click(object sender, EventArgs e)
        {
            // A field is required only when labels are on and field mode is chosen. Turning labels
            // off never needs one.
            if (chkActivo.Checked && rbCampo.Checked && cboCampo.SelectedIndex < 0)
            {
                MessageBox.Show(Mensagens.NecessarioDefinirColuna);
                return;
            }
            VSLabelLayer rot = _vslyr.LayerRotulo;
            rot.Activo = chkActivo.Checked;
            // Stores an empty name when no field is selected.
            rot.LabelColumn = cboCampo.SelectedIndex >= 0 ? (string)cboCampo.SelectedItem : "";
            rot.ExpressaoActiva = rbExpressao.Checked;
            rot.ExpressaoRotulo = txtExpressao.Text;
            // Expression mode stores the script from Codigo, which may be regenerated. Field mode
            // keeps whatever script was held, or an empty string when there is none.
            rot.CodigoScript = rbExpressao.Checked ? Codigo() : (codigo ?? "");
            rot.Style.Font = dlgFonte.Font;
            rot.Style.ForeColor = dlgCor.Color;
            // Only expression mode compiles the script. Otherwise the delegate is cleared, so no
            // function from an earlier expression stays attached.
            if (rot.ExpressaoActiva)
                rot.CompilaScript();
            else
                rot.LabelStringDelegate = null;
            // Redraws the label layer on the active map.
            app.mapaActivo.MapImage.Refresh(rot);
        }
    }
}
