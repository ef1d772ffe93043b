using System;
using System.IO;

namespace Obravel.ByteParser.DataTypes
{
    /// <summary>
    /// How one field of a record is parsed from text, written to bytes and read back.
    /// </summary>
    public abstract class BaseDataType
    {
        public abstract Type GetSourceType { get; }

        /// <summary>
        /// The fewest bytes the field takes; 0 for a field that takes none.
        /// </summary>
        public abstract byte Size { get; }

        public abstract object GetDefaultObject { get; }

        /// <summary>
        /// A value fits when it is of the source type, or is null where the default is null.
        /// </summary>
        public virtual bool Validate(object value)
        {
            return value == null ? GetDefaultObject == null : GetSourceType.IsInstanceOfType(value);
        }

        public virtual bool IsObjectsChanged(object oldObject, object newObject)
        {
            return !Equals(oldObject, newObject);
        }

        public abstract void ToByteArray(BinaryWriter writer, object data);

        public abstract object ToObject(BinaryReader reader);

        public abstract object Parse(string value);
    }

    /// <summary>
    /// A data type whose values are of type T; its default is default(T).
    /// </summary>
    public abstract class BaseDataType<T> : BaseDataType
    {
        public override Type GetSourceType
        {
            get { return typeof(T); }
        }

        public override object GetDefaultObject
        {
            get { return default(T); }
        }
    }
}
