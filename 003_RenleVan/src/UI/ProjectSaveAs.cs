/*
 * Saves the project under a name the user picks in a save dialog preset to the current project
 * file. The chosen path becomes the application's project file before writing. The XML has a
 * RenleVan root element whose contents GravaProjecto writes, and the main window title then shows
 * the file name.
 */
using System;
using System.Windows.Forms;
using RenleVan.Core.UI;
using System.IO;
using System.Xml;
using RenleVan.Base;
using RenleVan.Toolbox;

namespace RenleVan.UI
{
    class ProjectSaveAs : BaseCommand
    {
        public override void OnClick()
        {
            XmlWriter xmlWriter = null;
            try
            {
                SaveFileDialog d = new SaveFileDialog();
                d.AddExtension = true;
                d.DefaultExt = "vsig";
                d.Filter = Mensagens.vsigFiles;
                d.FileName = app.FicheiroProjecto;

                if (d.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // The new path is stored before writing, so it stays set even when the
                        // write fails.
                        app.FicheiroProjecto = d.FileName;
                        System.Xml.XmlWriterSettings definicoes = new XmlWriterSettings();
                        definicoes.Indent = true;
                        definicoes.CloseOutput = true;
                        xmlWriter = XmlTextWriter.Create(app.FicheiroProjecto, definicoes);

                        xmlWriter.WriteStartElement("RenleVan");
                        app.GravaProjecto(xmlWriter);
                        xmlWriter.WriteEndElement();
                        xmlWriter.Flush();
                        xmlWriter.Close();
                        (app.MainForm as FrmMain).Text = "RenleVan - " + Path.GetFileName(d.FileName);
                    }
                    catch (Exception ex)
                    {
                        // Write errors are shown to the user and not rethrown; the finally block
                        // closes the writer if one was created.
                        FrmException.Show(ex);
                    }
                }
            }
            finally
            {
                if (xmlWriter != null) xmlWriter.Close();
            }
        }

        public override void Init()
        {
            base.Init();
        }
    }
}
