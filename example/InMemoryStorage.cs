using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Obravel.Logger;

namespace Obravel.Storage.Example
{
    /// <summary>
    /// Persistence in memory: the bytes of each version of a key, kept by the key's long Key.
    /// </summary>
    public class MemoryPersistence : IStoragePersistence
    {
        private readonly Dictionary<long, SortedDictionary<int, byte[]>> _keys = new Dictionary<long, SortedDictionary<int, byte[]>>();

        public void Put(StorageKey key, int version, byte[] bytes)
        {
            lock (_keys)
            {
                SortedDictionary<int, byte[]> versions;
                if (!_keys.TryGetValue(key.Key, out versions))
                    _keys[key.Key] = versions = new SortedDictionary<int, byte[]>();
                versions[version] = bytes;
            }
        }

        public void Remove(long key)
        {
            lock (_keys)
                _keys.Remove(key);
        }

        public void Clear()
        {
            lock (_keys)
                _keys.Clear();
        }

        /// <summary>
        /// The newest version stored under any key; 0 when nothing is stored.
        /// </summary>
        public int GetVersion()
        {
            lock (_keys)
                return _keys.Values.Select(x => x.Keys.Last()).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The key's newest version not above version; 0 when there is none.
        /// </summary>
        public int GetVersion(StorageKey key, int version)
        {
            lock (_keys)
            {
                SortedDictionary<int, byte[]> versions;
                if (!_keys.TryGetValue(key.Key, out versions))
                    return 0;
                return versions.Keys.Where(x => x <= version).DefaultIfEmpty(0).Max();
            }
        }

        public IDictionary<StorageKey, int> GetVersions(HashSet<StorageKey> keys, int version)
        {
            return keys.ToDictionary(x => x, x => GetVersion(x, version));
        }

        /// <summary>
        /// The bytes stored for exactly this version; null when there are none.
        /// </summary>
        public byte[] LoadKey(StorageKey key, int version)
        {
            lock (_keys)
            {
                SortedDictionary<int, byte[]> versions;
                byte[] bytes;
                if (_keys.TryGetValue(key.Key, out versions) && versions.TryGetValue(version, out bytes))
                    return bytes;
                return null;
            }
        }

        public Dictionary<StorageKey, byte[]> LoadKeys(IDictionary<StorageKey, int> keyVersions)
        {
            var result = new Dictionary<StorageKey, byte[]>();
            foreach (var pair in keyVersions)
            {
                var bytes = LoadKey(pair.Key, pair.Value);
                if (bytes != null)
                    result.Add(pair.Key, bytes);
            }
            return result;
        }
    }

    /// <summary>
    /// Instances kept in memory by key and version.
    /// </summary>
    public class MemoryInstanceCache : IStorageInstanceCache
    {
        private readonly ConcurrentDictionary<Tuple<StorageKey, int>, BaseStorageItem> _items = new ConcurrentDictionary<Tuple<StorageKey, int>, BaseStorageItem>();

        public bool TryGetInstance(StorageKey key, int version, out BaseStorageItem obj)
        {
            return _items.TryGetValue(Tuple.Create(key, version), out obj);
        }

        /// <summary>
        /// Gives back the instance already cached for this key and version, where there is one.
        /// </summary>
        public T Add<T>(StorageKey key, int version, T item) where T : BaseStorageItem
        {
            return (T)_items.GetOrAdd(Tuple.Create(key, version), item);
        }

        /// <summary>
        /// Drops every version of the key.
        /// </summary>
        public bool TryRemove(long key)
        {
            var removed = false;
            foreach (var cacheKey in _items.Keys.Where(x => x.Item1.Key == key))
            {
                BaseStorageItem item;
                removed |= _items.TryRemove(cacheKey, out item);
            }
            return removed;
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    /// <summary>
    /// Writes each line at or above its level to the console.
    /// </summary>
    public class ConsoleLog : ILog
    {
        private readonly LogLevel _level;

        public ConsoleLog(LogLevel level)
        {
            _level = level;
        }

        public void d(string format, params object[] args)
        {
            Write(LogLevel.Debug, format, args);
        }

        public void w(string format, params object[] args)
        {
            Write(LogLevel.Warning, format, args);
        }

        public void e(string format, params object[] args)
        {
            Write(LogLevel.Error, format, args);
        }

        public bool ShouldLog(LogLevel level)
        {
            return level >= _level;
        }

        private void Write(LogLevel level, string format, object[] args)
        {
            if (ShouldLog(level))
                Console.WriteLine("{0}: {1}", level, string.Format(format, args));
        }
    }
}
