using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using RenleVan.Core.Layers;

namespace RenleVan.Core.UI
{
    /// <summary>
    /// Base dos comandos da aplicação. Os textos (Caption, Message, Category, SubCategory,
    /// ContextCaption, Tooltip) vêm do recurso "RenleVan.UI.UI" do assembly do comando, com a
    /// chave "NomeDaClasse_Propriedade". O estado activo segue m_CondicaoActivo.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        /// <summary>
        /// Pergunta à aplicação se o comando pode estar activo na condição indicada; qualquer
        /// subscritor que responda false desactiva o comando.
        /// </summary>
        public delegate bool QueryActivoHandler(BaseCommand comando, CondicoesActivo condicao);

        /// <summary>
        /// Lançado sempre que o estado activo do comando é calculado.
        /// </summary>
        public event QueryActivoHandler QueryActivo;

        /// <summary>
        /// Nome do recurso de textos da interface (ficheiro UI.resx do programa).
        /// </summary>
        private const string NomeRecursoUI = "RenleVan.UI.UI";

        // Um ResourceManager por assembly; null quando o assembly não tem o recurso.
        private static Dictionary<Assembly, ResourceManager> recursos = new Dictionary<Assembly, ResourceManager>();

        protected IApplicationUI app;
        protected CondicoesActivo m_CondicaoActivo = CondicoesActivo.Sempre;
        protected bool m_CustomComponent = false;
        protected Bitmap m_Bitmap = null;
        protected bool m_Enabled = true;
        protected bool m_Checked = false;
        protected bool m_Visivel = true;
        protected bool m_ShowCaption = true;
        protected string m_Caption;
        protected string m_ContextCaption;
        protected string m_Message;
        protected string m_Category;
        protected string m_SubCategory;
        protected string m_Tooltip;

        private Component _AssociatedComponent;

        protected BaseCommand()
        {
            string nome = GetType().Name;
            m_Caption = LeTexto(nome + "_Caption");
            if (m_Caption == null)
                m_Caption = nome;
            m_ContextCaption = LeTexto(nome + "_ContextCaption");
            m_Message = LeTexto(nome + "_Message") ?? "";
            m_Category = LeTexto(nome + "_Category") ?? "";
            m_SubCategory = LeTexto(nome + "_SubCategory") ?? "";
            m_Tooltip = LeTexto(nome + "_Tooltip");
        }

