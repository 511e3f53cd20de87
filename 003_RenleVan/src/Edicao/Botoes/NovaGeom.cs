/*
 * Command that, with a map active, makes itself the current function of that map's edit engine and
 * repaints the map. It is enabled only when a map is active and in editing.
 */
using RenleVan.Core.UI;
using RenleVan.Edicao.Funcoes;

namespace RenleVan.Edicao.Botoes {
    public class NovaGeom : BaseCommand, IEditCommand {

        public NovaGeom() {
        }

        public override void OnClick() {
            if (app.mapaActivo != null) {
                (app.mapaActivo as FrmMapa).mEdicao.SetFuncao(this);
                (app.mapaActivo as FrmMapa).mEdicao.mapBox.Refresh();
            }
        }


        public override void Init() {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo | CondicoesActivo.EmEdicao;            
        }


        #region IEditCommand Members

        public IFuncaoEdicao GetFuncao() {
            // Each call returns a new FNovaGeom, so no state carries over between uses.
            return new FNovaGeom();
        }

        #endregion
    }
}
