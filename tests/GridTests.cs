/*
 * Tests the grid records against a persistence that StorageTestBase supplies. The test row and
 * grid classes use distinct grid keys from 10 to 14, so their stored headers and rows do not
 * collide. The tests cover static grids, whose keys run from 1 to a stored count; a dynamic grid,
 * whose keys come from a stored array; an enum grid with an excluded value; config rows; and a
 * localized field. Each test stores at version 1 and reads through the static Storage at version
 * 1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Obravel.Storage.Tests
{
    /// <summary>
    /// A grid row with a price.
    /// </summary>
    public class PriceRow : GridRowStorageItem
    {
        [Data(Desc = "Price", Index = 0)]
        public ushort Price
        {
            get { return Get<ushort>(0); }
        }
    }

    /// <summary>
    /// Rows 1..count.
    /// </summary>
    public class PriceGrid : ByteStaticGSI<PriceRow>
    {
        public override byte GridKey
        {
            get { return 10; }
        }
    }

    /// <summary>
    /// Rows under the stored keys.
    /// </summary>
    public class PriceKeyGrid : ShortDynamicGSI<PriceRow>
    {
        public override byte GridKey
        {
            get { return 11; }
        }
    }

    /// <summary>
    /// Rows 1..count, with a count wide enough to take a while to load.
    /// </summary>
    public class WidePriceGrid : UShortStaticGSI<PriceRow>
    {
        public override byte GridKey
        {
            get { return 14; }
        }
    }

    /// <summary>
    /// The numbers start at 1 and fit in one byte, which ColorGrid's Parse relies on when it writes
    /// a color as a single byte.
    /// </summary>
    public enum Color
    {
        Red = 1,
        Green = 2,
        Blue = 3
    }

    /// <summary>
    /// Rows for every color but blue.
    /// </summary>
    public class ColorGrid : EnumKeyGSI<Color, PriceRow>
    {
        public override byte GridKey
        {
            get { return 12; }
        }

        /// <summary>
        /// Without this exclusion the grid's keys would include Blue, and the test expects only Red
        /// and Green.
        /// </summary>
        protected override HashSet<Color> ExcludeInnerKeys
        {
            get { return new HashSet<Color> { Color.Blue }; }
        }

        /// <summary>
        /// Color.Green becomes the single byte 2.
        /// </summary>
        public override byte[] Parse(Color innerKey)
        {
            return new[] { (byte)innerKey };
        }

        /// <summary>
        /// This is the reverse of the byte form, where a key of 2 gives Color.Green.
        /// </summary>
        public override Color Parse(long innerKey)
        {
            return (Color)innerKey;
        }
    }

    /// <summary>
    /// Config rows 1..count.
    /// </summary>
    public class ConfigGrid : ByteStaticGSI<StorageConfigGRSI>
    {
        public override byte GridKey
        {
            get { return 13; }
        }
    }

    public class GridTests : StorageTestBase
    {
        public GridTests()
        {
            // Every Put in these tests stores version 1.
            Storage.Version = 1;
        }

        /// <summary>
        /// Rows are stored only for keys 1 and 2, so with a count of "3", key 3 is inside the grid
        /// but has no stored row.
        /// </summary>
        private void PutPriceGrid(string count)
        {
            var grid = new PriceGrid();
            Put(grid, new StorageKey(grid.GridKey), 1, count);
            Put(new PriceRow(), grid.GetInnerStorageKey((byte)1), 1, "100");
            Put(new PriceRow(), grid.GetInnerStorageKey((byte)2), 1, "200");
        }

        [Fact]
        public void StaticGridGivesRowsUpToItsCountAndChangesIt()
        {
            // A count of 3 with two stored rows lets the test tell a key with no row (3) from a
            // key outside the grid (4).
            PutPriceGrid("3");

            var grid = Storage.GetGrid<PriceGrid>();
            // GetGrid returns the same instance whether the grid type is given as a type argument
            // or as a Type.
            Assert.Same(grid, Storage.GetGrid(typeof(PriceGrid), null));
            Assert.Equal(new byte[] { 1, 2, 3 }, grid.Keys.OrderBy(x => x));
            Assert.Equal(3, grid.LastKey);
            Assert.Equal(new byte[] { 1, 2, 3 }, grid.InnerSKeys.Select(x => x.GetInnerKey).OrderBy(x => x));
            Assert.True(grid.ContainsInnerKey(3));
            Assert.False(grid.ContainsInnerKey(4));
            Assert.Equal(100, grid.Get((byte)1).Price);
            Assert.Equal(200, grid.Get("2").Price);
            Assert.Equal((ushort)200, ((PriceRow)grid.Get(2L)).Price);
            // A key inside the count with no stored row still gives a row, and its price reads 0.
            Assert.Equal(0, grid.Get((byte)3).Price);
            Assert.Equal(0, grid.Get((byte)4).Price);
            Assert.Equal(new ushort[] { 100, 200 }, grid.Get(new byte[] { 1, 2 }).Select(x => x.Price).OrderBy(x => x));
            Assert.Equal(new ushort[] { 100, 200 }, grid.Get(new[] { "1", "2" }).Select(x => x.Price).OrderBy(x => x));
            PriceRow row;
            // Before PreLoad, TryGet fails for key 4, which is outside the count. After PreLoad it
            // finds key 2 with its stored price.
            Assert.False(grid.TryGet(4, out row));
            grid.PreLoad();
            Assert.True(grid.TryGet(2, out row));
            Assert.Equal(200, row.Price);

            // The count goes from 3 to 5 after AddLast(2) and back to 4 after DeleteLast. GetBytes
            // then holds only that count as one byte.
            grid.AddLast(2);
            grid.DeleteLast();
            Assert.Equal(4, grid.Count);
            Assert.Equal(new byte[] { 4 }, grid.GetBytes());
            // Deleting 9 rows from a count of 4 is expected to leave 0, not a wrapped-around byte.
            grid.DeleteLast(9);
            Assert.Equal(0, grid.Count);
        }

        [Fact]
        public void GridKeepsEveryInnerKeyAfterValuesAreRead()
        {
            PutPriceGrid("2");

            var grid = Storage.GetGrid<PriceGrid>();
            Assert.Equal(2, grid.Values.Count);
            Assert.Equal(2, grid.BaseInnerKeys.Count);
        }

        /// <summary>
        /// Checks that a reader on the test thread gets the complete key set and row set, all 20000
        /// entries, while another thread is still building them.
        /// </summary>
        [Fact]
        public void GridGivesBothKeySetsAndBothRowSetsWhileAnotherThreadBuildsThem()
        {
            var stored = new WidePriceGrid();
            Put(stored, new StorageKey(stored.GridKey), 1, "20000");
            var grid = Storage.GetGrid<WidePriceGrid>();

            // Reads the other set as soon as the building thread sets the field that its lock check reads.
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The field is looked up on the generic base type, because GetField with NonPublic on
            // the derived type does not return private fields declared in a base class.
            var innerKeys = typeof(GridStorageItem<ushort, PriceRow>).GetField("_innerSKeys", flags);
            Task building = Task.Run(() => grid.InnerSKeys);
            // The loop spins until the other thread has set the field. The IsCompleted check also
            // ends the loop if the field is never seen set.
            while (innerKeys.GetValue(grid) == null && !building.IsCompleted)
            {
            }
            Assert.Equal(20000, grid.BaseInnerKeys.Count);

            var values = typeof(GridStorageItem<ushort, PriceRow>).GetField("_values", flags);
            building = Task.Run(() => grid.InitValues());
            while (values.GetValue(grid) == null && !building.IsCompleted)
            {
            }
            Assert.Equal(20000, grid.BaseValues.Count);
        }

        [Fact]
        public void DynamicGridTakesItsKeysFromTheStoredArray()
        {
            // When nothing is stored, the dynamic grid has no keys.
            Assert.Equal(0, Storage.GetGrid<PriceKeyGrid>().Count);

            var stored = new PriceKeyGrid();
            // The header's text is parsed as an array of shorts, so the grid's keys become -1 and
            // 20. Only key -1 gets a stored row.
            Put(stored, new StorageKey(stored.GridKey), 1, "-1,20");
            Put(new PriceRow(), stored.GetInnerStorageKey((short)-1), 1, "7");

            var grid = Storage.GetGrid<PriceKeyGrid>();
            Assert.Equal(new short[] { -1, 20 }, grid.Keys.OrderBy(x => x));
            Assert.Equal(7, grid.Get((short)-1).Price);
            // The same keys count as unchanged, and a set that is missing 20 counts as changed.
            Assert.False(grid.IsChangedDynamicInnerKeys(new object[] { (short)-1, (short)20 }));
            Assert.True(grid.IsChangedDynamicInnerKeys(new object[] { (short)-1 }));
            // After the keys are replaced with just 5, the count is 1, and the new set is what
            // later comparisons are made against.
            grid.SetDynamicInnerKeys(new object[] { (short)5 });
            Assert.Equal(1, grid.Count);
            Assert.False(grid.IsChangedDynamicInnerKeys(new object[] { (short)5 }));
        }

        [Fact]
        public void EnumGridHasEveryValueButTheExcluded()
        {
            // Only Green has a stored row, and no grid header is stored for this grid.
            Put(new PriceRow(), new ColorGrid().GetInnerStorageKey(Color.Green), 1, "30");

            var grid = Storage.GetGrid<ColorGrid>();
            Assert.Equal(new[] { Color.Red, Color.Green }, grid.Keys.OrderBy(x => x));
            // Parse takes the enum name, so Get("Green") finds the row with the stored price of
            // 30.
            Assert.Equal(Color.Green, grid.Parse("Green"));
            Assert.Equal(30, grid.Get("Green").Price);
        }

        [Fact]
        public void ConfigRowsGiveBackStoredTextAndNumber()
        {
            var stored = new ConfigGrid();
            Put(stored, new StorageKey(stored.GridKey), 1, "2");
            Put(new StorageConfigGRSI(), stored.GetInnerStorageKey((byte)1), 1, "abc");
            var number = new StorageConfigGRSI();
            // This row is built from objects rather than text and is put straight into the
            // persistence. The read-back then checks that a short value comes back as a short.
            number.Init(stored.GetInnerStorageKey((byte)2), new object[] { (short)42 });
            _persistence.Put(number.SK, 1, number.GetBytes());

            var grid = Storage.GetGrid<ConfigGrid>();
            Assert.Equal("abc", grid.Get((byte)1).Value);
            Assert.Equal((short)42, grid.Get((byte)2).Value);
        }

        [Fact]
        public void LocalizedFieldReadsTheTextOfTheLanguage()
        {
            var key = new StorageKey(20);
            // The record is stored with empty bytes, because its only field is localized and takes
            // no bytes of the record's own.
            _persistence.Put(key, 1, new byte[0]);
            // The text belongs to the record's key, the language "en" and field index 0.
            Put(new LocalizedSI(), LocalizedSK.Create(key, "en", 0), 1, "Arthur");

            var record = Storage.Get<LocalizedOnlyRecord>(key);
            Assert.Equal(1, record.Version);
            Assert.Equal("Arthur", record.Name);
            Storage.Language = "de";
            // The same instance gives an empty string after the language changes, so Name follows
            // Storage.Language each time it is read.
            Assert.Equal(string.Empty, record.Name);
        }
    }
}
