// Replacement for SharpMap, written from this project's calls: namespaces the project only names in using directives.
namespace SharpMap.Forms
{
    internal class NamespaceMarker
    {
    }
}

namespace SharpMap.Extensions.IO
{
    internal class NamespaceMarker
    {
    }
}

namespace SharpMap.Rendering.Symbolizer
{
    internal class NamespaceMarker
    {
    }
}

namespace SharpMap.Rendering.Decoration.Hatch
{
    internal class NamespaceMarker
    {
    }
}
