using RenleVan.Core.UI;

namespace RenleVan.UI
{
    /// <summary>
    /// Adds one more map to the project; it becomes the active map.
    /// </summary>
    class NewMap : BaseCommand
    {
        public override void OnClick()
        {
            new FrmMapa().Init(app);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.AplicacaoAberta;
        }
    }
}
