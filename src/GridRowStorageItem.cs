/*
 * Base type for the row items that grid items load and return.
 */
namespace Obravel.Storage
{
    public abstract class GridRowStorageItem : BaseStorageItem
    {
        protected GridRowStorageItem()
        {

        }



    }
}
