/*
 * Data type for localized fields. It has size 0, writes nothing and reads back null, so its text
 * never sits in the owning item's bytes.
 */
using System.Collections.Generic;
using System.IO;
using Obravel.ByteParser.DataTypes;

namespace Obravel.Storage
{
    public class LocalizedDictionaryDataType : DictionaryDataType<Dictionary<string, string>>
    {

        public override byte Size
        {
            get { return 0; }
        }

        public override void ToByteArray(BinaryWriter writer, object data)
        {

        }

        public override object ToObject(BinaryReader reader)
        {
            return null;
        }
    }
}
