/*
 * Grid items whose inner keys are the consecutive range FirstKey through FirstKey + count - 1. The
 * count is stored as field 0 of the grid item itself. Extension methods on IStaticGSI grow or
 * shrink that range by adjusting the count, which never goes below zero. The byte, short and
 * ushort variants supply conversions between the count type and int, along with key encoding and
 * parsing.
 */
using Obravel.ByteParser.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using Obravel.Extentions;

namespace Obravel.Storage
{
    public static class IStaticGSIExt
    {
        public static void DeleteLast(this IStaticGSI gsi)
        {
            gsi.ChangeCount(-1);
        }
        public static void DeleteLast(this IStaticGSI gsi, byte count)
        {
            // The byte count is negated, so DeleteLast(gsi, 3) lowers the count by 3.
            gsi.ChangeCount(-1 * count);
        }

        public static void AddLast(this IStaticGSI gsi)
        {
            gsi.ChangeCount(1);
        }
        public static void AddLast(this IStaticGSI gsi, byte count)
        {
            gsi.ChangeCount(count);
        }
    }

    public abstract class StaticGSI<T, TR> : GridStorageItem<T, TR>, IStaticGSI
        where T : struct
        where TR : GridRowStorageItem
    {

        [Data(Desc = "Inner keys count", Index = 0)]
        protected T InnerKeysCount
        {
            get { return Get<T>(0); }
            private set { SetObject(value, 0); }
        }
        public override bool IsStatic
        {
            get { return true; }
        }

        /// <summary>
        /// Defaults to 1. For example, with a count of 3 the keys are 1, 2 and 3, and LastKey is 3.
        /// </summary>
        public virtual int FirstKey
        {
            get { return 1; }
        }

        public int LastKey
        {
            get { return FirstKey + Count - 1; }
        }

        public override int Count
        {
            get { return Convert(InnerKeysCount); }
        }

        protected override IEnumerable<T> InnerKeys
        {
            get
            {
                // LastKey is read again on each step, so it follows the stored count as it is at
                // that moment.
                for (var i = FirstKey; i <= LastKey; i++)
                {
                    yield return Convert(i);
                }
            }
        }

        protected abstract T Convert(int i);
        protected abstract int Convert(T i);

        /// <summary>
        /// Clamps at zero: a count of 2 changed by -5 becomes 0. The new count goes through
        /// SetObject, so it changes Data only, not Bytes.
        /// </summary>
        public void ChangeCount(int value)
        {
            InnerKeysCount = Convert(Math.Max(0, Count + value));
        }
    }

    public abstract class ByteStaticGSI<TR> : StaticGSI<byte, TR>
        where TR : GridRowStorageItem
    {
        protected override int Convert(byte i)
        {
            return i;
        }

        protected override byte Convert(int i)
        {
            // Narrowing keeps only the low 8 bits. For example, 300 becomes 44.
            return (byte)i;
        }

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

    public abstract class ShortStaticGSI<TR> : StaticGSI<short, TR>
        where TR : GridRowStorageItem
    {
        protected override int Convert(short i)
        {
            return i;
        }

        protected override short Convert(int i)
        {
            return (short)i;
        }

        public override byte[] Parse(short innerKey)
        {
            // Encodes two bytes, low byte first, in the same way as the dynamic short grid.
            return new[] { (byte)innerKey, (byte)(innerKey >> 8) };
        }
        public override short Parse(string innerKey)
        {
            return short.Parse(innerKey);
        }
        public override short Parse(long innerKey)
        {
            return (short)innerKey;
        }


    }

    public abstract class UShortStaticGSI<TR> : StaticGSI<ushort, TR>
        where TR : GridRowStorageItem
    {
        protected override int Convert(ushort i)
        {
            return i;
        }

        protected override ushort Convert(int i)
        {
            return (ushort)i;
        }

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
