using RenleVan.Core.UI;
using System.Windows.Forms;
using System.Collections.Generic;
using RenleVan.Core;
using RenleVan.Core.Layers;
using RenleVan.Core.Plugin;
using RenleVan.Core.MapControl;
using System.Xml;
using Parser;
using SharpMap.Geometries;

namespace RenleVan.Core
{
	/// <summary>
	/// Esta interface define o metodos que representam a aplicacao do ponto de vista do plugins
	/// </summary>
	public interface IApplicationUI
	{
		/// <summary>
		/// Guarda o mapa que esta no topo (ou seja, escolhido como activo)
		/// </summary>
		IFrmMapa mapaActivo { get; set; }				
		/// <summary>
		/// Evento lançado qunado se muda o mapa escolhido como activo
		/// </summary>
		event MudaMapaActivoHandler OnMudaMapaActivo;
        
		/// <summary>
		/// Evento lançado quando existe um novo ponto do GPS
		/// </summary>
		event NovoPontoGPSHandler OnNovoPontoGPS;
		/// <summary>
		/// A lista de mapas que estão abertos para esta janela. Podem existir mais que um mapa aberto para cada window.
		/// </summary>
		List<IFrmMapa> Mapas { get; set; }
		/// <summary>
		/// A ultima ferramenta escolhida, ou a ferramenta activa
		/// </summary>
		BaseTool ActiveTool { get; set; }
		/// <summary>
		/// Retorna a main form da aplicação
		/// </summary>
		IMainForm MainForm { get;  }
		/// <summary>
		/// A toolStrip onde aparecem ferramentas extra.
		/// </summary>
		ToolStrip tlStrip { get; }
		/// <summary>
		/// a StatusStrip onde os pugins podem colocar a sua info
		/// </summary>
		StatusStrip stStrip { get; }
		/// <summary>
		/// Usar para adcicionar menus para a mainForm
		/// </summary>
		MenuStrip mnuStrip { get; }
		/// <summary>
		/// o gestor dos plugins carregados
		/// </summary>
		PluginManager Plugins {
			// Only a getter is exposed, so plugins can't replace the plugin manager.
			get;
		}
		/// <summary>
		/// Lista de escalas predefinidas
		/// </summary>
		List<int> EscalasPredefinidas { get; }
		/// <summary>
		/// Metodo para actualizar o estado da interface
		/// </summary>
		void ActualizaEstadoInterface ();
		/// <summary>
		/// Devolve o caminho do ficheiro de projecto correntemente carregado ou a ser gravado/carregado
		/// </summary>
		string FicheiroProjecto { get; set; }
		/// <summary>
		/// Metodo para gravar as localizacoes da aplicacao no ficheiro de projecto enviado
		/// </summary>
		XmlWriter GravaProjecto (XmlWriter wr);
		/// <summary>
		/// fecha todos os mapas abertos
		/// </summary>
		void LimpaMapas();
		/// <summary>
		/// Carrega os layers e mapas representados no ficheiro de projecto. COnsultar a documentacao do ficheiro de projecto para saber como os layers e mapas sao representados
		/// </summary>
		void CarregaProjecto (XmlNode node);

       /// <summary>
      /// Cria uma tabela de atributos especifica para uma datasource
      /// </summary>
		IAttributeTable CriaTabelaAtributos(Layers.IVSVectorLayer vectorVSLayer);
		/// <summary>
		/// Carrega os bounds de um windows form de acordo com o ficheiro de projecto
		/// </summary>
		void CarregaBounds (XmlNode n, Control c);
		/// <summary>
		/// Grava os bounds de um windows form para o ficheiro de projecto
		/// </summary>
		void GravaBounds (XmlWriter wr, Control c);
		/// <summary>
		/// Cria um botao para servir de acesso rapido a ferramenta pretendida
		/// </summary>
		void CriaBotao (ICommand c);
		/// <summary>
		/// Mostra a posicao (X, Y) numa barra de estado da aplicação
		/// </summary>
		void MostraCoords (Point WorldPos);
		/// <summary>
		/// Mostra a posicao do GPS numa barra de estado da aplicação
		/// </summary>
		void MostraCoordsGPS (Point coord);
		/// <summary>
		/// Mostra um medidor de distancias numa barra-de-estado
		/// </summary>
		void MostraMedidas (double segmentLength, double totalLength, double area, double comprimentoSegmento);
		/// <summary>
		/// Mostra uma mensagem na barra de estado (status messages)
		/// </summary>
		void MostraMensagem (string msg);
		/// <summary>
		/// Retorna as queries carregdas no Init
		/// </summary>
		Dictionary<string, List<Query>> Queries { get; }
        /// <summary>
        /// connection string para a base de dados gerada na actividade da aplicação
        /// </summary>
        string ConStrGPS { get; set; }
    }

    /// <summary>
    /// Esta interface define o metodos que representam a aplicacao do ponto de vista do plugins
    /// </summary>
    public interface IApplicationUI2 : IApplicationUI
    {
         /// <summary>
        /// Lista de exportadores
        /// </summary>
        List<RenleVan.Core.Exportadores.IExportador> ListaExportadores { get; }
        /// <summary>
        /// Coloca o texto na statusbar 'user'
        /// </summary>
        /// <param name="idx">Posição</param>
        /// <param name="texto">Texto a colocar</param>
        void MostraStatusUser(int idx, string texto);
        /// <summary>
        /// Mostra ou esconde a progress Bar
        /// </summary>
        /// <param name="visivel">true casao para mostrar a bar, false para esconder</param>
        void MostraStatusProgressBar(bool visivel);
        /// <summary>
        /// Indica o valor maximo da progress bar
        /// </summary>
        void SetStatusProgressBarMax(int value);
        /// <summary>
        /// Indica o valor da posição da progress bar
        /// </summary>
        void SetStatusProgressBarPosition(int value);

        /// <summary>
        /// Determina se esta em modo de debug GPS, ou seja grava em ficheiro a recepção dos dados
        /// </summary>
        bool Debug_GPS { get; set; }

       
        /// <summary>
        /// Constroi o caminho onde vai ser gravado o ficheiro de debug do GPS
        /// </summary>
        string Debug_GPS_Path { get; set; }
    }

    /// <summary>
    /// Delegate do evento de mudança do mapa activo
    /// </summary>
    public delegate void MudaMapaActivoHandler(IFrmMapa antigo, IFrmMapa novo);

    /// <summary>
    /// Delegate do evento de novo ponto do GPS
    /// </summary>
    public delegate void NovoPontoGPSHandler(Point coord);
}
