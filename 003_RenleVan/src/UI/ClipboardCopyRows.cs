using System.Windows.Forms;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    /// <summary>
    /// Copies the selected features of the active layer to the clipboard, for FrmColar, and as
    /// text (fields separated by tabs).
    /// </summary>
    class ClipboardCopyRows : BaseCommand
    {
        public override void OnClick()
        {
            IVSVectorLayer vs = app.mapaActivo.TOC.LayerActivo.Vslyr as IVSVectorLayer;
            if (vs == null)
                return;
            DataObject dados = new DataObject();
            dados.SetData(typeof(ListaSeleccaoClipboard).FullName, vs.Seleccao.GetClipboardData());
            dados.SetData(DataFormats.Text, vs.Seleccao.ToString());
            Clipboard.SetDataObject(dados, true);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo | CondicoesActivo.LayerActivoVectorComSeleccao;
        }
    }
}
