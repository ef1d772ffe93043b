/*
 * Defines fixed-size number fields for records. Each concrete type passes its byte width and three
 * delegates to NumberDataType: a BinaryWriter write, a BinaryReader read and a parse from text.
 * The base class sends ToByteArray, ToObject and Parse through those delegates. Each write lambda
 * picks the Write overload by the static type of x, so it writes exactly the number's own width.
 */
using System;
using System.IO;

namespace Obravel.ByteParser.DataTypes
{
    /// <summary>
    /// A number of fixed size, written and read by BinaryWriter and BinaryReader (little-endian).
    /// </summary>
    public abstract class NumberDataType<T> : BaseDataType<T>
    {
        private readonly byte _size;
        private readonly Action<BinaryWriter, T> _write;
        private readonly Func<BinaryReader, T> _read;
        private readonly Func<string, T> _parse;

        protected NumberDataType(byte size, Action<BinaryWriter, T> write, Func<BinaryReader, T> read, Func<string, T> parse)
        {
            _size = size;
            _write = write;
            _read = read;
            _parse = parse;
        }

        public override byte Size
        {
            get { return _size; }
        }

        public override void ToByteArray(BinaryWriter writer, object data)
        {
            // The unboxing cast needs a value of exactly type T; for example, a boxed int given to
            // the byte type throws InvalidCastException.
            _write(writer, (T)data);
        }

        public override object ToObject(BinaryReader reader)
        {
            return _read(reader);
        }

        public override object Parse(string value)
        {
            // The framework parsers throw on empty text and on text out of range, such as "256"
            // for a byte or "-1" for a ushort.
            return _parse(value);
        }
    }

    /// <summary>
    /// One byte.
    /// </summary>
    public class ByteDataType : NumberDataType<byte>
    {
        public ByteDataType() : base(1, (w, x) => w.Write(x), r => r.ReadByte(), byte.Parse)
        {
        }
    }

    /// <summary>
    /// Two bytes.
    /// </summary>
    public class ShortDataType : NumberDataType<short>
    {
        public ShortDataType() : base(2, (w, x) => w.Write(x), r => r.ReadInt16(), short.Parse)
        {
        }
    }

    /// <summary>
    /// Two bytes.
    /// </summary>
    public class UShortDataType : NumberDataType<ushort>
    {
        public UShortDataType() : base(2, (w, x) => w.Write(x), r => r.ReadUInt16(), ushort.Parse)
        {
        }
    }
}
