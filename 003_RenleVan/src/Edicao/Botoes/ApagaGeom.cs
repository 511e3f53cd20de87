/*
 * Command that deletes the selected geometries from the active map's edit layer. ActualizaEstado
 * enables the linked ribbon button only when the command is enabled and the editing engine reports
 * podeApagar. OnClick deletes each selected row that has a geometry from the edit data source,
 * removes it from the selection, and then redraws the edit layer and any label layer it has.
 */
using System.Collections.Generic;
using RenleVan.Core.UI;

using SharpMap.Data;
using SharpMap.Layers;
using RenleVan.Base;

namespace RenleVan.Edicao.Botoes
{
    public class ApagaGeom : BaseCommand
    {
        public ApagaGeom()
            { }

        public override void ActualizaEstado()
        {
            base.ActualizaEstado();
            bool activo = Enabled && (app.mapaActivo as FrmMapa).mEdicao.podeApagar;
            if (AssociatedComponent is System.Windows.Forms.RibbonButton)
            {
                System.Windows.Forms.RibbonButton b = AssociatedComponent as System.Windows.Forms.RibbonButton;
                // The button is written only when its state changes, which avoids needless
                // redraws.
                if (b.Enabled != activo) b.Enabled = activo;
            }
        }

        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                FeatureDataRow fEscolhida;
                MotorEdicao me = (app.mapaActivo as FrmMapa).mEdicao;
                // Removing an item shifts the later ones down, so n is stepped back to read the
                // same index again. For example, with selection [A,B], deleting A at n=0 leaves
                // [B], and n returns to 0. Rows without a geometry stay selected and are skipped.
                for (int n = 0; n < me.Selecionados.Count; n++)
                {
                    fEscolhida = (app.mapaActivo as FrmMapa).mEdicao.Selecionados[n] as FeatureDataRow;
                    if (fEscolhida.Geometry != null)
                    {
                        me._DSEdicao.Delete(fEscolhida.OID);
                        me.Selecionados.Remove(fEscolhida);
                        n--;
                    }
                }

                me.mapBox.Refresh(me.LayerEdicao);
                if (me.LayerEdicao.LayerRotulo != null)
                {
                    me.mapBox.Refresh(me.LayerEdicao.LayerRotulo);
                }
            }
            
        }

        public override void Init()
        {
            base.Init();
            // The command is shown as active only while some geometry is selected.
            m_CondicaoActivo = CondicoesActivo.ExisteGeometriaSelecionada;
            
        }
        
    }
}
