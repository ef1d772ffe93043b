/*
 * Contract for the backing store that Storage reads: it reports the current and per-key versions,
 * loads stored bytes for keys at given versions, and removes or clears entries.
 */
using System.Collections.Generic;

namespace Obravel.Storage
{
    public interface IStoragePersistence
    {
        void Remove(long key);
        void Clear();
        int GetVersion();
        int GetVersion(StorageKey key, int version);
        IDictionary<StorageKey, int> GetVersions(HashSet<StorageKey> keys, int version);
        byte[] LoadKey(StorageKey key, int version);
        Dictionary<StorageKey, byte[]> LoadKeys(IDictionary<StorageKey, int> keyVersions);
    }
}
