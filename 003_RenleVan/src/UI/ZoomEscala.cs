/*
 * Ribbon double button that zooms the active map to a preset scale. GetCustomComponent builds the
 * button and fills two lists from the application's EscalasPredefinidas: ribbon drop-down items
 * and composite menu items on bt2. Each composite item keeps its matching ribbon button in
 * SystemReference and clicks it when activated. Both lists therefore end in bt_Click, which zooms
 * to the integer scale in the button's Tag.
 */
using System;
using System.Collections.Generic;
using RenleVan.Core.UI;
using Qios.DevSuite.Components;
using System.Windows.Forms;
using RenleVan.Base;

namespace RenleVan.UI
{
    class ZoomEscala : BaseCommand
    {
        /// <summary>
        /// Created in GetCustomComponent; CriaLista and the handlers depend on it.
        /// </summary>
        private RibbonDoubleButton rb;
        public ZoomEscala()
            : base()
        {

        }
        public override void OnClick()
        {

        }

        public override void Init()
        {
            base.Init();
            m_CustomComponent = true;
            m_CondicaoActivo = CondicoesActivo.MapaActivo;
        }

        public override object[] GetCustomComponent()
        {
            rb = new RibbonDoubleButton();
            rb.Text = Caption;
            rb.Style = RibbonButtonStyle.DropDown;
            rb.DropDownArrowDirection = RibbonArrowDirection.Right;
            rb.DropDownArrowSize = new System.Drawing.Size(5, 3);
            rb.Value = null;
            rb.ToolTip = null;
            rb.ToolTipImage = null;
            rb.ToolTipTitle = null;
            rb.Image = rb.SmallImage = m_Bitmap;
            rb.Tag = this;
            CriaLista();
            return new RibbonItem[] { rb };
        }

        private void CriaLista()
        {
            // Both lists are cleared before refilling, so a second call does not duplicate
            // entries.
            rb.DropDownItems.Clear();
            rb.bt2.ChildItems.Clear();
            // app must be an ApplicationUI, and an empty scale list leaves both menus empty.
            List<int> escalas = (app as ApplicationUI).EscalasPredefinidas;
            foreach (int escala in escalas)
            {
                AdicionaBotaoLista(escala);
            }
        }

        private void AdicionaBotaoLista(int escala)
        {
            // botão para Menu
            RibbonButton r1 = new RibbonButton();
            // A scale of 25000 is shown as 1:25000 and stored as the int 25000 in Tag for
            // bt_Click.
            r1.Text = "1:" + escala;
            r1.Tag = escala;
            r1.DropDownArrowSize = new System.Drawing.Size(5, 3);
            r1.DropDownArrowDirection = RibbonArrowDirection.Left;
            r1.Style = RibbonButtonStyle.Normal;
            r1.Click += new EventHandler(bt_Click);
            rb.DropDownItems.Add(r1);

            // Botão para SplitMenuButton no ribbon (10/9/2010)
            QCompositeMenuItem qc = new QCompositeMenuItem();
            qc.Title = r1.Text;
            qc.SystemReference = r1;
            qc.ItemActivated += new QCompositeEventHandler(ci_ItemActivated);
            rb.bt2.ChildItems.Add(qc);
        }

        void ci_ItemActivated(object sender, QCompositeEventArgs e)
        {
            try
            {
                QCompositeMenuItem qc = sender as QCompositeMenuItem;
                RibbonButton r1 = qc.SystemReference as RibbonButton;
                // Routes through the ribbon button so both menus share one zoom path; failures are
                // shown, not thrown.
                r1.OnClick(null);
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }


        private void bt_Click(object sender, EventArgs e)
        {
            try
            {
                if (app.mapaActivo != null)
                {
                    // Tag is cast back to int, which matches how AdicionaBotaoLista stores it.
                    app.mapaActivo.MapImage.ZoomEscala((int)(sender as RibbonButton).Tag);
                }
            }
            catch (Exception ex)
            {
                FrmException.Show(ex);
            }
        }


    }
}
