/*
 * Contract for a cache of storage items looked up by key and version, with removal by numeric key
 * and full clearing.
 */
namespace Obravel.Storage
{
    public interface IStorageInstanceCache
    {
        bool TryGetInstance(StorageKey key, int version, out BaseStorageItem obj);
        T Add<T>(StorageKey key, int version, T item) where T : BaseStorageItem;
        bool TryRemove(long key);
        void Clear();
    }
}
