/*
 * Stored item that holds a single localized text field.
 */
namespace Obravel.Storage
{
    public class LocalizedSI : BaseStorageItem
    {
        [Data(Desc = "Text", Index = 0)]
        public string Text
        {
            get { return Get<string>(0); }
        }
    }
}
