using RenleVan.Core.UI;
using System.Xml;
using RenleVan.Core.Layers;

namespace RenleVan.Core {
	/// <summary>
	/// A interface de vista da tabela de atributos
	/// : reflecte como um plugin consegue aceder ao que se passa
	/// </summary>
	public interface IAttributeTable {
		/// <summary>
		/// the main controller of the application
		/// </summary>
		IApplicationUI app { get; set; }
		/// <summary>
		/// The contextmenu for this attributte table
		/// </summary>
		ContextMenuUI ctxMenu { get; set; }
		/// <summary>
		/// the eventual layer that is beeing edited
		/// </summary>
		IVSVectorLayer LayerBase { get; set; }
		/// <summary>
		/// Returns the currently selected ID
		/// </summary>
		long IdActivo { get; }
		/// <summary>
		/// Method to show the attribute table
		/// </summary>
		void Mostra ();
		/// <summary>
		/// Method to close the attribute table
		/// </summary>
		void Fecha ();
		/// <summary>
		/// Updates the UI
		/// </summary>
		void Actualiza ();
		/// <summary>
		/// Carrega as preferencias de acordo com o ProjectFile
		/// </summary>
		void CarregaProjecto (XmlNode n);
		/// <summary>
		/// Method that writes project preferences to a XML file
		/// </summary>
		void GravaProjecto (XmlWriter wr);
		/// <summary>
		/// Refresh the selected layer
		/// </summary>
		void Refresh ();
		/// <summary>
		/// Indicates whether the attribute table was disposed
		/// </summary>
		bool IsDisposed { get; }
		/// <summary>
		/// Method to return the current FeatureDataRow
		/// </summary>
		SharpMap.Data.FeatureDataRow GetFeatureActiva ();
		/// <summary>
		/// Method to update de datagrid with the current Datasource
		/// </summary>
		void ActualizaDados ();
		/// <summary>
		/// Method to export the grid content to a XLS file
		/// </summary>
		bool ExportaXLS (string FileName);
	}
}
