using System.Windows.Forms;
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    /// <summary>
    /// Opens a .vsig project (as ProjectSaveAs writes it) in place of the open maps.
    /// </summary>
    class ProjectOpen : BaseCommand
    {
        public override void OnClick()
        {
            OpenFileDialog d = new OpenFileDialog();
            d.DefaultExt = "vsig";
            d.Filter = Mensagens.vsigFiles;
            if (d.ShowDialog() == DialogResult.OK)
            {
                Program.AbreProjecto(app as ApplicationUI, d.FileName);
            }
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.AplicacaoAberta;
        }
    }
}
