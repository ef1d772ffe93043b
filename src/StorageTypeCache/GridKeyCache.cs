/*
 * Maps each grid item type to a StorageKey built from its GridKey, creating one throwaway instance
 * on the first request and caching the key.
 */
using System;
using System.Collections.Concurrent;

namespace Obravel.Storage.StorageTypeCache
{
    internal static class GridKeyCache
    {
        private static readonly ConcurrentDictionary<Type, StorageKey> _gridKeyCache = new ConcurrentDictionary<Type, StorageKey>();

        public static StorageKey GetGridSKFromCache(Type t)
        {
            StorageKey sk;
            if (!_gridKeyCache.TryGetValue(t, out sk))
            {
                var key = ((GridStorageItem)Activator.CreateInstance(t)).GridKey;
                    sk = new StorageKey(key);
                // Concurrent first requests may each build a key; the last write is kept, and each
                // caller returns its own key.
                _gridKeyCache.AddOrUpdate(t, sk, (type, b) => sk);
            }
            return sk;
        }
    }
}
