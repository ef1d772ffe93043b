/*
 * Builds an array for each type, indexed by the Index of each property's DataAttribute, and caches
 * it by type. The length is the highest Index plus one, so indices 0 and 3 give four slots with
 * slots 1 and 2 left null. A type with no such properties gets an empty array. One subclass stores
 * a data type handler per slot, the other a description text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Obravel.ByteParser;
using Obravel.ByteParser.DataTypes;
using Obravel.Extentions;

namespace Obravel.Storage.StorageTypeCache
{
    internal abstract class BaseStorageTypeCache<T>
    {
        readonly ConcurrentDictionary<Type, T[]> _cache = new ConcurrentDictionary<Type, T[]>();

        public T[] Get(Type type)
        {
            // The check and the write are not atomic, so two threads may both build the array and
            // the last one stored is kept.
            if (_cache.ContainsKey(type))
                return _cache[type];

            T[] elements = Create(type);
            _cache[type] = elements;
            return elements;
        }

        private T[] Create(Type type)
        {
            var properties = type.GetCachedProperties<DataAttribute>();
            int? max = null;
            foreach (var property in properties)
            {
                var attribute = (DataAttribute)property.Attribute;
                if (!max.HasValue || max.Value < attribute.Index)
                    max = attribute.Index;
            }

            if (!max.HasValue)
                return new T[0];
            return GetElements(properties, max.Value + 1);
        }

        protected abstract T[] GetElements(IList<CachedProperty<DataAttribute>> cachedProperties, int size);
    }

    internal class DataTypeStorageTypeCache : BaseStorageTypeCache<BaseDataType>
    {
        internal static readonly DataTypeStorageTypeCache Instance = new DataTypeStorageTypeCache();
        /// <summary>
        /// Properties whose handler's source type is Nullable&lt;&gt; leave their slot null; a
        /// repeated Index keeps the last property's handler.
        /// </summary>
        protected override BaseDataType[] GetElements(IList<CachedProperty<DataAttribute>> cachedProperties, int size)
        {
            var res= new BaseDataType[size];
            foreach (var cachedProperty in cachedProperties)
            {
                var attribute = (DataAttribute)cachedProperty.Attribute;
                BaseDataType dataType = BaseLibrary.GetValue(cachedProperty.PropertyInfo.PropertyType);
                Type t = dataType.GetSourceType;
                if (!t.IsGenericType || !(t.GetGenericTypeDefinition() == typeof(Nullable<>)))
                    res[attribute.Index] = dataType;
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
                var attribute = (DataAttribute)cachedProperty.Attribute;
                // Uses Desc when it is non-empty, otherwise the property name.
                res[attribute.Index] = string.IsNullOrEmpty(attribute.Desc) ? cachedProperty.PropertyInfo.Name : attribute.Desc;
            }
            return res;
        }
    }
}
