/*
 * Binds an item's ordered list of field data types to its raw bytes and its decoded objects. The
 * data types come from a per-type cache. Bytes are decoded into Data only when Data is first read,
 * while the object and string Init overloads build both forms at once. Field reads and writes
 * validate against the data type at that index. Localized fields are looked up as separate
 * LocalizedSI items under keys derived from SK.
 */
using System;
using System.Collections.Generic;
using Obravel.ByteParser.DataTypes;
using Obravel.Logger;
using Obravel.Storage.StorageTypeCache;
using Methods = Obravel.ByteParser.Methods;

namespace Obravel.Storage
{
    public abstract class DataTypesToBytesBinder
    {
        /// <summary>
        /// Set by every public Init overload before the data is loaded, and used to derive the keys
        /// of localized text.
        /// </summary>
        public StorageKey SK { get; private set; }
        protected byte[] Bytes { get; set; }

        private object[] _data;
        /// <summary>
        /// The getter decodes Bytes on first access, so setting this to null makes the next read
        /// decode again.
        /// </summary>
        public object[] Data
        {
            get { return _data ?? (_data = GetData()); }
            private set { _data = value; }
        }

        private object[] GetData()
        {
            return Methods.ToObjects(BaseDataTypes, Bytes);
        }

        private IList<BaseDataType> _baseDataTypes;
        public IList<BaseDataType> BaseDataTypes
        {
            get { return _baseDataTypes ?? (_baseDataTypes = GetBaseDataTypes()); }

        }

        private BaseDataType[] GetBaseDataTypes()
        {
            return DataTypeStorageTypeCache.Instance.Get(GetType());
        }

        private IList<object> _defaultValues;
        /// <summary>
        /// Builds the list on first read with one default object per data type, in field order.
        /// </summary>
        public IList<object> GetDefaultValues
        {
            get
            {
                if (_defaultValues != null)
                    return _defaultValues;
                _defaultValues = new List<object>(BaseDataTypes.Count);
                foreach (var dataType in BaseDataTypes)
                {
                    _defaultValues.Add(dataType.GetDefaultObject);
                }
                return _defaultValues;
            }
        }

        private int? _baseDataTypesSize;
        /// <summary>
        /// The sum of the fixed Size of every data type. Zero means the item can be built from no
        /// bytes at all.
        /// </summary>
        private int BaseDataTypesSize
        {
            get
            {
                if (!_baseDataTypesSize.HasValue)
                {
                    var size = 0;
                    foreach (var dataType in BaseDataTypes)
                        size += dataType.Size;
                    _baseDataTypesSize = size;
                }

                return _baseDataTypesSize.Value;
            }
        }

        private bool Init(byte[] bytes)
        {
            // Null or empty bytes are accepted only when every data type has size 0. Otherwise the
            // call fails and leaves Bytes unchanged.
            if (bytes == null || bytes.Length == 0)
            {
                if (BaseDataTypesSize != 0)
                {
                    StorageLog.Logger.e("BaseDataTypes.Count == 0");
                    return false;
                }
            }
            Bytes = bytes;
            // Data is decoded again from the new bytes when it is next read.
            Data = null;
            return true;
        }

        public bool Init(StorageKey storageKey, byte[] bytes)
        {
            SK = storageKey;
            return Init(bytes);
        }

        /// <summary>
        /// An empty array is accepted only when the item has no data types. A non-empty array is
        /// stored as given and is then encoded into Bytes.
        /// </summary>
        private bool Init(object[] datas)
        {
            if (datas == null || datas.Length == 0)
            {
                if (BaseDataTypes.Count != 0)
                {
                    return false;
                }
            }
            Data = datas;
            DataToBytes();
            return true;
        }

        public bool Init(StorageKey storageKey, object[] datas)
        {
            SK = storageKey;
            return Init(datas);
        }

        /// <summary>
        /// Parses the strings once, producing both the encoded bytes and the matching objects, so
        /// Data needs no later decode.
        /// </summary>
        private void Init(string[] strings)
        {
            object[] objects;
            Bytes = Methods.ToByteArray(BaseDataTypes, strings, out objects);
            Data = objects;
        }

        public void Init(StorageKey storageKey, string[] strings)
        {
            SK = storageKey;
            Init(strings);
        }

