/*
 * Grid items map inner keys of type T to row items of type TR held in storage. The non-generic
 * base exposes rows through untyped StorageKey and long keys. The generic class derives a key set
 * from InnerKeys, turns each key into a cached GridStorageKey, and can load every row in one batch
 * into a typed and an untyped dictionary. Each lazy collection is built once under its own lock
 * with a double check. Single-row reads use the loaded dictionary when it exists and otherwise
 * fetch that one row from storage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Obravel.ByteParser.DataTypes;
using Obravel.Logger;

namespace Obravel.Storage
{
    public abstract class GridStorageItem : BaseStorageItem
    {
        /// <summary>
        /// Used as the outer part of every row key this grid creates.
        /// </summary>
        public abstract byte GridKey { get; }
        public abstract int Count { get; }
        public virtual bool IsDynamic
        {
            get { return false; }
        }

        public virtual bool IsStatic
        {
            get { return false; }
        }

        public abstract Type ValueType { get; }

        public string DocName { get; set; }

        public abstract StorageKey GetInnerStorageKey(string key);
        public abstract StorageKey GetInnerStorageKey(long key);
        public abstract byte InnerGridPrimaryKeyLength { get; }
        public abstract HashSet<StorageKey> BaseInnerKeys { get; }
        public abstract IDictionary<StorageKey, GridRowStorageItem> BaseValues { get; }

        /// <summary>
        /// Not check contain key!
        /// </summary>
        public virtual GridRowStorageItem Get(long key)
        {
            return Get(GetInnerStorageKey(key));
        }

        protected abstract GridRowStorageItem Get(StorageKey key);
        public abstract void InitValues();
        public abstract void PreLoad();
    }

    public abstract class GridStorageItem<T, TR> : GridStorageItem
        where T : struct
        where TR : GridRowStorageItem
    {
        /// <summary>
        /// Protected so that subclasses such as the enum grid can fill the same cache with their
        /// own key set.
        /// </summary>
        protected HashSet<T> _keys;
        private HashSet<StorageKey> _baseInnerKeys;
        private HashSet<StorageKey<T>> _innerSKeys;
        private IDictionary<T, TR> _values;
        private IDictionary<StorageKey, GridRowStorageItem> _baseValues;
        private Type _valueType;
        /// <summary>
        /// Gives each inner key one reusable key object, created on first request.
        /// </summary>
        private IDictionary<T, GridStorageKey<T>> _innerStorageKeyCache;
        private readonly object _lockObjForKeys = new object();
        private readonly object _lockObjForInnerKeys = new object();
        private readonly object _lockObjForValues = new object();
        private readonly object _lockObjForInnerStorageKeyCache = new object();


        public abstract byte[] Parse(T innerKey);
        public abstract T Parse(string innerKey);
        public abstract T Parse(long innerKey);
        protected abstract IEnumerable<T> InnerKeys { get; }

        public override int Count
        {
            get { return Keys.Count; }
        }

        /// <summary>
        /// Returns 1 here for every key type T, and every created GridStorageKey carries this
        /// value.
        /// </summary>
        public override byte InnerGridPrimaryKeyLength
        {
            get
            {
                return 1;
            }
        }

        public virtual HashSet<T> Keys
        {
            get
            {
                if (_keys == null)
                {
                    lock (_lockObjForKeys)
                    {
                        if (_keys == null)
                        {
                            // A HashSet from InnerKeys is reused as is, without copying. Null
                            // InnerKeys gives an empty set.
                            if (InnerKeys is HashSet<T> innerKeys)
                            {
                                _keys = innerKeys;
                            }
                            else if (InnerKeys != null)
                            {
                                _keys = new HashSet<T>(InnerKeys);
                            }
                            else
                            {
                                _keys = new HashSet<T>();
                            }
                        }
                    }
                }
                return _keys;
            }
        }

        public override HashSet<StorageKey> BaseInnerKeys
        {
            get
            {
                if (_baseInnerKeys != null)
                    return _baseInnerKeys;
                InitInnerKeys();
                return _baseInnerKeys;
            }
        }

        public HashSet<StorageKey<T>> InnerSKeys
        {
            get
            {
                if (_innerSKeys != null)
                    return _innerSKeys;
                InitInnerKeys();
                return _innerSKeys;
            }
        }

        /// <summary>
        /// Builds the typed and untyped key sets together from Keys, so both always hold the same
        /// key objects.
        /// </summary>
        private void InitInnerKeys()
        {
            if (_innerSKeys == null)
            {
                lock (_lockObjForInnerKeys)
                {
                    if (_innerSKeys == null)
                    {
                        var keys = InnerSKeysEnumerable();
                        // _innerSKeys is set last: once it is set, other threads skip the lock.
                        if (keys != null)
                        {
                            var innerSKeys = new HashSet<StorageKey<T>>(keys);
                            _baseInnerKeys = new HashSet<StorageKey>(innerSKeys);
                            _innerSKeys = innerSKeys;
                        }
                        else
                        {
                            _baseInnerKeys = new HashSet<StorageKey>();
                            _innerSKeys = new HashSet<StorageKey<T>>();
                        }
                    }
                }
            }
        }

        private IEnumerable<StorageKey<T>> InnerSKeysEnumerable()
        {
            foreach (var key in Keys)
            {
                yield return GetInnerStorageKey(key);
            }
        }

        public IDictionary<T, TR> Values
        {
            get
            {
                if (_values != null)
                    return _values;
                InitValues();
                return _values;
            }
        }

        public override IDictionary<StorageKey, GridRowStorageItem> BaseValues
        {
            get
            {
                if (_baseValues != null)
                    return _baseValues;
                InitValues();
                return _baseValues;
            }
        }


        /// <summary>
        /// Loads every row in one storage call. The untyped map is keyed by storage key, and the
        /// typed map by the inner key decoded back from each key. Both maps hold the same row
        /// objects.
        /// </summary>
        public override void InitValues()
        {
            if (_values == null)
            {
                lock (_lockObjForValues)
                {
                    if (_values == null)
                    {
                        var baseGridItems = GetAllRows(BaseInnerKeys);
                        // _values is set last: once it is set, other threads skip the lock.
                        if (baseGridItems.Any())
                        {
                            _baseValues = baseGridItems.ToDictionary(x => x.Key, x => (GridRowStorageItem) x.Value);
                            // The cast relies on the keys in BaseInnerKeys being StorageKey<T>
                            // instances, which GetInnerStorageKey(T) creates.
                            _values = baseGridItems.ToDictionary(x => ((StorageKey<T>)x.Key).GetInnerKey, x => (TR) x.Value);
                        }
                        else
                        {
                            _baseValues = new Dictionary<StorageKey, GridRowStorageItem>();
                            _values = new Dictionary<T, TR>();
                        }
                    }
                }
            }
        }

        public override StorageKey GetInnerStorageKey(string key)
        {
            return GetStorageKey(key);
        }

        public override StorageKey GetInnerStorageKey(long key)
        {
            return GetStorageKey(key);
        }

        public override Type ValueType
        {
            get { return _valueType ?? (_valueType = typeof(TR)); }
        }

        public bool ContainsInnerKey(T innerKey)
        {
            return Keys.Contains(innerKey);
        }

        /// <summary>
        /// A key outside Keys returns the storage default for that key and the row type, not null.
        /// Before the batch load, the row is fetched from storage on its own.
        /// </summary>
        public TR Get(T key)
        {
            if (!ContainsInnerKey(key))
            {
                StorageLog.Logger.e("Grid '{0}' not contains key '{1}', return default.", GetType().Name, key);
                return (TR)Storage.GetDefault(GetInnerStorageKey(key), ValueType);
            }

            if (_values != null)
            {
                TR result;
                if (Values.TryGetValue(key, out result))
                    return result;

                StorageLog.Logger.e("Strange situation. Grid '{0}' not found in values by key '{1}'.", GetType().Name, key);
            }
            return GetRow(GetInnerStorageKey(key));
        }

        public bool TryGet(T key, out TR value)
        {
            if (!ContainsInnerKey(key))
            {
                value = null;
                return false;
            }

            // Once values are loaded, only the dictionary decides the result. Before that, any
            // contained key returns true with the fetched row.
            if (_values != null)
            {
                return Values.TryGetValue(key, out value);
            }
            value = GetRow(GetInnerStorageKey(key));
            return true;
        }

        /// <summary>
        /// Parses the long to T and goes through Get(T), so unlike the base method this override
        /// does check that the key is contained.
        /// </summary>
        public override GridRowStorageItem Get(long key)
        {
            return Get(Parse(key));
        }

        protected override GridRowStorageItem Get(StorageKey key)
        {
            return GetRow(key);
        }

        /// <summary>
        /// Unlike Get(T), there is no containment check here. The string is parsed and the row is
        /// fetched directly.
        /// </summary>
        public TR Get(string key)
        {
            return GetRow(GetStorageKey(key));
        }

        private static TR GetRow(StorageKey key)
        {
            return Storage.Get<TR>(key);
        }

        private Dictionary<StorageKey, BaseStorageItem> GetAllRows(HashSet<StorageKey> keys)
        {
            // GetAll removes every key it loads from the set it is given, so it gets a copy.
            return Storage.GetAll(new HashSet<StorageKey>(keys), ValueType);
        }

        private static Dictionary<T, TR> GetAllInnerRows(IEnumerable<StorageKey<T>> keys)
        {
            return Storage.GetAllInner<T, TR>(new HashSet<StorageKey>(keys));
        }

        public IEnumerable<TR> Get(IEnumerable<T> keys)
        {
            return Storage.Get<TR>(new HashSet<StorageKey>(keys.Select(x => GetInnerStorageKey(x))));
        }

        public IEnumerable<TR> Get(IEnumerable<string> keys)
        {
            return Storage.Get<TR>(new HashSet<StorageKey>(keys.Select(x => GetStorageKey(x))));
        }

        public GridStorageKey<T> GetInnerStorageKey(T innerKey)
        {
            if (_innerStorageKeyCache == null)
            {
                lock (_lockObjForInnerStorageKeyCache)
                {
                    if (_innerStorageKeyCache == null)
                    {
                        _innerStorageKeyCache = new ConcurrentDictionary<T, GridStorageKey<T>>();
                    }
                }
            }

            // The Contains check and the store are two separate steps, so callers can still get
            // the same key object back for a repeated inner key once it is stored.
            if (!_innerStorageKeyCache.ContainsKey(innerKey))
            {
                _innerStorageKeyCache[innerKey] = CreateGridStorageKey(innerKey);
            }

            return _innerStorageKeyCache[innerKey];
        }

        private GridStorageKey<T> CreateGridStorageKey(T innerKey)
        {
            // The Parse method group binds to Parse(long) as the inner-key decoder.
            // Parse(innerKey) supplies the inner key bytes.
            return new GridStorageKey<T>(InnerGridPrimaryKeyLength, Parse, GridKey, Parse(innerKey));
        }

        /// <summary>
        /// Forces this item's own Data and every row's Data to be decoded now, so later field reads
        /// do not decode lazily.
        /// </summary>
        public override void PreLoad()
        {
            _ = Data;
            InitValues();
            foreach (var pair in Values)
            {
                _ = pair.Value.Data;
            }
        }

        private GridStorageKey<T> GetStorageKey(string innerKey)
        {
            return GetInnerStorageKey(Parse(innerKey));
        }

        private GridStorageKey<T> GetStorageKey(long innerKey)
        {
            return GetInnerStorageKey(Parse(innerKey));
        }
    }
}
