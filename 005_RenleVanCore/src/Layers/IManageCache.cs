/*
 * Exposes an LRU cache of feature items keyed by long ids.
 */
using Parser;

namespace RenleVan.Core.Layers
{
    public interface IManageCache 
    {
        LRUCache<long, FeatureCacheItem> Cache { get; }
    }    
}
