using RenleVan.Core.UI;
using RenleVan.Edicao.Funcoes;

namespace RenleVan.Edicao.Botoes
{
    /// <summary>
    /// Makes the map's clicks drag the chosen features (FMover).
    /// </summary>
    public class Mover : BaseCommand, IEditCommand
    {
        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                (app.mapaActivo as FrmMapa).mEdicao.SetFuncao(this);
            }
        }

        public override void Init()
        {
            base.Init();
            // Only chosen features with a geometry can be moved.
            m_CondicaoActivo = CondicoesActivo.ExisteGeometriaSelecionada;
        }

        #region IEditCommand Members

        public IFuncaoEdicao GetFuncao()
        {
            return new FMover();
        }

        #endregion
    }
}
