/*
 * Fills an in-memory persistence with records and then reads them back through the static Storage.
 * The Put helper builds each record from text fields and stores only its bytes under a key and
 * version. Main stores two versions of hero 1, one version of hero 2, hero 1's English name as a
 * separate localized record, and an item grid's header with two rows. It then hands the cache, the
 * persistence and a console log to Storage.Init, sets the version and language, and prints the
 * heroes and the grid.
 */
using System;
using System.Collections.Generic;
using Obravel.Logger;

namespace Obravel.Storage.Example
{
    /// <summary>
    /// A hero: level, title and a localized name.
    /// </summary>
    public class Hero : BaseStorageItem
    {
        /// <summary>
        /// Index 0 is the first field in the record's bytes, and Get&lt;byte&gt;(0) reads the same
        /// index back.
        /// </summary>
        [Data(Desc = "Level", Index = 0)]
        public byte Level
        {
            get { return Get<byte>(0); }
        }

        [Data(Desc = "Title", Index = 1)]
        public string Title
        {
            get { return Get<string>(1); }
        }

        /// <summary>
        /// Marks field 2 as localized; its text is read through Name.
        /// </summary>
        [Data(Desc = "Name", Index = 2)]
        protected Dictionary<string, string> Names { get; set; }

        /// <summary>
        /// Reads field 2, which the Names property marks as localized. The text comes from the
        /// LocalizedSI record that Main stores under LocalizedSK.Create(heroKey, "en", 2), not from
        /// the hero's own bytes.
        /// </summary>
        public string Name
        {
            get { return Get<string>(2); }
        }
    }

    /// <summary>
    /// One row of the item grid.
    /// </summary>
    public class ItemRow : GridRowStorageItem
    {
        [Data(Desc = "Price", Index = 0)]
        public ushort Price
        {
            get { return Get<ushort>(0); }
        }
    }

    /// <summary>
    /// Items 1..count, stored under grid key 5.
    /// </summary>
    public class ItemGrid : ByteStaticGSI<ItemRow>
    {
        public override byte GridKey
        {
            get { return 5; }
        }
    }

    /// <summary>
    /// Stores a few records, then loads them back through Storage.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var persistence = new MemoryPersistence();
            var heroKey = new StorageKey(1);
            // Hero 1 is stored at both version 1 and version 2, so the later Get with version 1
            // has an older record to find. The empty third text belongs to the localized Name
            // field.
            Put(persistence, new Hero(), heroKey, 1, "3", "Knight", "");
            Put(persistence, new Hero(), heroKey, 2, "4", "Knight", "");
            Put(persistence, new Hero(), new StorageKey(2), 1, "7", "Mage", "");
            Put(persistence, new LocalizedSI(), LocalizedSK.Create(heroKey, "en", 2), 1, "Arthur");
            var grid = new ItemGrid();
            Put(persistence, grid, new StorageKey(grid.GridKey), 1, "2");
            Put(persistence, new ItemRow(), grid.GetInnerStorageKey((byte)1), 1, "100");
            Put(persistence, new ItemRow(), grid.GetInnerStorageKey((byte)2), 1, "250");

            // ConsoleLog.ShouldLog keeps a line only when its level is at least Warning, so debug
            // lines are dropped and warnings and errors are printed.
            Storage.Init(new MemoryInstanceCache(), persistence, new ConsoleLog(LogLevel.Warning));
            // At version 2, MemoryPersistence.GetVersion(key, 2) gives 2 for hero 1, which has
            // versions 1 and 2, and 1 for hero 2, which has only version 1.
            Storage.Version = 2;
            Storage.Language = "en";

            var hero = Storage.Get<Hero>(heroKey);
            Console.WriteLine("Hero 1, version {0}: {1}Name = {2}", hero.Version, hero, hero.Name);
            var oldHero = Storage.Get<Hero>(heroKey, 1);
            Console.WriteLine("Hero 1, version {0}: {1}", oldHero.Version, oldHero);
            var mage = Storage.Get<Hero>(new StorageKey(2));
            Console.WriteLine("Hero 2, version {0}: {1}", mage.Version, mage);

            // The header stores a count of "2", and only rows 1 and 2 are stored.
            var items = Storage.GetGrid<ItemGrid>();
            Console.WriteLine("Item grid: {0} rows, keys {1}..{2}", items.Count, items.FirstKey, items.LastKey);
            foreach (var row in items.Values)
                Console.WriteLine("Item {0}: {1}", row.Key, row.Value);
        }

        /// <summary>
        /// Only the bytes from GetBytes are stored, and the record object is dropped. The fields
        /// are given in index order, one text per field.
        /// </summary>
        private static void Put(MemoryPersistence persistence, BaseStorageItem record, StorageKey key, int version, params string[] fields)
        {
            record.Init(key, fields);
            persistence.Put(key, version, record.GetBytes());
        }
    }
}
