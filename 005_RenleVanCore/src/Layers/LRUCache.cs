/*
 * Keeps items in a size-bounded least-recently-used cache. A dictionary maps each key to a node of
 * a doubly linked list, whose head is the most recently added or read entry and whose tail is the
 * next one to evict. add and get move entries to the head, and deleteLRU drops entries from the
 * tail until currentSize, the sum of node sizes, fits maxSize. Items carrying an edit status are
 * also kept in ListaEditados, which eviction does not touch. Status is read through a cast to
 * FeatureCacheItem, so TItem must be that type.
 */
using System.Collections.Generic;

namespace RenleVan.Core.Layers
{
    public class LRUCache<TKey, TItem>
    {
        class Node
        {
            public Node prev;
            public Node next;

            public TKey key;
            public TItem item;
            public int size;
        };

        // Fields
        private int maxSize;
        private int currentSize;
        private Node head;
        private Node tail;
        /// <summary>
        /// When false, add skips eviction and the cache may grow past maxSize.
        /// </summary>
        private bool limiteCache = true;

        private System.Collections.Generic.Dictionary<TKey, Node> cache = new System.Collections.Generic.Dictionary<TKey, Node>();
 
        /// <summary>
        /// Holds edited items apart from the LRU list, so they stay reachable after they are
        /// evicted.
        /// </summary>
        internal System.Collections.Generic.Dictionary<TKey, TItem> ListaEditados = new System.Collections.Generic.Dictionary<TKey, TItem>();
        
        internal LRUCache(int maxSize)
        {
            this.maxSize = maxSize;
        }
        public int GetSize()
        {
            return this.currentSize;
        }


        public int GetMaxSize()
        {
            return this.maxSize;
        }


        /// <summary>
        /// Shrinking evicts from the tail. For example, with three entries of size 1 and a new
        /// maximum of 1, the two least recent entries are dropped.
        /// </summary>
        public void SetMaxsize(int size)
        {
            this.maxSize = size;
            while (this.currentSize > this.maxSize)
            {
                if (!this.deleteLRU())
                {
                    break;
                }
            }
        }

        internal void add(TKey key, TItem item)
        {
            add(key, item, 1);
        }

        internal void add(TKey key, TItem item, int size)
        {
            if (this.maxSize == 0)
            {
                return;
            }
            // Dictionary.Add throws if this key is already in ListaEditados, for instance when an
            // edited item is added a second time.
            if ((this.status(item)) != FeatureCacheItem.OperacaoEdicao.None )
            {
                ListaEditados.Add(key, item);
            }
            if (this.cache.ContainsKey(key))
            {
                // Removing the old entry first keeps currentSize correct when an existing key is
                // replaced.
                this.remove(key);
            }
            
            // Example: with maxSize 3, currentSize 3 and size 1, the tail is evicted once, giving
            // 2, and the new node fits. An item larger than maxSize empties the list and is then
            // not cached.
            if (this.currentSize + size > this.maxSize && this.limiteCache )
            {
                while (this.currentSize + size > this.maxSize)
                {   
                    if (!this.deleteLRU())
                    {
                        break;
                    }                    
                }             
                if (this.currentSize + size > this.maxSize)
                {
                    return;
                }
            }
            
            Node newNode = new Node();
            newNode.key = key;

            newNode.item = item;
            newNode.size = size;
            this.cache.Add(key, newNode);
            this.insertNode(newNode);
            this.currentSize += size;
             
        }

        


        internal TItem get(TKey key)
        {
            Node node;
            if (!this.cache.TryGetValue(key, out node))
            {
                return default(TItem);
            }
           
           
            // Unlinking the node and relinking it at the head marks the entry as the most recently
            // used.
            deleteNode(node);
            insertNode(node);
            // A deleted feature is returned with its geometry cleared.
            if (this.status(node.item) == FeatureCacheItem.OperacaoEdicao.Delete)
            {                
                ((FeatureCacheItem)(object)node.item).Geometry = null;
                return node.item;
            }
            else
            {
                return node.item;
            }
        }


        /// <summary>
        /// Takes the entry out of the list whatever its status; add relies on this to replace a key
        /// already cached.
        /// </summary>
        internal TItem remove(TKey key)
        {
            Node node;
            if (!this.cache.TryGetValue(key, out node))
            {
                this.cache.Remove(key);
                return default(TItem);
            }

            deleteNode(node);

            currentSize -= node.size;
            cache.Remove(key);
            return node.item;
        }

        internal bool containsKey(TKey key) 
        {
            return this.cache.ContainsKey(key);
        }


        /// <summary>
        /// New or touched nodes go to the head, and the first node inserted into an empty list also
        /// becomes the tail.
        /// </summary>
        private void insertNode(Node node)
        {
            node.next = this.head;
            node.prev = null;

            if (this.head != null)
            {
                this.head.prev = node;
            }

            this.head = node;

            if (this.tail == null)
            {
                this.tail = node;
            }
        }

        private void deleteNode(Node node)
        {
            if (node.prev != null)
            {
                node.prev.next = node.next;
            }
            else
            {
                this.head = node.next;
            }
            if (node.next != null)
            {
                node.next.prev = node.prev;
            }
            else
            {
                this.tail = node.prev;
            }
        }


        /// <summary>
        /// Returns false only when the list is empty, which ends the eviction loops in add and
        /// SetMaxsize.
        /// </summary>
        private bool deleteLRU()
        {
            if (this.tail == null)
            {
                return false;
            }
            this.currentSize -= this.tail.size;
            this.cache.Remove(this.tail.key);
            this.deleteNode(this.tail);
            return true;
        }

        /// <summary>
        /// Sets the new status unless the item is a pending Insert, and records the item as edited.
        /// A pending Insert that is then given Delete is removed from both the cache and
        /// ListaEditados. Returns true when the key was cached.
        /// </summary>
        internal bool alteraStatus(TKey key, FeatureCacheItem.OperacaoEdicao status)
        {
            Node node = null;
            bool result = false;
            if (this.cache.TryGetValue(key, out node))
            {
                if (this.status(node.item) != FeatureCacheItem.OperacaoEdicao.Insert)
                {
                    this.status(node.item, status);
                }

                if (!this.ListaEditados.ContainsKey(key))
                {
                    this.ListaEditados.Add(key, node.item);
                }
                result = true;
            }
            if (this.cache.TryGetValue(key, out node))
            {
                if (this.status(node.item) == FeatureCacheItem.OperacaoEdicao.Insert
                    && status == FeatureCacheItem.OperacaoEdicao.Delete)
                {
                    this.remove(key);
                    if (this.ListaEditados.ContainsKey(key))
                    {
                        this.ListaEditados.Remove(key);
                    }
                    result = true;
                }
            }            
            return result;          
        }
        internal bool LimitarCache
        {
            get
            {
                return this.limiteCache;
            }
            set
            {
                this.limiteCache = value;
            }

        }

        private FeatureCacheItem.OperacaoEdicao status(TItem value)
        {
            return ((object)value as FeatureCacheItem).status;
        }

        private void status(TItem value, FeatureCacheItem.OperacaoEdicao status)
        {
            ((object)value as FeatureCacheItem).status = status;
        }


    }
}
