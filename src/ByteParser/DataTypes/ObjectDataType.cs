using System;
using System.IO;

namespace Obravel.ByteParser.DataTypes
{
    /// <summary>
    /// A value of any type in ValueTypes, or null: one byte telling which (0 for null, else the
    /// type's place in ValueTypes plus one), then the value. Parsed from text as a string.
    /// </summary>
    public class ObjectDataType : BaseDataType<object>
    {
        private static readonly BaseDataType[] ValueTypes =
        {
            new ByteDataType(), new ShortDataType(), new UShortDataType(),
            new ByteArrayDataType(), new ShortArrayDataType(), new UShortArrayDataType(),
            new StringDataType()
        };

        public override byte Size
        {
            get { return 1; }
        }

        public override void ToByteArray(BinaryWriter writer, object data)
        {
            if (data == null)
            {
                writer.Write((byte)0);
                return;
            }

            var index = Array.FindIndex(ValueTypes, x => x.GetSourceType == data.GetType());
            if (index < 0)
                throw new NotSupportedException("No data type for a value of type " + data.GetType());
            writer.Write((byte)(index + 1));
            ValueTypes[index].ToByteArray(writer, data);
        }

        public override object ToObject(BinaryReader reader)
        {
            var tag = reader.ReadByte();
            return tag == 0 ? null : ValueTypes[tag - 1].ToObject(reader);
        }

        public override object Parse(string value)
        {
            return value;
        }
    }
}
