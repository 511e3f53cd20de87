using RenleVan.Core.UI;

namespace RenleVan.Edicao.Botoes
{
    /// <summary>
    /// Gives the active editing function a click at the GPS position, as the map menu's
    /// "coordenada GPS" does.
    /// </summary>
    public class CoordenadaFromGPS : BaseCommand
    {
        public override void OnClick()
        {
            FrmMapa fm = app.mapaActivo as FrmMapa;
            if (fm != null)
            {
                fm.mEdicao.ExecutaAccao(AccoesEdicao.CoordenadaGPS, fm);
            }
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo | CondicoesActivo.EmEdicao;
        }
    }
}
