/*
 * Tests of the static Storage class on in-memory persistence and cache. Each test writes records
 * straight to persistence as bytes through Put, then reads them back through Storage and checks
 * decoding, cache identity, version choice, defaults for missing data, bulk fetches, removal and
 * clearing. The base constructor re-initialises Storage before every test, because its state is
 * static and would otherwise carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obravel.Logger;
using Obravel.Storage.Example;
using Xunit;

namespace Obravel.Storage.Tests
{
    /// <summary>
    /// A record with a number and a text.
    /// </summary>
    public class SmallRecord : BaseStorageItem
    {
        /// <summary>
        /// Index must match the position passed to Get and the order of the texts given to Put, so
        /// "3", "old" yields Number 3 and Text "old".
        /// </summary>
        [Data(Desc = "Number", Index = 0)]
        public byte Number
        {
            get { return Get<byte>(0); }
        }

        [Data(Desc = "Text", Index = 1)]
        public string Text
        {
            get { return Get<string>(1); }
        }
    }

    /// <summary>
    /// Starts Storage afresh for each test, on the example's in-memory classes.
    /// </summary>
    public abstract class StorageTestBase
    {
        protected readonly MemoryPersistence _persistence = new MemoryPersistence();

        protected StorageTestBase()
        {
            // xUnit builds a new test class instance per test, so each test gets a fresh cache and
            // a fresh persistence store.
            Storage.Init(new MemoryInstanceCache(), _persistence, new ConsoleLog(LogLevel.Error));
            // Starting from 0, the first test expects Storage.Version to become 2 after a Get when
            // version 2 is the newest one stored.
            Storage.Version = 0;
            Storage.Language = "en";
        }

        /// <summary>
        /// Stores a record made from the fields' texts under key and version.
        /// </summary>
        protected void Put(BaseStorageItem record, StorageKey key, int version, params string[] fields)
        {
            // Writing to persistence directly skips the cache, so later reads must decode the
            // bytes.
            record.Init(key, fields);
            _persistence.Put(key, version, record.GetBytes());
        }
    }

    public class StorageTests : StorageTestBase
    {
        [Fact]
        public void GetDecodesCachesAndTakesTheVersion()
        {
            // With two versions under one key, Get without a version must return version 2, and
            // Get with version 1 must return the older record.
            Put(new SmallRecord(), new StorageKey(1), 1, "3", "old");
            Put(new SmallRecord(), new StorageKey(1), 2, "4", "new");

            var record = Storage.Get<SmallRecord>(new StorageKey(1));
            Assert.Equal(2, Storage.Version);
            Assert.Equal(2, record.Version);
            Assert.Equal(4, record.Number);
            Assert.Equal("new", record.Text);
            // Same instance on the second call shows that the decoded record was cached.
            Assert.Same(record, Storage.Get<SmallRecord>(new StorageKey(1)));

            var old = Storage.Get<SmallRecord>(new StorageKey(1), 1);
            Assert.Equal(3, old.Number);
            Assert.Equal("old", old.Text);
        }

        [Fact]
        public void GetGivesDefaultsForMissingOrEmptyBytes()
        {
            Storage.Version = 1;
            // Key 2 holds zero-length bytes, while key 1 is never stored.
            _persistence.Put(new StorageKey(2), 1, new byte[0]);

            var missing = Storage.Get<SmallRecord>(new StorageKey(1));
            Assert.Equal(0, missing.Version);
            Assert.Equal(0, missing.Number);
            Assert.Equal(string.Empty, missing.Text);
            // A missing key gives a version-0 default that is cached; empty bytes give defaults
            // that are not cached (NotSame below).
            Assert.Same(missing, Storage.Get<SmallRecord>(new StorageKey(1)));

            var empty = Storage.Get<SmallRecord>(new StorageKey(2));
            Assert.Equal(string.Empty, empty.Text);
            Assert.NotSame(empty, Storage.Get<SmallRecord>(new StorageKey(2)));
        }

        [Fact]
        public void GetOfManyKeysGivesEachKeyItsRecord()
        {
            Storage.Version = 1;
            // Three grid keys that differ only in the last argument, which GetAllInner later uses
            // as the dictionary key.
            var keys = new byte[] { 1, 2, 3 }.Select(x => new GridStorageKey<byte>(1, k => (byte)k, 9, x)).ToArray();
            Put(new SmallRecord(), keys[0], 1, "10", "cached");
            Put(new SmallRecord(), keys[1], 1, "20", "stored");
            var cached = Storage.Get<SmallRecord>(keys[0]);

            // The result mixes the cached instance for keys[0], the decoded record for keys[1] and
            // a default for the unstored keys[2].
            var records = Storage.Get<SmallRecord>(new HashSet<StorageKey>(keys)).ToDictionary(x => x.SK);
            Assert.Same(cached, records[keys[0]]);
            Assert.Equal("stored", records[keys[1]].Text);
            Assert.Equal(0, records[keys[2]].Number);

            // After clearing, only keys[1] is re-cached, so GetAllInner must merge one cached
            // entry, one stored entry and one missing entry: 10, 20, 0.
            Storage.InstanceCache.Clear();
            Storage.Get<SmallRecord>(keys[1]);
            var inner = Storage.GetAllInner<byte, SmallRecord>(new HashSet<StorageKey>(keys));
            Assert.Equal(new byte[] { 10, 20, 0 }, new byte[] { 1, 2, 3 }.Select(x => inner[x].Number));
        }

        [Fact]
        public void GetDefaultRemoveAndClear()
        {
            Storage.Version = 1;
            Put(new SmallRecord(), new StorageKey(1), 1, "5", "one");
            Put(new SmallRecord(), new StorageKey(2), 1, "6", "two");

            // The default takes the current Storage.Version (1) and empty text.
            var fallback = (SmallRecord)Storage.GetDefault(new StorageKey(3), typeof(SmallRecord));
            Assert.Equal(1, fallback.Version);
            Assert.Equal(string.Empty, fallback.Text);

            Assert.Equal(5, Storage.Get<SmallRecord>(new StorageKey(1)).Number);
            // Removing id 1 makes key 1 read as a default and leaves key 2 intact.
            Storage.Remove(new[] { 1L });
            Assert.Equal(0, Storage.Get<SmallRecord>(new StorageKey(1)).Number);
            Assert.Equal(6, Storage.Get<SmallRecord>(new StorageKey(2)).Number);

            // Clear resets the persistence version to 0 and drops the stored data for key 2.
            Storage.Clear();
            Assert.Equal(0, _persistence.GetVersion());
            Assert.Equal(0, Storage.Get<SmallRecord>(new StorageKey(2)).Number);
        }

        [Fact]
        public void GetRefusesAbstractAndForeignTypes()
        {
            // Both types must be refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => Storage.Get(new StorageKey(1), typeof(GridRowStorageItem)));
            Assert.Throws<ArgumentException>(() => Storage.Get(new StorageKey(1), typeof(string)));
        }
    }
}
