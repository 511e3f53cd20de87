using System.Runtime.CompilerServices;

// The tests reach the internal feature cache (LRUCache) and vector layer directly.
[assembly: InternalsVisibleTo("RenleVan.Tests")]
