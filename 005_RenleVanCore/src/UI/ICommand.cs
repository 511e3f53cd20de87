using System.ComponentModel;
using System.Drawing;
using RenleVan.Base;



namespace RenleVan.Core.UI
{
    /// <summary>
    /// Command Interface
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        ///  the image attached to the command
        /// </summary>
        Bitmap Bitmap { get; }


        /// <summary>
        ///  Caption of the command, the text on the button, the text on the menu.
        /// </summary>
        string Caption { get; }

        /// <summary>
        ///  Caption of the command in the context menus
        /// </summary>
        string ContextCaption { get; }

        /// <summary>
        ///  Category of the command, grouping of the commands in the toolbars
        /// </summary>
        string Category { get; set; }
        
        /// <summary>
        /// Groups commands within a Category.
        /// </summary>
        string SubCategory { get; set; }

        /// <summary>
        ///  whether the menu is checked
        /// </summary>
        bool Checked { get; }

        /// <summary>
        ///  whether the menu is enabled
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        ///  whether the item is visible
        /// </summary>
        bool Visivel { get; set; }

        /// <summary>
        ///  A short string describing the action that the command performs
        /// </summary>
        string Message { get; }

        /// <summary>
        ///  Unique name of the command
        /// </summary>
        string Name { get; }


        /// <summary>
        ///  The tooltip caption, that appears when you glide over th button(toolbar)
        /// </summary>
        string Tooltip { get; }

        /// <summary>
        /// Custom component, the button is hosted in a custom component
        /// </summary>
        bool CustomComponent { get; }


        /// <summary>
        /// Hide caption of the button when the component is in the icon form
        /// </summary>
        bool ShowCaption { get; }
        
        /// <summary>
        /// Toolbar or menu component that shows this command, used by ActualizaEstado to update it.
        /// </summary>
        System.ComponentModel.Component AssociatedComponent { get; set; }


        /// <summary>
        /// Updates il the state of the UI elements associated wit this command
        /// </summary>
        void ActualizaEstado();

        /// <summary>
        /// The action to perform when the button is clicked
        /// </summary>
        void OnClick();


        /// <summary>
        /// Initialize the command
        /// </summary>
        /// <param name="application"></param>
        void OnCreate(IApplicationUI application);

        /// <summary>
        /// Init is separate from OnCreate, which receives the application.
        /// </summary>
        void Init();
        /// <summary>
        /// Components to host when CustomComponent is true.
        /// </summary>
        object[] GetCustomComponent();
    }
}