        /// <summary>
        /// Returns null, after logging, when the index is past the data types, Data is missing or
        /// too short, or the value fails its data type's validation.
        /// </summary>
        protected object GetObject(int index)
        {
            if (BaseDataTypes.Count <= index)
            {
                StorageLog.Logger.e("Requested out of bounds storage index for key {0}, at index {1}", 0, index);
                return null;
            }

            if (Data == null)
            {
                StorageLog.Logger.e("Data is null");
                return null;
            }

            if (Data.Length <= index)
            {
                StorageLog.Logger.e("Data is length={0} <= index={1}", Data.Length, index);
                return null;
            }

            var o = Data[index];
            if (!BaseDataTypes[index].Validate(o))
            {
                StorageLog.Logger.e("Incorrect storage type for key {0}, at index {1}, requested type {2}, desired type {3}.", 0, index, o?.GetType().Name, BaseDataTypes[index].GetType().Name);
                return null;
            }
            return o;
        }

        protected string GetLocalized(byte index, int? version = null)
        {
            return GetLocalized(index, Storage.Language, version);
        }

        /// <summary>
        /// A localized field keeps no value in this item's bytes. Its text is stored as a separate
        /// LocalizedSI under a key built from SK, the language code and the field index. Any other
        /// data type, or text that is not found, gives an empty string.
        /// </summary>
        protected string GetLocalized(byte index, string langCode, int? version = null)
        {
            var dataType = BaseDataTypes[index];

            if (dataType is LocalizedDictionaryDataType)
            {
                var localizedItem = Storage.Get<LocalizedSI>(LocalizedSK.Create(SK, langCode, index), version);
                if (localizedItem != null)
                {
                    return localizedItem.Text;
                }
            }

            return string.Empty;
        }

        protected T Get<T>(byte index)
        {
            // A localized field read as a string goes to the localized lookup. Read as any other
            // type, it only logs a warning and falls through to the plain value.
            if (BaseDataTypes[index] is LocalizedDictionaryDataType)
            {
                if (typeof(T) == typeof(string))
                    return (T)(object)GetLocalized(index);
                else
                    StorageLog.Logger.w("Incorrect cast type for key {0}, at index {1}, cast type {2}, desired type {3}.", 0, index, typeof(T), typeof(string));
            }

            // A type mismatch is only logged here. The cast below still runs on the stored object.
            if (BaseDataTypes[index].GetSourceType != typeof(T))
                StorageLog.Logger.w("Incorrect cast type for key {0}, at index {1}, cast type {2}, desired type {3}.", 0, index, typeof(T), BaseDataTypes[index].GetType());

            return (T)GetObject(index);
        }

        /// <summary>
        /// Writes into the decoded Data array in place. Bytes stays stale until DataToBytes or
        /// GetBytes re-encodes it.
        /// </summary>
        protected void SetObject(object value, int index)
        {
            if (BaseDataTypes.Count <= index)
            {
                StorageLog.Logger.e("Requested out of bounds storage index for key {0}, at index {1}, requested type {2}.", 0, index, value?.GetType().Name);
                return;
            }

            if (!BaseDataTypes[index].Validate(value))
            {
                StorageLog.Logger.e("Incorrect storage type for key {0}, at index {1}, requested type {2}, desired type {3}.", 0, index, value?.GetType().Name, BaseDataTypes[index].GetType().Name);
                return;
            }

            Data[index] = value;
        }

        public bool IsObjectsChanged(object[] newObjects)
        {
            return IsObjectsChanged(BaseDataTypes, Data, newObjects);
        }

        /// <summary>
        /// Each data type decides for its own field whether the value changed. Both arrays are
        /// indexed up to the number of data types.
        /// </summary>
        private static bool IsObjectsChanged(IList<BaseDataType> dataTypes, object[] oldObjects, object[] newObjects)
        {
            for (var i = 0; i < dataTypes.Count; i++)
            {
                if (dataTypes[i].IsObjectsChanged(oldObjects[i], newObjects[i]))
                {
                    return true;
                }
            }
            return false;
        }

        protected void DataToBytes()
        {
            GetBytes();
        }

        /// <summary>
        /// Re-encodes Data and also stores the result in Bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            return Bytes = Methods.ToByteArray(BaseDataTypes, Data);
        }
    }
}
