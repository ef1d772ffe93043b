/*
 * Resolves a StorageKey and an item type to a BaseStorageItem. It first looks in InstanceCache at
 * the resolved version. On a miss it creates the type by reflection, fills it from bytes loaded
 * through Persistence or from its defaults, and caches it. Init must run before any lookup,
 * because the Persistence, InstanceCache and logger getters throw while unset. The per-thread
 * Version picks which stored version each key resolves to; GetAll and GetAllInner do the same work
 * over a set of keys with one version query and one batch load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obravel.Logger;

namespace Obravel.Storage
{
    public class Storage
    {
        /// <summary>
        /// Shared by all threads; the getter below throws until Init or the setter assigns it.
        /// </summary>
        private static IStoragePersistence _persistence;

        public static IStoragePersistence Persistence
        {
            get
            {
                if (_persistence != null)
                    return _persistence;
                throw new Exception("Storage: Persistence not set.");
            }
            set
            {
                _persistence = value;
            }
        }
        /// <summary>
        /// Shared by all threads; the getter throws while unset, so Init must come first.
        /// </summary>
        private static IStorageInstanceCache _instanceCache;
        public static IStorageInstanceCache InstanceCache
        {
            get
            {
                if (_instanceCache != null)
                    return _instanceCache;
                throw new Exception("Storage: InstanceCache not set.");
            }
            set
            {
                _instanceCache = value;
            }
        }

        /// <summary>
        /// Each thread sees its own copy, starting at 0, which CheckType treats as not set.
        /// </summary>
        [ThreadStatic]
        public static int Version;
        [ThreadStatic]
        public static string Language;

        /// <summary>
        /// Assigns all three process-wide dependencies, so a later call replaces them for every
        /// thread.
        /// </summary>
        public static void Init(IStorageInstanceCache storageInstanceCache, IStoragePersistence storagePersistence, ILog log)
        {
            InstanceCache = storageInstanceCache;
            Persistence = storagePersistence;
            StorageLog.Logger = log;
        }

        /// <summary>
        /// Looks up the type's grid key through GridKeyCache and reads it at the thread's version.
        /// </summary>
        public static T GetGrid<T>()
            where T : GridStorageItem
        {
            return Get<T>(StorageTypeCache.GridKeyCache.GetGridSKFromCache(typeof(T)));
        }

        public static GridStorageItem GetGrid(Type t, int? version)
        {
            return (GridStorageItem)Get(StorageTypeCache.GridKeyCache.GetGridSKFromCache(t), t, version);
        }

        public static T Get<T>(StorageKey key, int? version = null)
            where T : BaseStorageItem
        {
            return (T)Get(key, typeof(T), version);
        }

        /// <summary>
        /// Null or 0 asks Persistence for the key's version at the thread Version, and a cache hit
        /// returns at once. With a nonzero version the stored bytes are parsed and the cached
        /// instance is returned. If parsing fails, the item is filled with defaults and returned
        /// uncached, so a later call retries the load.
        /// </summary>
        public static BaseStorageItem Get(StorageKey key, Type t, int? version = null)
        {
            // A zero thread Version is replaced with the latest persisted one, and this thread
            // keeps that value afterwards.
            if (!CheckType(t, "Get"))
            {
                Version = Persistence.GetVersion();
                StorageLog.Logger.e("Storage.Get() - Update thread version to last version={0}", Version);
            }
            // An explicit nonzero version skips the per-key version lookup.
            if (version == null || version == 0)
                version = Persistence.GetVersion(key, Version);
            BaseStorageItem obj;
            if (InstanceCache.TryGetInstance(key, version.Value, out obj))
                return obj;
            if (StorageLog.Logger.ShouldLog(LogLevel.Trace))
                StorageLog.Logger.d("Storage Get instantiate: {0}, version = {1}, storageVersion = {2}", key.ToStringFull(), version, Version);
            var item = (BaseStorageItem)Activator.CreateInstance(t);
            if (version != 0)
            {
                var value = Persistence.LoadKey(key, version.Value);
                // The result of Add is returned rather than item itself, so callers get whatever
                // the cache hands back for this key and version.
                if (item.Init(key, value, version.Value))
                    return InstanceCache.Add(key, version.Value, item);
                StorageLog.Logger.e("Storage.Get can't instantiate<{3}>: {0}, version = {1}, value = [{2}].",
                    key.ToStringFull(),
                    version,
                    value, t.Name);
            }

            // Reached when parsing failed or the resolved version is 0; only the version 0 case is
            // cached.
            item.Init(key, item.GetDefaultValues.ToArray(), version.Value);
            if (version == 0)
                return InstanceCache.Add(key, version.Value, item);
            return item;
        }

        /// <summary>
        /// Skips CheckType and version lookup: the defaults item is cached under the thread Version
        /// as it stands, which is 0 on a thread that never set it.
        /// </summary>
        public static BaseStorageItem GetDefault(StorageKey key, Type t)
        {
            var item = (BaseStorageItem)Activator.CreateInstance(t);
            int version = Storage.Version;
            item.Init(key, item.GetDefaultValues.ToArray(), version);
            return InstanceCache.Add(key, version, item);
        }

        /// <summary>
        /// The passed set is changed by GetAll.
        /// </summary>
        public static IEnumerable<T> Get<T>(HashSet<StorageKey> keys)
        where T : BaseStorageItem
        {
            return GetAll(keys, typeof(T)).Select(x => (T)x.Value);
        }

        /// <summary>
        /// Trace with keys {A, B, C}: A is cached at its version 5 and comes from the cache, and B
        /// loads at version 7 and is parsed and cached. C has no version or fails to parse, so it
        /// is built from defaults and cached under 0. On return the caller's set holds only C.
        /// </summary>
        public static Dictionary<StorageKey, BaseStorageItem> GetAll(HashSet<StorageKey> keys, Type t)
        {
            // Unlike Get, the result is ignored: a zero thread Version is logged but not replaced.
            CheckType(t, "GetAll");
            var res = new Dictionary<StorageKey, BaseStorageItem>();

            if (keys.Count == 0)
                return res;

            // Keys absent from this result end in the defaults loop below.
            var keyVersions = Persistence.GetVersions(keys, Version);

            foreach (StorageKey key in keys)
            {
                int version;
                BaseStorageItem obj;
                if (keyVersions.TryGetValue(key, out version) && InstanceCache.TryGetInstance(key, version, out obj))
                {
                    res.Add(key, obj);
                    // Dropping hits here limits the batch load below to cache misses.
                    keyVersions.Remove(key);
                }
            }


            keys.ExceptWith(res.Keys);

            if (keys.Count > 0)
            {
                foreach (KeyValuePair<StorageKey, byte[]> pair in Persistence.LoadKeys(keyVersions))
                {
                    var item = (BaseStorageItem)Activator.CreateInstance(t);
                    int version;
                    var key = pair.Key;
                    // Pairs with no version or with version 0 are skipped and fall through to
                    // defaults below.
                    if (keyVersions.TryGetValue(key, out version) && version != 0)
                    {
                        if (StorageLog.Logger.ShouldLog(LogLevel.Trace))
                            StorageLog.Logger.d("Storage Get instantiate: {0}, version = {1}, storageVersion = {2}", key.ToStringFull(), version, Version);
                        byte[] val = pair.Value;
                        if (item.Init(key, val, version))
                            res.Add(key, InstanceCache.Add(key, version, item));
                        else
                        {
                            // This item is not kept; the key stays in keys and is rebuilt from
                            // defaults below under version 0.
                            item.Init(key, item.GetDefaultValues.ToArray(), version);
                            StorageLog.Logger.e("Storage.GetAll can't instantiate<{3}>: {0}, version = {1}, value = [{2}].",
                                                key.ToStringFull(), version, val, t.Name);
                        }
                    }
                }
                keys.ExceptWith(res.Keys);

                // Each key still left, either missing from storage or unparseable, gets a defaults
                // item cached under version 0.
                foreach (StorageKey key in keys)
                {
                    if (StorageLog.Logger.ShouldLog(LogLevel.Trace))
                        StorageLog.Logger.d("Storage Get instantiate: {0}, version = {1}, storageVersion = {2}", key.ToStringFull(), 0, Version);

                    var item = (BaseStorageItem)Activator.CreateInstance(t);
                    item.Init(key, item.GetDefaultValues.ToArray());
                    res.Add(key, InstanceCache.Add(key, 0, item));
                }
            }

            return res;
        }

        /// <summary>
        /// Same steps as GetAll, but results are keyed by each key's inner key. Every key must be a
        /// StorageKey&lt;TKey&gt; or the cast throws, and two keys sharing an inner key make Add
        /// throw.
        /// </summary>
        public static Dictionary<TKey, T> GetAllInner<TKey, T>(HashSet<StorageKey> keys)
            where TKey : struct
            where T : BaseStorageItem
        {
            Type t = typeof(T);
            CheckType(t, $"GetAllInner<{typeof(TKey)}, {typeof(T)}>");
            var res = new Dictionary<TKey, T>();

            if (keys.Count == 0)
                return res;


            var keyVersions = Persistence.GetVersions(keys, Version);
            // Needed because res is keyed by inner keys and so cannot be subtracted from keys the
            // way GetAll does.
            IList<StorageKey> handledKeys = new List<StorageKey>();

            foreach (StorageKey key in keys)
            {
                int version;
                BaseStorageItem obj;
                if (keyVersions.TryGetValue(key, out version) && InstanceCache.TryGetInstance(key, version, out obj))
                {
                    res.Add(((StorageKey<TKey>)key).GetInnerKey, (T)obj);
                    keyVersions.Remove(key);
                    handledKeys.Add(key);
                }
            }

            keys.ExceptWith(handledKeys);
            handledKeys.Clear();

            if (keys.Count > 0)
            {
                foreach (KeyValuePair<StorageKey, byte[]> pair in Persistence.LoadKeys(keyVersions))
                {
                    var item = (T)Activator.CreateInstance(t);
                    int version;
                    StorageKey key = pair.Key;
                    if (keyVersions.TryGetValue(key, out version) && version != 0)
                    {
                        if (StorageLog.Logger.ShouldLog(LogLevel.Trace))
                            StorageLog.Logger.d("Storage Get instantiate: {0}, version = {1}, storageVersion = {2}", key.ToStringFull(), version, Version);
                        byte[] val = pair.Value;
                        if (item.Init(key, val, version))
                        {
                            res.Add(((StorageKey<TKey>)key).GetInnerKey, InstanceCache.Add(key, version, item));
                            handledKeys.Add(key);
                        }
                        else
                        {
                            item.Init(key, item.GetDefaultValues.ToArray(), version);
                            StorageLog.Logger.e("Storage.GetAll can't instantiate<{3}>: {0}, version = {1}, value = [{2}].",
                                                key.ToStringFull(), version, val, t.Name);
                        }
                    }
                }
                keys.ExceptWith(handledKeys);

                foreach (StorageKey key in keys)
                {
                    if (StorageLog.Logger.ShouldLog(LogLevel.Trace))
                        StorageLog.Logger.d("Storage Get instantiate: {0}, version = {1}, storageVersion = {2}", key.ToStringFull(), 0, Version);

                    var item = (T)Activator.CreateInstance(t);
                    item.Init(key, item.GetDefaultValues.ToArray());
                    res.Add(((StorageKey<TKey>)key).GetInnerKey, InstanceCache.Add(key, 0, item));
                }
            }

            return res;
        }

        /// <summary>
        /// Takes the numeric Key values; each is evicted from the cache before it is removed from
        /// the store.
        /// </summary>
        public static void Remove(IEnumerable<long> keys)
        {
            foreach (var key in keys)
            {
                InstanceCache.TryRemove(key);
                Persistence.Remove(key);
            }
        }

        public static void Clear()
        {
            InstanceCache.Clear();
            Persistence.Clear();
        }

        /// <summary>
        /// Throws ArgumentException when t is not a strict subclass of BaseStorageItem
        /// (BaseStorageItem itself fails) or is abstract; returns false only when the thread
        /// Version is 0.
        /// </summary>
        private static bool CheckType(Type t, string methodName)
        {
            if(!t.IsSubclassOf(typeof(BaseStorageItem)))
                throw new ArgumentException("Type must inherit from 'BaseStorageItem'.", "t");
            if (t.IsAbstract)
                throw new ArgumentException("Type can't be abstract.", "t");

            if (Version == 0)
            {
                StorageLog.Logger.e("Storage.{0}() - Storage thread version not set. Type {1}", methodName, t);
                return false;
            }

            return true;
        }
    }
}
