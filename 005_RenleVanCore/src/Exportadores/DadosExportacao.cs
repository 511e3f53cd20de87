/*
 * Holds the settings for one layer export: the source layer, the destination layer info, the
 * geometry type, whether to replace existing rows and whether to export every row or only the
 * selection. Executa passes the object itself to the chosen exporter, which reads these fields.
 */
using System;
using System.Windows.Forms;
using OSGeo.OGR;
using SharpMap;
using SharpMap.Geometries;
using SharpMap.Data;
using RenleVan;
using RenleVan.Core.Layers;
namespace RenleVan.Core.Exportadores
{
    public class DadosExportacao
    {
        public IApplicationUI app;
        
        public IExportador Exportador;
        public IVSVectorLayer LyrOrigem;
        public Boolean SoEstrutura = false;
        public Boolean TodosOsDados = true;
        public IVSLayerInfo LyrInfoDestino;
        public ProgressBar Progress;
        
        public Boolean Substituir = true;
        public String Projeccao = "";
        public FeatureDataTable DataTable = null;
        public wkbGeometryType TipoGeometria;
        public  DadosExportacao(IApplicationUI app)
        {
            this.app = app;
        }
        
        /// <summary>
        /// Exportador must be set first; the exporter's result is returned unchanged.
        /// </summary>
        public bool Executa()
        {
            return Exportador.Executa(this);
        }
    }
}
