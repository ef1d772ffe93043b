using System.IO;
using System.Linq;

namespace Obravel.ByteParser.DataTypes
{
    /// <summary>
    /// An array: its length as a 7-bit encoded number, then each element by the element's type.
    /// Parsed from its elements' texts split by commas; an empty text is an empty array.
    /// </summary>
    public abstract class ArrayDataType<T> : BaseDataType<T[]>
    {
        private readonly BaseDataType<T> _element;

        protected ArrayDataType(BaseDataType<T> element)
        {
            _element = element;
        }

        public override byte Size
        {
            get { return 1; }
        }

        public override object GetDefaultObject
        {
            get { return new T[0]; }
        }

        public override bool IsObjectsChanged(object oldObject, object newObject)
        {
            if (oldObject == null || newObject == null)
                return oldObject != newObject;
            return !((T[])oldObject).SequenceEqual((T[])newObject);
        }

        public override void ToByteArray(BinaryWriter writer, object data)
        {
            var array = (T[])data;
            writer.Write7BitEncodedInt(array.Length);
            foreach (var element in array)
                _element.ToByteArray(writer, element);
        }

        public override object ToObject(BinaryReader reader)
        {
            var array = new T[reader.Read7BitEncodedInt()];
            for (var i = 0; i < array.Length; i++)
                array[i] = (T)_element.ToObject(reader);
            return array;
        }

        public override object Parse(string value)
        {
            if (value.Length == 0)
                return new T[0];
            return value.Split(',').Select(x => (T)_element.Parse(x.Trim())).ToArray();
        }
    }

    /// <summary>
    /// An array of bytes.
    /// </summary>
    public class ByteArrayDataType : ArrayDataType<byte>
    {
        public ByteArrayDataType() : base(new ByteDataType())
        {
        }
    }

    /// <summary>
    /// An array of shorts.
    /// </summary>
    public class ShortArrayDataType : ArrayDataType<short>
    {
        public ShortArrayDataType() : base(new ShortDataType())
        {
        }
    }

    /// <summary>
    /// An array of ushorts.
    /// </summary>
    public class UShortArrayDataType : ArrayDataType<ushort>
    {
        public UShortArrayDataType() : base(new UShortDataType())
        {
        }
    }
}
