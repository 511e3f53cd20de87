using RenleVan.Core.UI;
using RenleVan.Edicao.Funcoes;

namespace RenleVan.Edicao.Botoes
{
    /// <summary>
    /// Makes the map's clicks drag the vertex of the chosen lines or polygons nearest the cursor
    /// (FVertice); while it is active the map menu also adds and removes vertices.
    /// </summary>
    public class Vertice : BaseCommand, IEditCommand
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
            // FVertice works on the vertices of lines and polygons, as Dividir and Reshape do.
            m_CondicaoActivo = CondicoesActivo.multiplo;
        }

        #region IEditCommand Members

        public IFuncaoEdicao GetFuncao()
        {
            return new FVertice();
        }

        #endregion
    }
}
