/*
 * Runs a layer-export wizard on the active map's current layer. When that layer is a vector layer,
 * one DadosExportacao object gets the layer as its source and is handed to five wizard steps. The
 * steps run in order from choosing a format to a summary, and the window is titled with the layer
 * name.
 */
using RenleVan.Core.UI;
using RenleVan.Core;
using System.Windows.Forms;
using Qios.DevSuite.Components;
using RenleVan.Wizard;

namespace RenleVan.ExportarDados
{
   public class cmdExportarLayer : Core.UI.BaseCommand
    {
        public override void OnClick()
        {
            FrmWizard wiz = new FrmWizard();


            Core.Exportadores.DadosExportacao dados = new Core.Exportadores.DadosExportacao(app);

            // Non-vector layers open no wizard, so the click does nothing.
            if (app.mapaActivo.TOC.LayerActivo.Vslyr is Core.Layers.IVSVectorLayer)
            {
                Core.Layers.IVSVectorLayer layer = (app.mapaActivo.TOC.LayerActivo.Vslyr as Core.Layers.IVSVectorLayer);
                dados.LyrOrigem = layer;

                // Every step gets the same dados instance, which already holds the source layer.
                Control[] controls = new Control[] {
                    new ctlExporta_EscolheFormato(dados),
                     new ctlExporta_EscolheFicheiro(dados),
                    new ctlExporta_Projeccao(dados),
                    new ctlExporta_Executa(dados),  
                    new ctlExporta_Resumo(dados)};


                wiz.Mostra(controls, Mensagens.ExportarLayer + " - " + app.mapaActivo.TOC.LayerActivo.Vslyr.LayerName);
            }

        }

        public override void Init()
        {
            base.Init();

            // This is set after base.Init(), so this condition is the one that stays in place.
            m_CondicaoActivo = CondicoesActivo.LayerSelecionado;
        }
    }
}
