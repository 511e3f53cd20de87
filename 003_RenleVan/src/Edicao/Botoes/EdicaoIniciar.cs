/*
 * Toggles editing of the active map's current layer from one ribbon button. A click either starts
 * a session through the map form's edit engine or ends it, asking whether to save. The Enabled
 * setter copies the command's state onto the associated ribbon button, and _forcaDesligar lets
 * callers hold both disabled. ConfiguraBotao switches the button caption between finish and start
 * to match the session state.
 */
using RenleVan.Core.UI;
using System.Windows.Forms;

namespace RenleVan.Edicao.Botoes
{
    class EdicaoIniciar : BaseCommand
    {
        /// <summary>
        /// While true, every assignment to Enabled turns the command and its button off, whatever
        /// value is passed.
        /// </summary>
        internal bool _forcaDesligar = false;

        public EdicaoIniciar()
            : base()
        {
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (_forcaDesligar)
                {
                    base.Enabled = false;
                    (AssociatedComponent as RibbonButton).Enabled = false;
                }
                else
                {
                    base.Enabled = value;
                    (AssociatedComponent as RibbonButton).Enabled = value;
                }   
            }
        }

        public override void OnClick()
        {
            if (app.mapaActivo != null)
            {
                MotorEdicao me = (app.mapaActivo as FrmMapa).mEdicao;
                if (me.EmEdicao)
                {
                    // A Yes answer becomes true for the save argument, so changes are kept only
                    // when the user confirms; the map image is refreshed after the session ends.
                    me.TerminaEdicao(me._DSEdicao,  DialogResult.Yes == MessageBox.Show(Mensagens.DesejaGravarAlteracoes,
                        Mensagens.Edicao, MessageBoxButtons.YesNo));
                    app.mapaActivo.MapImage.Refresh();
                }
                else
                {
                    me.IniciaEdicao(app as ApplicationUI, app.mapaActivo.TOC.LayerActivo, this);
                }
            }
        }

        internal void ConfiguraBotao(bool EmEdicao)
        {
            RibbonButton rb = AssociatedComponent as RibbonButton ;
            if (EmEdicao)
            {
                rb.Text = Mensagens.Terminar;
            }
            else
            {
                rb.Text = Mensagens.Iniciar;
            }
        }

        public override void Init()
        {
            base.Init();
            m_CondicaoActivo = CondicoesActivo.LayerEditavel;
        }
    }
}
