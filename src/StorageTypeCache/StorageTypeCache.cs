using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Obravel.ByteParser;
using Obravel.ByteParser.DataTypes;
using Obravel.Extentions;

namespace Obravel.Storage.StorageTypeCache
{
    /// <summary>
    /// Per-type arrays indexed by DataAttribute.Index, with length of max index + 1. Unused indexes
    /// stay empty. Two threads may both build an array for the same type; the last one stored wins.
    /// </summary>
    internal abstract class BaseStorageTypeCache<T>
    {
        readonly ConcurrentDictionary<Type, T[]> _cache = new ConcurrentDictionary<Type, T[]>();

        public T[] Get(Type type)
        {
            if (_cache.ContainsKey(type))
                return _cache[type];

            T[] ar = Create(type);
            _cache[type] = ar;
            return ar;
        }

        private T[] Create(Type type)
        {
            var ar = type.GetCachedProperties<DataAttribute>();
            int? max = null;
            foreach (var attr in ar)
            {
                var p = (DataAttribute)attr.Attribute;
                if (!max.HasValue || max.Value < p.Index)
                    max = (int)p.Index;
            }

            // A type with no DataAttribute properties gets an empty array.
            if (!max.HasValue)
                return new T[0];
            return GetElements(ar, max.Value + 1);
        }

        protected abstract T[] GetElements(IList<CachedProperty<DataAttribute>> cachedProperties, int size);
    }

    internal class DataTypeStorageTypeCache : BaseStorageTypeCache<BaseDataType>
    {
        internal static readonly DataTypeStorageTypeCache Instance = new DataTypeStorageTypeCache();
        protected override BaseDataType[] GetElements(IList<CachedProperty<DataAttribute>> cachedProperties, int size)
        {
            var res= new BaseDataType[size];
            foreach (var cachedProperty in cachedProperties)
            {
                var p = (DataAttribute)cachedProperty.Attribute;
                BaseDataType bdt = BaseLibrary.GetValue(cachedProperty.PropertyInfo.PropertyType);
                Type t = bdt.GetSourceType;
                // Nullable source types leave their slot null.
                if (!t.IsGenericType || !(t.GetGenericTypeDefinition() == typeof(Nullable<>)))
                    res[p.Index] = bdt;
            }
            return res;
        }
    }

    internal class DescriptionStorageTypeCache : BaseStorageTypeCache<string>
    {
        internal static readonly DescriptionStorageTypeCache Instance = new DescriptionStorageTypeCache();
        protected override string[] GetElements(IList<CachedProperty<DataAttribute>> cachedProperties, int size)
        {
            var res = new string[size];
            foreach (var cachedProperty in cachedProperties)
            {
                var p = (DataAttribute)cachedProperty.Attribute;
                // An empty Desc falls back to the property name.
                res[p.Index] = string.IsNullOrEmpty(p.Desc) ? cachedProperty.PropertyInfo.Name : p.Desc;
            }
            return res;
        }
    }
}
