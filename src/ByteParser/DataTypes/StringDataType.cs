using System.IO;

namespace Obravel.ByteParser.DataTypes
{
    /// <summary>
    /// UTF-8 text behind its 7-bit encoded length; the default is an empty string.
    /// </summary>
    public class StringDataType : BaseDataType<string>
    {
        public override byte Size
        {
            get { return 1; }
        }

        public override object GetDefaultObject
        {
            get { return string.Empty; }
        }

        public override void ToByteArray(BinaryWriter writer, object data)
        {
            writer.Write((string)data);
        }

        public override object ToObject(BinaryReader reader)
        {
            return reader.ReadString();
        }

        public override object Parse(string value)
        {
            return value;
        }
    }
}
