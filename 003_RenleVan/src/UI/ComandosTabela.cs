// Placeholder until its job is written: only the members its callers use.
using RenleVan.Core.UI;
using RenleVan.Core.Layers;

namespace RenleVan.UI
{
    public class PanRegistoActivo : BaseCommand { public PanRegistoActivo(IVSVectorLayer lyr) { } }
    public class IdentifySeleccionados : BaseCommand { public IdentifySeleccionados(IVSVectorLayer lyr) { } }
    public class ZoomSeleccionado : BaseCommand { public ZoomSeleccionado(IVSVectorLayer lyr) { } }
    public class ZoomRegistoActivo : BaseCommand { public ZoomRegistoActivo(IVSVectorLayer lyr) { } }
    public class EditarRegisto : BaseCommand { public EditarRegisto(IVSVectorLayer lyr) { } }
    public class ExportaTabelaXLS : BaseCommand { public ExportaTabelaXLS(IVSVectorLayer lyr) { } }
}
