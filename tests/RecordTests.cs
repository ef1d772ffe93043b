/*
 * Tests the way a record's fields are parsed, written to bytes, read back, compared and printed,
 * and how storage keys turn into numbers and bytes. TestRecord has one field of each data type, in
 * index order; LocalizedOnlyRecord has only a localized field; IntRecord uses a type that has no
 * data type. Test parallelization is turned off for the assembly, because these tests and the grid
 * tests set static state such as StorageLog.Logger and Storage.Version.
 */
using System;
using System.Collections.Generic;
using Obravel.ByteParser.DataTypes;
using Obravel.Logger;
using Obravel.Storage.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obravel.Storage.Tests
{
    /// <summary>
    /// A record with a field of each data type; field 1 has no Desc.
    /// </summary>
    public class TestRecord : BaseStorageItem
    {
        [Data(Desc = "Byte", Index = 0)]
        public byte Number
        {
            get { return Get<byte>(0); }
            set { SetObject(value, 0); }
        }

        [Data(Index = 1)]
        public short Small
        {
            get { return Get<short>(1); }
        }

        [Data(Desc = "UShort", Index = 2)]
        public ushort Wide
        {
            get { return Get<ushort>(2); }
        }

        [Data(Desc = "Bytes", Index = 3)]
        public byte[] ByteArray
        {
            get { return Get<byte[]>(3); }
            set { SetObject(value, 3); }
        }

        [Data(Desc = "Shorts", Index = 4)]
        public short[] ShortArray
        {
            get { return Get<short[]>(4); }
        }

        [Data(Desc = "UShorts", Index = 5)]
        public ushort[] UShortArray
        {
            get { return Get<ushort[]>(5); }
        }

        [Data(Desc = "Text", Index = 6)]
        public string Text
        {
            get { return Get<string>(6); }
        }

        [Data(Desc = "Value", Index = 7)]
        public object Value
        {
            get { return Get<object>(7); }
        }

        [Data(Desc = "Name", Index = 8)]
        protected Dictionary<string, string> Names { get; set; }

        public string Name
        {
            get { return Get<string>(8); }
        }

        public void Set(object value, int index)
        {
            SetObject(value, index);
        }
    }

    /// <summary>
    /// A record whose only field is localized, so it takes no bytes.
    /// </summary>
    public class LocalizedOnlyRecord : BaseStorageItem
    {
        [Data(Desc = "Name", Index = 0)]
        protected Dictionary<string, string> Names { get; set; }

        public string Name
        {
            get { return Get<string>(0); }
        }
    }

    /// <summary>
    /// A record with a field type that has no data type.
    /// </summary>
    public class IntRecord : BaseStorageItem
    {
        [Data(Desc = "Int", Index = 0)]
        public int Number
        {
            get { return Get<int>(0); }
        }
    }

    public class RecordTests
    {
        /// <summary>
        /// There is one value per TestRecord field, in index order. "hi" goes to the object field,
        /// and null goes to the localized Names field.
        /// </summary>
        private static readonly object[] Values =
        {
            (byte)7, (short)-300, (ushort)60000, new byte[] { 1, 2 }, new short[] { -1, 2 }, new ushort[] { 3, 4 }, "text", "hi", null
        };

        public RecordTests()
        {
            // Only error lines reach the console.
            StorageLog.Logger = new ConsoleLog(LogLevel.Error);
        }

        private static TestRecord Created()
        {
            var record = new TestRecord();
            // Clone gives each record its own array, so nothing done to it leaves the shared
            // Values changed. The clone is shallow, so the arrays inside it are still shared.
            record.Init(new StorageKey(1), (object[])Values.Clone());
            return record;
        }

        [Fact]
        public void ObjectsBytesAndStringsGiveTheSameRecord()
        {
            var bytes = Created().GetBytes();

            var read = new TestRecord();
            // Reading the bytes back gives values equal to Values, including null for the
            // localized field.
            Assert.True(read.Init(new StorageKey(1), bytes));
            Assert.Equal(Values, read.Data);
            Assert.Equal(-300, read.Small);
            Assert.Equal(new short[] { -1, 2 }, read.ShortArray);

            var parsed = new TestRecord();
            // The spaces in "-1, 2" are trimmed before each element is parsed. The empty last text
            // parses to null for the localized field. Both give bytes equal to those from the
            // objects.
            parsed.Init(new StorageKey(1), new[] { "7", "-300", "60000", "1,2", "-1, 2", "3,4", "text", "hi", "" });
            Assert.Equal(bytes, parsed.GetBytes());
        }

        [Fact]
        public void InitSetObjectAndChangesFollowTheFieldTypes()
        {
            // Empty bytes fail for a record that has fields to read, but succeed for one whose
            // only field takes no bytes.
            Assert.False(new TestRecord().Init(new StorageKey(1), new byte[0]));
            Assert.True(new LocalizedOnlyRecord().Init(new StorageKey(1), new byte[0]));
            // BaseLibrary.GetValue finds no data type for int and throws NotSupportedException,
            // and its message names the type.
            Assert.Contains("System.Int32", Assert.Throws<NotSupportedException>(() => new IntRecord().Number).Message);

            var record = Created();
            // A string does not fit the byte field, and the test expects the field to keep 7.
            record.Set("wrong", 0);
            Assert.Equal(7, record.Number);
            record.Number = 9;
            Assert.Equal(9, record.Number);

            var same = (object[])Values.Clone();
            // A new array with the same contents counts as unchanged, because array fields are
            // compared element by element with SequenceEqual.
            same[3] = new byte[] { 1, 2 };
            Assert.False(Created().IsObjectsChanged(same));
            same[3] = new byte[] { 1, 3 };
            Assert.True(Created().IsObjectsChanged(same));
        }

        [Fact]
        public void ToStringNamesFieldsAndGetIndexesPicksByDataType()
        {
            var record = Created();

            // A field is named by its Desc, or by its property name where it has none, as with
            // Small. Arrays print as their type name, and the null localized field prints as
            // empty.
            Assert.Equal("\"Byte\" = 7; \"Small\" = -300; \"UShort\" = 60000; \"Bytes\" = System.Byte[]; \"Shorts\" = System.Int16[]; "
                + "\"UShorts\" = System.UInt16[]; \"Text\" = text; \"Value\" = hi; \"Name\" = ; ", record.ToString());
            // Only index 1 has ShortDataType, and only index 6 has StringDataType. The "hi" at
            // index 7 is left out because its field's data type is ObjectDataType.
            Assert.Equal(new Dictionary<byte, short> { { 1, -300 } }, record.GetIndexes<ShortDataType, short>());
            Assert.Equal(new Dictionary<byte, string> { { 6, "text" } }, record.GetIndexes<StringDataType, string>());
        }

        [Fact]
        public void StorageKeysConvertCompareAndNest()
        {
            // 513 is 0x0201, which gives the bytes [1, 2] with the low byte first. A trailing zero
            // byte does not change the number, and 0 gives no bytes at all.
            var key = new StorageKey(513);
            Assert.Equal("Key = 513, bytes=[1, 2]", key.ToStringFull());
            Assert.Equal(513, new StorageKey(new byte[] { 1, 2, 0 }).Key);
            Assert.Equal("Key = 0, bytes=[]", new StorageKey(0L).ToStringFull());

            Assert.Equal(key, new StorageKey(new byte[] { 1, 2 }));
            // A LocalizedSK with the same number is not equal to a plain StorageKey.
            Assert.NotEqual<StorageKey>(key, new LocalizedSK(513));
            Assert.NotEqual(key, new StorageKey(514));

            // For grid key 5 and inner bytes 0x34, 0x12, Key is 0x123405: the grid key is the low
            // byte and the inner bytes follow, low byte first. GetInnerKey gives 0x1234.
            var rowKey = new GridStorageKey<short>(1, x => (short)x, 5, 0x34, 0x12);
            Assert.Equal(0x123405, rowKey.Key);
            Assert.Equal((short)0x1234, rowKey.GetInnerKey);

            // The bytes are the base key 2, the two bytes of "en" and the field index 2. Read low
            // byte first, they give 0x026E6502.
            Assert.Equal("Key = " + 0x026E6502 + ", bytes=[2, 101, 110, 2]", LocalizedSK.Create(new StorageKey(2), "en", 2).ToStringFull());
        }
    }
}
