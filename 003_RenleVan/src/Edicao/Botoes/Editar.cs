/*
 * Provides ribbon commands and a map tool for editing on the active map, all working through the
 * mEdicao object of the active FrmMapa. Editar makes itself the map's active tool and passes mouse
 * down, up, move and leave events on to mEdicao. While Editar is active, the ribbon button of
 * mEdicao's current function (cmdFuncaoActiva) is shown checked. EditarAtributos opens a form over
 * mEdicao. Dividir and Reshape hand themselves to mEdicao through SetFuncao and supply a new
 * FDividir or FReshape through GetFuncao.
 */
using System;
using System.Windows.Forms;
using SharpMap.Geometries;
using RenleVan.Core.MapControl;
using RenleVan.Core.UI;
using RenleVan.Core;
using RenleVan.Edicao.Funcoes;
using SharpMap.Layers;


namespace RenleVan.Edicao.Botoes
{
    public class Editar : BaseTool, IMapTool
    {
        public Editar()
        {

        }

        public override void OnClick()
        {
            // With no active map the click does nothing.
            if (app.mapaActivo != null)
                app.mapaActivo.MapImage.ActiveTool = this;
        }

        public override void Activate()
        {
            base.Activate();
            // Checks the ribbon button of the current edit function. It is skipped when there is
            // no map, no mEdicao or no function set.
            if (app.mapaActivo != null && (app.mapaActivo as FrmMapa).mEdicao != null && (app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva != null)
                ((app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva.AssociatedComponent as RibbonButton).Checked = true;
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Mirrors Activate by unchecking that same button.
            if (app.mapaActivo != null && (app.mapaActivo as FrmMapa).mEdicao != null && (app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva != null)
                ((app.mapaActivo as FrmMapa).mEdicao.cmdFuncaoActiva.AssociatedComponent as RibbonButton).Checked = false;
        }

        public override void Init()
        {
            base.Init();
            // Init records the CondicoesActivo value this tool is tied to, here MapaValido.
            m_CondicaoActivo = CondicoesActivo.MapaValido;
        }



        public override void OnMouseLeave(EventArgs e)
        {

            // Mouse leave reaches mEdicao through this override, because the IMapTool MouseLeave
            // below is empty.
            if (app.mapaActivo != null)
                (app.mapaActivo as FrmMapa).mEdicao.MouseLeave(e);
        }

        #region IMapTool Members

        /// <summary>
        /// The point comes first and the event args second, which is the order mEdicao.MouseDown
        /// takes.
        /// </summary>
        public void MouseDown(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
            if (app.mapaActivo != null)
                (app.mapaActivo as FrmMapa).mEdicao.MouseDown(pt, e);
        }

        public void MouseUp(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
            if (app.mapaActivo != null)
                (app.mapaActivo as FrmMapa).mEdicao.MouseUp(pt, e);
        }

        public void MouseMove(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
            if (app.mapaActivo != null)
                (app.mapaActivo as FrmMapa).mEdicao.MouseMove(pt, e);

        }

        /// <summary>
        /// Wheel and enter events are not passed on to mEdicao.
        /// </summary>
        public void MouseWheel(IMapControl mapControl, MouseEventArgs e, Point pt)
        {
        }
        public void MouseEnter(IMapControl mapControl)
        {
        }
        public void MouseLeave(IMapControl mapControl)
        {
        }
        public Cursor MapCursor
        {
            // The cursor stays the default while this tool is active.
            get { return Cursors.Default; }
        }
        #endregion
    }
    public class EditarAtributos : BaseCommand
    {
        public EditarAtributos()
        {
        }

        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {

                // Each click builds a new form, and Mostra gives it the active map's mEdicao.
                FrmEditarSeleccionados f = new FrmEditarSeleccionados();


                f.Mostra((app.mapaActivo as FrmMapa).mEdicao);
            }
        }

        public override void Init()
        {
            base.Init();
            // The condition for this command is Seleccionado.
            m_CondicaoActivo = CondicoesActivo.Seleccionado;
        }
    }
    public class Dividir : BaseCommand, IEditCommand
    {
        public Dividir()
        {

        }

        public override void OnClick()
        {
            // Hands this command to mEdicao. Each call to GetFuncao returns a fresh FDividir.
            if (app.mapaActivo != null)
            {


                (app.mapaActivo as FrmMapa).mEdicao.SetFuncao(this);
            }
        }

        public override void Init()
        {
            base.Init();
            // Dividir and Reshape share the multiplo condition.
            m_CondicaoActivo = CondicoesActivo.multiplo;
        }

        #region IEditCommand Members

        public IFuncaoEdicao GetFuncao()
        {
            return new FDividir();
        }

        #endregion
    }
    public class Reshape : BaseCommand, IEditCommand
    {
        public Reshape()
        {

        }

        public override void OnClick()
        {
            // Works like Dividir, but GetFuncao yields a new FReshape each time.
            if (app.mapaActivo != null)
            {


                (app.mapaActivo as FrmMapa).mEdicao.SetFuncao(this);
            }
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.multiplo;
        }
        #region IEditCommand Members

        public IFuncaoEdicao GetFuncao()
        {
            return new FReshape();
        }

        #endregion
    }
}
