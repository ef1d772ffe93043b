/*
 * Grid row with one field, read as a plain object; Get<object> logs a warning when the field's
 * source type is not object.
 */
using Obravel.ByteParser.DataTypes;
using Obravel.Extentions;

namespace Obravel.Storage
{
    public class StorageConfigGRSI : GridRowStorageItem
    {
        [Data(Desc = "value", Index = 0)]
        public object Value
        {
            get { return Get<object>(0); }
        }
    }
}
