/*
 * Ribbon drop-down that lists the active map's bookmarks and zooms to one when it is picked.
 * GetCustomComponent builds the button, and each mouse enter rebuilds the items from the map's
 * Bookmarks, so the list shows bookmarks added since the last hover. Each item carries its
 * Bookmark in Tag, which bt_Click reads to zoom the map image to that bookmark's point and zoom.
 */
using System;
using System.Windows.Forms ;
using System.IO;
using RenleVan.Core;
using RenleVan.Core.UI;


namespace RenleVan.UI
{
    class BookmarkConsultar : BaseCommand 
    {
        /// <summary>
        /// Set only in GetCustomComponent, so the handlers below need that call to have happened
        /// first.
        /// </summary>
        private RibbonButton rb;

        public BookmarkConsultar()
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
            m_CondicaoActivo = CondicoesActivo.AplicacaoAberta | CondicoesActivo.MapaActivo;
        }

        public override object[] GetCustomComponent()
        {
            // criação do Butão principal
            rb = new RibbonButton();
            rb.Text = Caption;
            rb.Style = RibbonButtonStyle.DropDown;
            rb.MaxSizeMode =RibbonElementSizeMode.Medium;
            rb.MinSizeMode = RibbonElementSizeMode.Medium;

            // para que "apanhe" o evento DropDownShowing
            rb.DropDownItems.Add(new RibbonButton());
            rb.DropDownItems.Add(new RibbonButton());
            rb.MouseEnter += new MouseEventHandler(rb_MouseEnter);
            // fim
            rb.Image = LoadBitmap(Path.GetDirectoryName(Application.ExecutablePath) + @"\UI\bts\25marcadores.png");
            rb.Tag = this;
            return new RibbonItem[] { rb };
        }

        void rb_MouseEnter(object sender, MouseEventArgs e)
        {
            // The rebuild runs on hover with null sender and arguments, which it does not use.
            rb_DropDownShowing(null, null);
        }

        void rb_DropDownShowing(object sender, EventArgs e)
        {
            // Items are cleared first, so with no map the drop-down is empty and with zero
            // bookmarks it holds a single message item.
            rb.DropDownItems.Clear();
            if (app == null || app.mapaActivo == null) return;
            if (app.mapaActivo.Bookmarks.Count == 0)
            {
                rb.DropDownItems.Add(new RibbonButton(Mensagens.SemMarcadores));
                return;
            }
            foreach (Bookmark b in app.mapaActivo.Bookmarks)
            {
                RibbonButton r = new RibbonButton();
                r.Text = b.ToString();
                r.Tag = b;
                r.Click += new EventHandler(bt_Click);
                rb.DropDownItems.Add(r);
            }
        }private void bt_Click(object sender, EventArgs e)
        {
            Bookmark b = (sender as RibbonButton).Tag as Bookmark;
            app.mapaActivo.MapImage.ZoomTo(b.ponto, b.zoom);
        }

    }
}
