// Placeholder until its job is written: only the members its callers use.
using RenleVan.Core.UI;

namespace RenleVan.UI
{
    public class LayerProperties : BaseCommand { }
    public class ZoomToLayer : BaseCommand { }
    public class RemoveData : BaseCommand { }
    public class MoveLayerUp : BaseCommand { }
    public class MoveLayerDown : BaseCommand { }
    public class LayerDuplicate : BaseCommand { }
}
