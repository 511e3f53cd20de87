/*
 * Command that opens FrmEdicaoProps for the active map and does nothing when there is none. It is
 * enabled only when a map is active and outside editing.
 */
using RenleVan.Core.UI;
using RenleVan.Edicao.Funcoes;

namespace RenleVan.Edicao {
    class EdicaoProps : BaseCommand {

        public override void OnClick() {
            if (app.mapaActivo != null) {
                FrmEdicaoProps.Mostra(app.mapaActivo);
            }
        }

        public override void Init() {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.MapaActivo | CondicoesActivo.ForaEdicao;            
        }


    }
}
