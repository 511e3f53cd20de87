using System;
using System.Collections.Generic;
using SharpMap.CoordinateSystems;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.UI;
using System.Windows.Forms;
using System.Xml;
using RenleVan.Core.MapControl;
using SharpMap.Geometries;

namespace RenleVan.Core
{
	/// <summary>
	/// Interface que exibe as acoes tomadas pela maineForm, tais como adiciona / remover layers, desenhar o mapa, etc.
	/// </summary>
	public interface IFrmMapa
	{
        /// <summary>
        /// Adds a command to this map's table-of-contents context menu.
        /// </summary>
        void AddTOCMenuItem(ICommand cmd);
		/// <summary>
		/// Metodo para carregar o mapa de acordo com o ficheiro de projecto
		/// Consultar a documentação de modo a perceber a estrutura do ficheiro de projecto
		/// </summary>
		/// <param name="no">Node que contem o nó deste mapa</param>
		void CarregaProjecto(XmlNode no);

		/// <summary>
		/// Metodo para gravar as preferencias deste mapa para o ficheiro de projecto
		/// </summary>
		XmlWriter GravaProjecto(XmlWriter wr);
		/// <summary>
		/// Metodo de inicialização do mapa.
		/// </summary>
		/// <param name="app">a referencia para o backend da aplicação</param>
		void Init(IApplicationUI app);
	
		/// <summary>
		/// Retorna referência para o TOC deste mapa
		/// </summary>
		SharpMapTOC TOC { get; }
		/// <summary>
		/// Retorna uma referencia para o MapControl deste mapa (Janela de visualizacao do mapa)
		/// </summary>
        IMapControl MapImage { get; }
		/// <summary>
		/// Tooltip interna de cada mapa. Existe uma por cada janela de mapa.
		/// </summary>
		ToolTip toolTip { get; set; }
		/// <summary>
		/// Sistema de coordenadas do mapa
		/// </summary>
		ICoordinateSystem CoordinateSystem { get; set; }
		/// <summary>
		/// Nome do mapa. Se não for especificado um nome, o sistema trata da sua atribuição
		/// </summary>
		string Nome { get; set; }
		/// <summary>
		/// Bookmarks deste mapa
		/// </summary>
		List<Bookmark> Bookmarks { get; set; }
		/// <summary>
		/// Refresca este mapa, ou seja, volta a carregar as influencias das layers e desenha.
		/// </summary>
		void Refresh();
		/// <summary>
		/// Referencia para o form mãe
		/// </summary>
		Control Parent { get; }
		/// <summary>
		/// Esta função serve para apresentar erros que tenham ocorrido numa layer neste dado mapa
		/// </summary>
		/// <param name="lyr">a camada</param>
		/// <param name="webEx">A exceção a ser exibida</param>
		void NotificaErro(IVSLayer lyr, Exception webEx);
		/// <summary>
		/// Devolve o valor da escala inteiria em que está
		/// </summary>
		double Escala { get; }
		/// <summary>
		/// Determina que o ponto é o ponto do GPS, e poder ser usado para centrar o mapa
		/// </summary>
		Point PontoGPS { get; set; }
		/// <summary>
		/// Método chamado quando acaba de ser descarregado o mapa
		/// </summary>
		void MapaDescarregado();
	}

	
	
}
