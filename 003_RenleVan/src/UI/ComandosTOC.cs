using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.Layers.LayerFactory;
using RenleVan.Core.UI;
using RenleVan.LayerProperties;

namespace RenleVan.UI
{
    // Os comandos do menu de contexto do TOC (FrmMapa.Init), que também ficam no ribbon. Todos
    // agem sobre o layer activo do mapa activo.

    /// <summary>
    /// Mostra as propriedades do layer activo; é a acção do duplo clique no TOC.
    /// </summary>
    public class LayerProperties : BaseCommand
    {
        public override void OnClick()
        {
            new FrmPropertiesLayer().Show(app.mapaActivo.TOC.LayerActivo.Vslyr, app.mapaActivo.MapImage, app);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerActivo;
        }
    }

    /// <summary>
    /// Mostra a extensão do layer activo.
    /// </summary>
    public class ZoomToLayer : BaseCommand
    {
        public override void OnClick()
        {
            IVSLayer lyr = app.mapaActivo.TOC.LayerActivo.Vslyr;
            if (lyr.Envelope != null)
                app.mapaActivo.MapImage.ZoomToBox(lyr.Envelope);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerActivo;
        }
    }

    /// <summary>
    /// Tira o layer activo do mapa; o mapa fica sem layer activo.
    /// </summary>
    public class RemoveData : BaseCommand
    {
        public override void OnClick()
        {
            SharpMapTOC toc = app.mapaActivo.TOC;
            toc.RemoveLayer(toc.LayerActivo);
            toc.LayerActivo = null;
            MoveLayerUp.Redesenha(toc);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerActivo;
        }
    }

    /// <summary>
    /// Sobe o layer activo uma linha no TOC, e com ele a ordem de desenho.
    /// </summary>
    public class MoveLayerUp : BaseCommand
    {
        public override void OnClick()
        {
            Move(app.mapaActivo.TOC, -1);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerActivo;
        }

        /// <summary>
        /// Como largar a linha no TOC: a linha passa para a posição nova, o mapa toma a ordem das
        /// linhas e redesenha. Na primeira (ou na última) linha não faz nada.
        /// </summary>
        internal static void Move(SharpMapTOC toc, int passo)
        {
            CtlLayerTOC ct = toc.LayerActivo;
            int idx = toc.lstLayers.IndexOf(ct);
            if (idx < 0 || idx + passo < 0 || idx + passo >= toc.lstLayers.Count)
                return;
            toc.lstLayers.RemoveAt(idx);
            toc.lstLayers.Insert(idx + passo, ct);
            toc.ActualizaMapa(false);
            Redesenha(toc);
        }

        /// <summary>
        /// Os layers do mapa seguem as linhas do TOC; um desenho em curso é cancelado antes.
        /// </summary>
        internal static void Redesenha(SharpMapTOC toc)
        {
            toc.OrdenaMapa();
            if (toc.mapImage.IsRenderering)
                toc.mapImage.CancelRenderer();
            toc.mapImage.Refresh();
        }
    }

    /// <summary>
    /// Desce o layer activo uma linha no TOC.
    /// </summary>
    public class MoveLayerDown : BaseCommand
    {
        public override void OnClick()
        {
            MoveLayerUp.Move(app.mapaActivo.TOC, 1);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerActivo;
        }
    }

    /// <summary>
    /// Acrescenta ao mapa uma cópia do layer activo, "Copia de" e o nome dele.
    /// </summary>
    public class LayerDuplicate : BaseCommand
    {
        public override void OnClick()
        {
            IVSLayer lyr = app.mapaActivo.TOC.LayerActivo.Vslyr;
            LayerFactory.DuplicaLayer(lyr, Mensagens.CopiaDe + " " + lyr.LayerName, app, app.mapaActivo);
            MoveLayerUp.Redesenha(app.mapaActivo.TOC);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerActivo;
        }
    }
}
