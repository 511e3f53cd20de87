/*
 * Edits C# source in a monospace text box and compiles it through Scripting.CriaObjecto against
 * one of two interfaces, listing each returned message in lvwErrors. The Compilar button chooses
 * the interface from the source text, and each compile clears the list first, so only the latest
 * messages show. The compiled object is kept only if it casts to the requested interface;
 * otherwise the matching property becomes null. Double-clicking a message that starts with "Linha
 * N," selects line N of the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenleVan.Core.Scripting
{
    /// <summary>
    /// Editor de scripts em C#: a fonte em ScriptSource, os erros de compilação em lvwErrors.
    /// CompilarQuery cria o IScriptQuery da fonte e Compilar o IScriptRotulo; sem erros ficam em
    /// CompiledScriptQuery e CompiledScript, com erros ficam a null.
    /// </summary>
    public class frmScript : Form
    {
        public ListView lvwErrors;
        private TextBox txtScript;
        private Button btnCompilar;
        private Button btnFechar;
        /// <summary>
        /// The two results are independent: compiling one kind never clears the other.
        /// </summary>
        private IScriptQuery _CompiledScriptQuery;
        private IScriptRotulo _CompiledScript;

        public frmScript()
        {
            Text = "Script";
            Size = new Size(640, 480);
            StartPosition = FormStartPosition.CenterParent;

            txtScript = new TextBox();
            txtScript.Multiline = true;
            txtScript.ScrollBars = ScrollBars.Both;
            txtScript.WordWrap = false;
            txtScript.AcceptsTab = true;
            txtScript.Font = new Font(FontFamily.GenericMonospace, 9f);
            txtScript.Dock = DockStyle.Fill;

            lvwErrors = new ListView();
            lvwErrors.View = View.Details;
            lvwErrors.FullRowSelect = true;
            lvwErrors.Columns.Add("Erros", 600);
            lvwErrors.Dock = DockStyle.Bottom;
            lvwErrors.Height = 100;
            lvwErrors.DoubleClick += new EventHandler(lvwErrors_DoubleClick);

            btnCompilar = new Button();
            btnCompilar.Text = "Compilar";
            btnCompilar.Click += new EventHandler(btnCompilar_Click);
            btnFechar = new Button();
            btnFechar.Text = "Fechar";
            // Together with CancelButton below, Escape or Fechar ends the form when it is shown as
            // a dialog.
            btnFechar.DialogResult = DialogResult.Cancel;

            FlowLayoutPanel botoes = new FlowLayoutPanel();
            botoes.FlowDirection = FlowDirection.RightToLeft;
            botoes.Dock = DockStyle.Bottom;
            botoes.Height = 34;
            // With RightToLeft flow the first control added sits rightmost, so Fechar ends up to
            // the right of Compilar.
            botoes.Controls.Add(btnFechar);
            botoes.Controls.Add(btnCompilar);

            // Docking is laid out from the last-added control backwards. The button panel takes
            // the bottom edge first, the error list sits above it, and the Fill text box, added
            // first, takes what is left.
            Controls.Add(txtScript);
            Controls.Add(lvwErrors);
            Controls.Add(botoes);
            CancelButton = btnFechar;
        }

        public string ScriptSource
        {
            get { return txtScript.Text; }
            set { txtScript.Text = value; }
        }

        public IScriptQuery CompiledScriptQuery
        {
            get { return _CompiledScriptQuery; }
        }

        public IScriptRotulo CompiledScript
        {
            get { return _CompiledScript; }
        }

        /// <summary>
        /// Compila a fonte como filtro (classe que implementa IScriptQuery).
        /// </summary>
        public void CompilarQuery()
        {
            _CompiledScriptQuery = Compila(typeof(IScriptQuery)) as IScriptQuery;
        }

        /// <summary>
        /// Compila a fonte como script de rótulos (classe que implementa IScriptRotulo).
        /// </summary>
        public void Compilar()
        {
            _CompiledScript = Compila(typeof(IScriptRotulo)) as IScriptRotulo;
        }

        private object Compila(Type tipo)
        {
            lvwErrors.Items.Clear();
            List<string> erros = new List<string>();
            // CriaObjecto fills erros with one string per message; each becomes one list row.
            object o = Scripting.CriaObjecto(ScriptSource, tipo, erros);
            foreach (string erro in erros)
                lvwErrors.Items.Add(new ListViewItem(erro));
            return o;
        }

        /// <summary>
        /// Compila como filtro ou como rótulo, conforme a fonte fale de IScriptRotulo.
        /// </summary>
        private void btnCompilar_Click(object sender, EventArgs e)
        {
            // This is a plain substring test, so any mention of IScriptRotulo, even inside a
            // comment, compiles the source as a label script.
            if (ScriptSource.Contains("IScriptRotulo"))
                Compilar();
            else
                CompilarQuery();
            // The success text appears only when the compile listed no messages.
            if (lvwErrors.Items.Count == 0)
                lvwErrors.Items.Add(new ListViewItem("Compilado sem erros"));
        }

        /// <summary>
        /// Leva o cursor à linha do erro.
        /// </summary>
        private void lvwErrors_DoubleClick(object sender, EventArgs e)
        {
            if (lvwErrors.SelectedItems.Count == 0)
                return;
            string texto = lvwErrors.SelectedItems[0].Text;
            int linha;
            // For a message "Linha 12, ...", Substring(6) gives "12, ..." and the text before the
            // first comma parses to 12; other formats are ignored.
            if (!texto.StartsWith("Linha ") || !int.TryParse(texto.Substring(6).Split(',')[0], out linha))
                return;
            // Message lines are 1-based, while GetFirstCharIndexFromLine and Lines are 0-based,
            // hence linha - 1.
            if (linha >= 1 && linha <= txtScript.Lines.Length)
            {
                txtScript.SelectionStart = txtScript.GetFirstCharIndexFromLine(linha - 1);
                txtScript.SelectionLength = txtScript.Lines[linha - 1].Length;
                txtScript.Focus();
            }
        }
    }
}
