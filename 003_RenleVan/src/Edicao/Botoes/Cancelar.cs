/*
 * Command that cancels the edit function running on the active map and redraws the map control. If
 * a click finds no active function, the command disables itself. Its caption adds the message of
 * the command behind the active function. Enable also updates the visible state and puts the map's
 * context menu in edit mode.
 */
using System;
using SharpMap.Data.Providers;
using RenleVan.Core.UI;
using SharpMap.Layers;
using SharpMap.Data;
using SharpMap.Rendering;
using SharpMap;
using RenleVan.Base;

namespace RenleVan.Edicao.Botoes
{
    public class Cancelar : BaseCommand
    {     
        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                // The active function gets the editing engine, so it can undo its own partial
                // work.
                if ((app.mapaActivo as FrmMapa).mEdicao.FuncaoActiva != null)
                {
                    (app.mapaActivo as FrmMapa).mEdicao.FuncaoActiva.Cancelar((app.mapaActivo as FrmMapa).mEdicao);
                    (app.mapaActivo as FrmMapa).mapControl1.Invalidate();
                }
                else
                {
                    // A click with nothing to cancel means the button is stale, so it turns itself
                    // off.
                    Enable(false);
                }
            }
            
        }

        public override string Message
        {
            get
            {
                return m_Message;
            }
        }

        public override string Caption
        {
            get
            {
                string cr = base.Caption;
                // Each link in the chain is checked for null before the message is read. A null or
                // empty message leaves the plain caption, such as "Cancelar" rather than "Cancelar
                // <message>".
                if (app.mapaActivo != null && (app.mapaActivo as FrmMapa).mEdicao != null
                    && (app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva != null
                    && ((app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva as BaseCommand).Message != null
                    && !"".Equals(((app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva as BaseCommand).Message))
                {
                    cr += " " + ((app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva as BaseCommand).Message;
                }
                return cr;
            }
        }

        public void Enable(bool val)
        {
            // The enabled flag is set before ActualizaEstado, so the refresh sees the new value.
            Enabled = val;
            ActualizaEstado();
            (app.mapaActivo as FrmMapa).SetContextMenuMode(ContextMenuMode.Edicao);
            
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.DataFrameExistente;
            // The command starts disabled until an edit function turns it on.
            m_Enabled = false;
        }

    }
}
