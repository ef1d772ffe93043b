/*
 * Gives stored items a version number, cached field descriptions, a helper that collects fields by
 * data type, and a readable dump of all fields. Encoding, decoding and field access come from the
 * binder base class. Both versioned Init overloads run the base Init first and then record the
 * version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obravel.ByteParser.DataTypes;
using Obravel.Storage.StorageTypeCache;

namespace Obravel.Storage
{
    public abstract class BaseStorageItem : DataTypesToBytesBinder
    {
        /// <summary>
        /// Filled on first read from a per-type cache and then kept for the life of this instance.
        /// </summary>
        private string[] _descriptions;
        public string[] Descriptions
        {
            get { return _descriptions ?? (_descriptions = DescriptionStorageTypeCache.Instance.Get(GetType())); }
        }

        public int Version { get; private set; }

        public virtual bool NotSync
        {
            get { return false; }
        }

        public bool Init(StorageKey storageKey, byte[] bytes, int version)
        {
            var result = Init(storageKey, bytes);
            // The version is recorded even when the base Init returned false.
            Version = version;
            return result;
        }

        public bool Init(StorageKey storageKey, object[] datas, int version)
        {
            var result = Init(storageKey, datas);
            Version = version;
            return result;
        }

        /// <summary>
        /// Collects every field whose declared data type is T, keyed by its byte index. For
        /// example, if fields 0 and 2 are of type T, the result holds entries 0 and 2 with values
        /// cast to T1.
        /// </summary>
        public Dictionary<byte, T1> GetIndexes<T, T1>()
            where T : BaseDataType<T1>
        {
            var dict = new Dictionary<byte, T1>();
            for (byte i = 0; i < BaseDataTypes.Count; i++)
            {
                if (BaseDataTypes[i] is T)
                {
                    dict.Add(i, (T1)GetObject(i));
                }
            }
            return dict;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Loops over descriptions rather than data types, and GetObject returns null for any
            // index past the data types.
            for (var i = 0; i < Descriptions.Length; i++)
            {
                sb.AppendFormat("\"{0}\" = {1}; ", Descriptions[i], GetObject(i));
            }

            return sb.ToString();
        }
    }
}