        /// <summary>
        /// Lê um texto do recurso de interface do assembly da classe concreta; devolve null
        /// se o recurso ou a chave não existirem.
        /// </summary>
        private string LeTexto(string chave)
        {
            try
            {
                ResourceManager rm = GetResourceManager(GetType().Assembly);
                if (rm == null)
                    return null;
                return rm.GetString(chave);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ResourceManager GetResourceManager(Assembly asm)
        {
            lock (recursos)
            {
                ResourceManager rm;
                if (!recursos.TryGetValue(asm, out rm))
                {
                    rm = null;
                    // Procura pelo nome no manifesto, para que a falta do recurso não lance
                    // MissingManifestResourceException em cada leitura.
                    foreach (string n in asm.GetManifestResourceNames())
                    {
                        if (n == NomeRecursoUI + ".resources")
                        {
                            rm = new ResourceManager(NomeRecursoUI, asm);
                            break;
                        }
                    }
                    recursos[asm] = rm;
                }
                return rm;
            }
        }

        #region ICommand

        public virtual Bitmap Bitmap
        {
            get { return m_Bitmap; }
        }

        public virtual string Caption
        {
            get { return m_Caption; }
        }

        /// <summary>
        /// Sem texto próprio para os menus de contexto usa o Caption.
        /// </summary>
        public virtual string ContextCaption
        {
            get { return string.IsNullOrEmpty(m_ContextCaption) ? Caption : m_ContextCaption; }
        }

        public virtual string Category
        {
            get { return m_Category; }
            set { m_Category = value; }
        }

        public virtual string SubCategory
        {
            get { return m_SubCategory; }
            set { m_SubCategory = value; }
        }

        public virtual bool Checked
        {
            get { return m_Checked; }
        }

        /// <summary>
        /// Activo quando m_Enabled é true e a condição m_CondicaoActivo se verifica no estado
        /// actual da aplicação. A escrita só altera m_Enabled.
        /// </summary>
        public virtual bool Enabled
        {
            get { return m_Enabled && CondicaoVerificada(); }
            set { m_Enabled = value; }
        }

        public virtual bool Visivel
        {
            get { return m_Visivel; }
            set { m_Visivel = value; }
        }

        public virtual string Message
        {
            get { return m_Message; }
        }

        /// <summary>
        /// Nome completo da classe, a chave com que a aplicação regista os comandos.
        /// </summary>
        public virtual string Name
        {
            get { return GetType().FullName; }
        }

        /// <summary>
        /// Sem texto próprio usa a Message, e sem esta o Caption.
        /// </summary>
        public virtual string Tooltip
        {
            get
            {
                if (!string.IsNullOrEmpty(m_Tooltip))
                    return m_Tooltip;
                if (!string.IsNullOrEmpty(Message))
                    return Message;
                return Caption;
            }
        }

        public virtual bool CustomComponent
        {
            get { return m_CustomComponent; }
        }

        public virtual bool ShowCaption
        {
            get { return m_ShowCaption; }
        }

        public virtual Component AssociatedComponent
        {
            get { return _AssociatedComponent; }
            set { _AssociatedComponent = value; }
        }

        /// <summary>
        /// Passa o estado activo e visível para o componente associado (botão ou item de menu).
        /// </summary>
        public virtual void ActualizaEstado()
        {
            if (_AssociatedComponent == null)
                return;
            bool activo = Enabled;
            if (_AssociatedComponent is ToolStripItem)
            {
                ToolStripItem ti = _AssociatedComponent as ToolStripItem;
                if (ti.Enabled != activo) ti.Enabled = activo;
                if (ti.Visible != m_Visivel) ti.Visible = m_Visivel;
            }
            else
            {
                // Outros componentes (botões do ribbon) por reflexão, pela propriedade Enabled.
                DefinePropriedade(_AssociatedComponent, "Enabled", activo);
            }
        }

        /// <summary>
        /// Acção do comando; por omissão não faz nada (comandos com componente próprio).
        /// </summary>
        public virtual void OnClick()
        {
        }

        /// <summary>
        /// Guarda a aplicação e inicializa o comando.
        /// </summary>
        public virtual void OnCreate(IApplicationUI application)
        {
            app = application;
            Init();
        }

        public virtual void Init()
        {
        }

        public virtual object[] GetCustomComponent()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Carrega uma imagem; um caminho relativo é tomado a partir da pasta do executável. Se o
        /// ficheiro não existir ou não for uma imagem devolve null.
        /// </summary>
        protected Bitmap LoadBitmap(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            try
            {
                string p = path.Replace('\\', Path.DirectorySeparatorChar);
                if (!Path.IsPathRooted(p))
                    p = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), p);
                if (!File.Exists(p))
                    return null;
                // Copia para não deixar o ficheiro bloqueado.
                using (Bitmap b = new Bitmap(p))
                {
                    return new Bitmap(b);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Escreve uma propriedade booleana de um componente, se ele a tiver.
        /// </summary>
        internal static void DefinePropriedade(object componente, string nome, bool valor)
        {
            if (componente == null)
                return;
            PropertyInfo pi = componente.GetType().GetProperty(nome, typeof(bool));
            if (pi != null && pi.CanWrite && pi.CanRead && (bool)pi.GetValue(componente, null) != valor)
                pi.SetValue(componente, valor, null);
        }

        /// <summary>
        /// A condição e os subscritores de QueryActivo permitem que o comando esteja activo.
        /// </summary>
        protected bool CondicaoVerificada()
        {
            if (!AvaliaCondicoes(m_CondicaoActivo))
                return false;
            if (QueryActivo != null)
            {
                foreach (QueryActivoHandler h in QueryActivo.GetInvocationList())
                {
                    if (!h(this, m_CondicaoActivo))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Num enum de flags uma combinação só se verifica se todas as suas condições se
        /// verificarem; caso contrário avalia-se o valor único.
        /// </summary>
        private bool AvaliaCondicoes(CondicoesActivo condicao)
        {
            if (typeof(CondicoesActivo).IsDefined(typeof(FlagsAttribute), false))
            {
                long bits = Convert.ToInt64(condicao);
                if (bits != 0 && !Enum.IsDefined(typeof(CondicoesActivo), condicao))
                {
                    foreach (CondicoesActivo c in Enum.GetValues(typeof(CondicoesActivo)))
                    {
                        long b = Convert.ToInt64(c);
                        if (b != 0 && (bits & b) == b && !AvaliaCondicao(c))
                            return false;
                    }
                    return true;
                }
            }
            return AvaliaCondicao(condicao);
        }

        /// <summary>
        /// Avalia uma condição no estado da aplicação: mapa activo, layer activo do TOC desse mapa,
        /// a sua selecção e o estado de edição do seu provider. Condições que o núcleo não conhece
        /// ficam a cargo dos subscritores de QueryActivo.
        /// </summary>
        protected virtual bool AvaliaCondicao(CondicoesActivo condicao)
        {
            switch (condicao)
            {
                case CondicoesActivo.Nunca:
                    return false;
                case CondicoesActivo.Sempre:
                case CondicoesActivo.Manual:
                case CondicoesActivo.AplicacaoAberta:
                case CondicoesActivo.Attivo:
                    return true;
            }
            IFrmMapa mapa = app != null ? app.mapaActivo : null;
            IVSLayer layer = null;
            if (mapa != null && mapa.TOC != null && mapa.TOC.LayerActivo != null)
                layer = mapa.TOC.LayerActivo.Vslyr;
            IVSVectorLayer vector = layer as IVSVectorLayer;
            IVSEditavel editavel = vector != null ? vector.DataSourceVS as IVSEditavel : null;
            bool emEdicao = editavel != null && editavel.EmEdicao;
            bool comSeleccao = vector != null && vector.Seleccao != null && vector.Seleccao.Count > 0;

            switch (condicao)
            {
                case CondicoesActivo.MapaActivo:
                case CondicoesActivo.DataFrameExistente:
                    return mapa != null;
                case CondicoesActivo.LayerSelecionado:
                    return vector != null;
                case CondicoesActivo.MapaActivoComLayers:
                    return mapa != null && mapa.TOC != null && mapa.TOC.lstLayers.Count > 0;
                case CondicoesActivo.LayerActivo:
                    return layer != null;
                case CondicoesActivo.LayerActivoVector:
                    return vector != null;
                case CondicoesActivo.LayerActivoVectorComSeleccao:
                    return comSeleccao;
                case CondicoesActivo.LayerActivoIVSEditavel:
                    return editavel != null;
                case CondicoesActivo.EdicaoActiva:
                    return emEdicao;
                case CondicoesActivo.EdicaoActivaPodeInserir:
                    return emEdicao && editavel.PodeInserir;
                case CondicoesActivo.EdicaoActivaPodeApagar:
                    return emEdicao && editavel.PodeApagar;
                case CondicoesActivo.EdicaoComRegistoSeleccionado:
                    return emEdicao && comSeleccao;
                case CondicoesActivo.EdicaoComRegistoSeleccionadoPodeApagar:
                    return emEdicao && comSeleccao && editavel.PodeApagar;
                case CondicoesActivo.EdicaoComRegistoSeleccionadoPolygonLine:
                    return emEdicao && comSeleccao && PoligonoOuLinha(editavel.TipoGeometria);
                default:
                    return true;
            }
        }

        private static bool PoligonoOuLinha(OSGeo.OGR.wkbGeometryType tipo)
        {
            string nome = tipo.ToString();
            return nome.Contains("Polygon") || nome.Contains("LineString") || nome.Contains("LinearRing");
        }
    }
}
