/*
 * Command that finishes the edit function running on the active map. Message and Caption both add
 * the active tool's message when it is not null or empty. Enable switches this command and the
 * start-editing command in opposite directions, then refreshes the state and puts the map's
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
    public class Concluir : BaseCommand
    {


        public override void OnClick()
        {
            // Nothing happens without an active map and an active edit function.
            if (app.mapaActivo != null && (app.mapaActivo as FrmMapa).mEdicao.FuncaoActiva != null)
            {
                (app.mapaActivo as FrmMapa).mEdicao.FuncaoActiva.Concluir((app.mapaActivo as FrmMapa).mEdicao);
            }
            
        }

        public override string Message
        {
            get
            {
                string cr = m_Message;
                // The active tool is read through a BaseCommand cast. A null or empty tool message
                // leaves m_Message unchanged.
                if (app.ActiveTool != null && (app.ActiveTool as BaseCommand).Message != null
                      && !"".Equals((app.ActiveTool as BaseCommand).Message))
                {
                    cr += " " + (app.ActiveTool as BaseCommand).Message;
                }
                return cr;
            }
        }

        public override string Caption
        {
            get
            {
                string cr = base.Caption;
                 if (app.ActiveTool != null && (app.ActiveTool as BaseCommand).Message != null
                       && !"".Equals((app.ActiveTool as BaseCommand).Message))
                {
                    cr += " " + (app.ActiveTool as BaseCommand).Message;
                }
                return cr;
            }
        }


        public void Enable(bool val)
        {
            Enabled = val;
            // While Concluir is enabled, the shared start-editing command is forced off and
            // disabled. Disabling Concluir releases that command and enables it again.
            MotorEdicao.cmdEdicaoIniciar._forcaDesligar = val;
            MotorEdicao.cmdEdicaoIniciar.Enabled = !Enabled;
            ActualizaEstado();
           
            (app.mapaActivo as FrmMapa).SetContextMenuMode(ContextMenuMode.Edicao);
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.DataFrameExistente;
            m_Enabled = false;
            // Both the field and the property are set to false, so the command starts disabled,
            // together with any side effects of the Enabled setter.
            Enabled = false;
        }

    }
}
