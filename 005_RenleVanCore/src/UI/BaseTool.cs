using System;
using System.Windows.Forms;
using SharpMap.Geometries;

namespace RenleVan.Core.UI
{
    /// <summary>
    /// Base das ferramentas: um comando que, enquanto é a ferramenta activa da aplicação,
    /// recebe o rato e o teclado do mapa. Por omissão os eventos não fazem nada.
    /// </summary>
    public abstract class BaseTool : BaseCommand, ITool
    {
        protected BaseTool()
            : base()
        {
        }

        /// <summary>
        /// A ferramenta fica marcada (Checked) e o componente associado mostra-o.
        /// </summary>
        public virtual void Activate()
        {
            m_Checked = true;
            DefinePropriedade(AssociatedComponent, "Checked", true);
        }

        public virtual void Deactivate()
        {
            m_Checked = false;
            DefinePropriedade(AssociatedComponent, "Checked", false);
        }

        public virtual void OnContextMenu(int x, int y)
        {
        }

        public virtual void OnDblClick()
        {
        }

        public virtual void OnKeyDown(Keys keyCode, bool shift)
        {
        }

        public virtual void OnMouseDown(Point WorldPos, MouseEventArgs ImagePos)
        {
        }

        public virtual void OnMouseMove(Point WorldPos, MouseEventArgs ImagePos)
        {
        }

        public virtual void OnMouseUp(Point WorldPos, MouseEventArgs ImagePos)
        {
        }

        public virtual void OnMouseLeave(EventArgs e)
        {
        }
    }
}
