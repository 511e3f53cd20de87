/*
 * Builds a text report from an exception's message and stack trace, plus its inner exception's,
 * and delivers it in one of two ways depending on VSUtils.ModoWEB. When that flag is set, the
 * report is written to the console and to a temp file. Otherwise it is shown in a modal dialog
 * whose label holds the report. The dialog's mail button opens a mailto link that carries
 * MailSubject and the label text.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace RenleVan.Base
{
    public partial class FrmException : Form
    {
        public FrmException()
        {
            InitializeComponent();
        }



        public static void Show(Exception ex)
        {

            // Only one level of InnerException is appended, so deeper nested causes do not appear
            // in the report.
            String msg = ex.Message + "\n" + ex.StackTrace;

            if (ex.InnerException != null)
                msg += "\n\tOrigem:\n\t" + ex.InnerException.Message + "\n\t" + ex.InnerException.StackTrace;

            if (VSUtils.ModoWEB)
            {
                Console.WriteLine(msg);
                // Each report goes to a text file in the temp folder, named after
                // Environment.TickCount.
                string path = System.IO.Path.GetTempPath() + "\\RenleVan_" + System.Environment.TickCount + ".txt";
                System.IO.File.WriteAllText(path, msg); 
            }
            else
            {
                FrmException frm = new FrmException();
                frm.lblMessage.Text = msg;
                // ShowDialog blocks until the form closes; both buttons have DialogResult OK, so
                // either one closes it.
                frm.ShowDialog();
            }

        }

        public static void Show(String titulo, Exception ex)
        {
            String msg = ex.Message + "\n" + ex.StackTrace;

            if (ex.InnerException != null)
                msg += "\n\tOrigem:\n\t" + ex.InnerException.Message + "\n\t" + ex.InnerException.StackTrace;

            if (VSUtils.ModoWEB)
            {
                Console.WriteLine(msg);
                string path = System.IO.Path.GetTempPath() + "\\RenleVan_" + System.Environment.TickCount + ".txt";
                System.IO.File.WriteAllText(path, msg);

            }
            else
            {

                FrmException frm = new FrmException();
                frm.Text = "Exception - " + titulo;
                frm.lblMessage.Text = msg;

                frm.ShowDialog();

            }
        }

        public static void Show(String titulo, String texto, Exception ex)
        {

            // The caller's extra text sits between the exception message and its stack trace.
            String msg = ex.Message + "\n" + texto + "\n" + ex.StackTrace;
            if (ex.InnerException != null)
                msg += "\n\tOrigem:\n\t" + ex.InnerException.Message + "\n\t" + ex.InnerException.StackTrace;

            if (VSUtils.ModoWEB)
            {
                Console.WriteLine(msg);
                string path = System.IO.Path.GetTempPath() + "\\RenleVan_" + System.Environment.TickCount + ".txt";
                System.IO.File.WriteAllText(path, msg);
            }
            else
            {
                FrmException frm = new FrmException();
                frm.Text = "Exception - " + titulo;
                frm.lblMessage.Text = msg;

                frm.ShowDialog();
            }



        }


        private void btnEnviaMail_Click(object sender, EventArgs e)
        {


            // The label text is the full report, so the mail carries exactly what the dialog
            // showed.
            enviaEmail(lblMessage.Text);
        }

        public virtual String MailSubject
        {
            // This returns an empty string here, so the mailto subject is empty unless overridden.
            get { return ""; }
        }

        public virtual String MailBody
        {
            get { return ""; }
        }



        private void enviaEmail(Exception ex)
        {


            String subject = MailSubject;
            // MailBody is used as a composite format string: {0} is the message, {1} is the stack
            // trace and {2} is the current time.
            String body = String.Format(MailBody, ex.Message, ex.StackTrace, DateTime.Now);

            // EscapeDataString percent-encodes spaces, newlines and '&' so they do not break the
            // query string.
            Process.Start("mailto:suporte@helpdesk.example?subject=" + Uri.EscapeDataString(subject ?? String.Empty) + "&body=" + Uri.EscapeDataString(body ?? String.Empty));

        }

        private void enviaEmail(String message)
        {


            String subject = MailSubject;

            Process.Start("mailto:suporte@helpdesk.example?subject=" + Uri.EscapeDataString(subject ?? String.Empty) + "&body=" + Uri.EscapeDataString(message ?? String.Empty));




        }





    }
}
