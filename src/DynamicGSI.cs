/*
 * Grid items whose inner keys are an explicit array stored as field 0 of the grid item itself.
 * Count comes from that array, and the keys can be replaced or compared with a new set of boxed
 * values. The byte, short and ushort variants define how an inner key is encoded into key bytes,
 * parsed from a string, and narrowed from a long.
 */
using System.Collections.Generic;
using System.Linq;
using Obravel.ByteParser.DataTypes;

namespace Obravel.Storage
{
    public abstract class DynamicGSI<T, TR> : GridStorageItem<T, TR>, IDynamicGSI
        where T : struct
        where TR : GridRowStorageItem
    {
        [Data(Desc = "Dynamic inner keys", Index = 0)]
        protected T[] DynamicInnerKeys
        {
            get { return Get<T[]>(0); }
            private set { SetObject(value, 0); }
        }

        /// <summary>
        /// Each value is unboxed to exactly T. A boxed value of another numeric type, such as an
        /// int for a short grid, throws InvalidCastException.
        /// </summary>
        public void SetDynamicInnerKeys(IEnumerable<object> values)
        {
            DynamicInnerKeys = ConverToT(values).ToArray();
        }

        public bool IsChangedDynamicInnerKeys(IEnumerable<object> values)
        {
            // The comparison is made by the data type of field 0.
            return BaseDataTypes[0].IsObjectsChanged(DynamicInnerKeys, ConverToT(values).ToArray());
        }

        private static IEnumerable<T> ConverToT(IEnumerable<object> enumerable)
        {
            foreach (var o in enumerable)
            {
                yield return (T)o;
            }
        }

        public override bool IsDynamic
        {
            get { return true; }
        }

        public override int Count
        {
            get { return DynamicInnerKeys.Length; }
        }

        protected override IEnumerable<T> InnerKeys
        {
            get { return DynamicInnerKeys; }
        }
    }

    public abstract class ByteDynamicGSI<TR> : DynamicGSI<byte, TR>
        where TR : GridRowStorageItem
    {
        public override byte[] Parse(byte innerKey)
        {
            return new[] { innerKey };
        }
        public override byte Parse(string innerKey)
        {
            return byte.Parse(innerKey);
        }

        public override byte Parse(long innerKey)
        {
            return (byte)innerKey;
        }
    }

    public abstract class ShortDynamicGSI<TR> : DynamicGSI<short, TR>
        where TR : GridRowStorageItem
    {

        /// <summary>
        /// Encodes two bytes, low byte first. For example, 258 becomes {2, 1}.
        /// </summary>
        public override byte[] Parse(short innerKey)
        {
            return new[] { (byte)innerKey, (byte)(innerKey >> 8) };
        }
        public override short Parse(string innerKey)
        {
            return short.Parse(innerKey);
        }
        /// <summary>
        /// Narrowing keeps only the low 16 bits of the long.
        /// </summary>
        public override short Parse(long innerKey)
        {
            return (short)innerKey;
        }


    }

    public abstract class UShortDynamicGSI<TR> : DynamicGSI<ushort, TR>
        where TR : GridRowStorageItem
    {

        public override byte[] Parse(ushort innerKey)
        {
            return new[] { (byte)innerKey, (byte)(innerKey >> 8) };
        }
        public override ushort Parse(string innerKey)
        {
            return ushort.Parse(innerKey);
        }
        public override ushort Parse(long innerKey)
        {
            return (ushort)innerKey;
        }

    }
}
