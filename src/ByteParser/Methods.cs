using System.Collections.Generic;
using System.IO;
using Obravel.ByteParser.DataTypes;

namespace Obravel.ByteParser
{
    /// <summary>
    /// Turns a record's field values into bytes and back, field after field in index order.
    /// </summary>
    public static class Methods
    {
        /// <summary>
        /// Null bytes read as empty, which suits a record whose fields take no bytes.
        /// </summary>
        public static object[] ToObjects(IList<BaseDataType> dataTypes, byte[] bytes)
        {
            var objects = new object[dataTypes.Count];
            using (var reader = new BinaryReader(new MemoryStream(bytes ?? new byte[0])))
            {
                for (var i = 0; i < objects.Length; i++)
                    objects[i] = dataTypes[i].ToObject(reader);
            }
            return objects;
        }

        public static byte[] ToByteArray(IList<BaseDataType> dataTypes, object[] objects)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    for (var i = 0; i < dataTypes.Count; i++)
                        dataTypes[i].ToByteArray(writer, objects[i]);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Parses each string with its field's type, then writes the values.
        /// </summary>
        public static byte[] ToByteArray(IList<BaseDataType> dataTypes, string[] strings, out object[] objects)
        {
            objects = new object[dataTypes.Count];
            for (var i = 0; i < objects.Length; i++)
                objects[i] = dataTypes[i].Parse(strings[i]);
            return ToByteArray(dataTypes, objects);
        }
    }
}
