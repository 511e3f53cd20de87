using System;
namespace RenleVan.Core
{
	/// <summary>
	/// Interface que representa MainForm vista do lado dos plugins
	/// </summary>
	public interface IMainForm{

		/// <summary>
		/// Acciona a adição de um mapa
		/// </summary>
		void AdicionaMapa (IFrmMapa fm);
		/// <summary>
		/// Acciona a remoção de um mapa
		/// </summary>
		void RemoveMapa (IFrmMapa fm);
        
		/// <summary>
		/// Fecha todos os mapas abertos
		/// </summary>
		void LimpaMapas();
		/// <summary>
		/// Muda a ordem dos mapas por uma certa ordem.
		/// </summary>
		void OrdenaMapas (IFrmMapa[] mapas);
		/// <summary>
		/// Informa pluginmanger, que foram adiconados ao ponto da versao, o qual é apresentado no splashscreen.
		/// </summary>
		void AdicionaVersaoSplash(string nome, Type tipo);
        /// <summary>
        /// Indica o titulo da janela
        /// </summary>
        string Titulo { set; }
	}
}
