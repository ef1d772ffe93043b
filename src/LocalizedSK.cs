/*
 * Key for a localized text item: a parent key extended with language and field bytes. Create
 * appends the UTF-8 bytes of the language code and then the property index. For example, "en" with
 * index 3 gives {0x65, 0x6E, 3}.
 */
using System.Text;

namespace Obravel.Storage
{
    public class LocalizedSK : StorageKey
    {
        public LocalizedSK(long key) : base(key)
        {
        }

        protected LocalizedSK(params byte[] bytes) : base(bytes)
        {
        }

        public LocalizedSK(StorageKey key, params byte[] bytes) : base(key, bytes)
        {
        }

        public static LocalizedSK Create(StorageKey storageKey, string languageCode, byte propertyIndex)
        {
            var bytes = Encoding.UTF8.GetBytes(languageCode);
            var keyBytes = new byte[bytes.Length + 1];

            for (int i = 0; i < bytes.Length; i++)
                keyBytes[i] = bytes[i];

            // The index goes last, after all the language bytes.
            keyBytes[bytes.Length] = propertyIndex;

            return new LocalizedSK(storageKey, keyBytes);
        }
    }
}
