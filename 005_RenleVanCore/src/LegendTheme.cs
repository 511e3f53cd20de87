using System;
using System.Collections.Generic;
using System.Drawing;
using RenleVan.Core.Layers;
using SharpMap.Data;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;

namespace RenleVan.Core
{
    /// <summary>
    /// Tema que a VectorLayerLegend põe na layer: as features seleccionadas saem com o estilo da
    /// selecção, as outras com o estilo da sua classe (Legend.Breaks pelo valor de
    /// Legend.FieldName) ou, sem classe, com o estilo base da legenda. Os estilos são criados uma
    /// vez; nas classes de intervalo a rampa de cores é dividida em Passos tons.
    /// </summary>
    internal class LegendTheme : ITheme
    {
        /// <summary>
        /// Número de tons em que a rampa de cada classe de intervalo é dividida.
        /// </summary>
        private const int Passos = 32;

        private IVSVectorLayer lyr;
        private Legend leg;
        private bool margem;
        private VectorStyle estiloBase;
        private VectorStyle estiloSeleccao;
        private Color corSelEstilo;
        private Dictionary<LegendBreak, VectorStyle[]> estilosClasse = new Dictionary<LegendBreak, VectorStyle[]>();

        /// <summary>
        /// margem diz se polígonos e pontos levam contorno (as linhas não o usam).
        /// </summary>
        public LegendTheme(IVSVectorLayer lyr, Legend leg, bool margem)
        {
            this.lyr = lyr;
            this.leg = leg;
            this.margem = margem;
            estiloBase = leg.CriaEstilo(margem);
        }

        /// <summary>
        /// O estilo base, que é também o Style da layer.
        /// </summary>
        public VectorStyle EstiloBase
        {
            get { return estiloBase; }
        }

        public IStyle GetStyle(FeatureDataRow row)
        {
            if (row == null)
                return estiloBase;

            if (lyr != null && lyr.Seleccao != null && lyr.Seleccao.Count > 0 && lyr.Seleccao.Contains(row.OID))
            {
                // A cor da selecção pode ser mudada nas propriedades do mapa sem voltar a aplicar a
                // legenda.
                if (estiloSeleccao == null || corSelEstilo != leg.corSel)
                {
                    corSelEstilo = leg.corSel;
                    estiloSeleccao = leg.CriaEstiloSeleccao();
                }
                return estiloSeleccao;
            }

            if (!leg.TemClasses || row.Table == null || !row.Table.Columns.Contains(leg.FieldName))
                return estiloBase;

            object valor = row[leg.FieldName];
            foreach (LegendBreak br in leg.Breaks)
            {
                double t;
                if (br.Contem(valor, out t))
                    return EstiloClasse(br, t);
            }
            return estiloBase;
        }

        private VectorStyle EstiloClasse(LegendBreak br, double t)
        {
            int i = br.ValorUnico ? 0 : (int)Math.Round(Math.Max(0, Math.Min(1, t)) * Passos);
            // O desenho pode correr noutra thread que não a da interface.
            lock (estilosClasse)
            {
                VectorStyle[] tons;
                if (!estilosClasse.TryGetValue(br, out tons))
                {
                    tons = new VectorStyle[Passos + 1];
                    estilosClasse[br] = tons;
                }
                if (tons[i] == null)
                    tons[i] = leg.CriaEstilo(br, (double)i / Passos, margem);
                return tons[i];
            }
        }
    }
}
