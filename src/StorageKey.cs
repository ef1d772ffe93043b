/*
 * Holds a storage key as a 64-bit number, a byte array, or both; whichever form was not given is
 * computed on first use and kept. Equality and hashing use only the number, so keys built from
 * different byte arrays can be equal. The generic subclass adds a typed inner key that derived
 * keys supply.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obravel.Storage
{
    public class StorageKey
    {
        /// <summary>
        /// Null until Key is first read on a key built from bytes.
        /// </summary>
        private long? _key;
        public long Key
        {
            get
            {
                if (!_key.HasValue)
                    _key = BytesToKey(Bytes);
                return _key.Value;
            }
            private set { _key = value; }
        }

        private byte[] _bytes;
        private byte[] Bytes
        {
            // Bytes and Key each fill in from the other; every constructor sets one of them, so
            // the pair never recurses.
            get { return _bytes ?? (_bytes = KeyToBytes(Key)); }
            set { _bytes = value; }
        }

        public StorageKey(long key)
        {
            Key = key;
        }
        public StorageKey(params byte[] bytes)
        {
            Bytes = bytes;
        }
        public StorageKey(byte outerKey, params byte[] bytes)
        {
            Bytes = new byte[1 + bytes.Length];
            Bytes[0] = outerKey;
            for (int i = 1; i < Bytes.Length; i++)
                Bytes[i] = bytes[i - 1];
        }

        /// <summary>
        /// Appends bytes to a copy of key's bytes. A total above 8 bytes is not checked here but
        /// throws on the first read of Key.
        /// </summary>
        public StorageKey(StorageKey key, params byte[] bytes)
        {
            int length = key.Bytes.Length;
            Bytes = new byte[length + bytes.Length];
            for (int i = 0; i < length; i++)
                Bytes[i] = key.Bytes[i];
            for (int i = 0; i < bytes.Length; i++)
                Bytes[length + i] = bytes[i];
        }

        /// <summary>
        /// Pads short arrays with trailing zeros and reads them in BitConverter's byte order, so
        /// [2, 1] and [2, 1, 0] give the same value (258 on a little-endian machine).
        /// </summary>
        private static long BytesToKey(byte[] bytes)
        {
            if (bytes.Length > 8)
                throw new Exception("Length more 8 it is " + bytes.Length);

            byte[] paddedBytes;
            if (bytes.Length < 8)
            {
                paddedBytes = new byte[8];
                for (int i = 0; i < 8; i++)
                    paddedBytes[i] = i < bytes.Length ? bytes[i] : (byte)0;
            }
            else
                paddedBytes = bytes;

            return BitConverter.ToInt64(paddedBytes, 0);
        }

        /// <summary>
        /// Drops the trailing zero bytes of the BitConverter form: 258 on a little-endian machine
        /// gives [2, 1, 0, 0, 0, 0, 0, 0] and becomes [2, 1], and 0 becomes an empty array.
        /// </summary>
        private static byte[] KeyToBytes(long key)
        {
            var b = BitConverter.GetBytes(key);
            var res = new List<byte>();
            bool nonZeroSeen = false;
            for (int i = b.Length-1; i >= 0; i--)
            {
                if (nonZeroSeen || b[i] != 0)
                {
                    nonZeroSeen = true;
                    res.Add(b[i]);
                }
            }
            res.Reverse();
            return res.ToArray();
        }

        protected bool Equals(StorageKey other)
        {
            return Key == other.Key;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        /// <summary>
        /// Requires the exact same runtime type, so a plain StorageKey never equals a subclass key
        /// with the same Key, even though both hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((StorageKey) obj);
        }

        public override string ToString()
        {
            return Key.ToString();
        }
        public virtual string ToViewString()
        {
            return ToString();
        }
        /// <summary>
        /// Example: a key built from bytes [2, 1] prints as "Key = 258, bytes=[2, 1]" on a
        /// little-endian machine.
        /// </summary>
        public string ToStringFull()
        {
            if (Bytes.Length == 0)
                return string.Format("Key = {0}, bytes=[]", Key);

            var sb = new StringBuilder(Bytes[0].ToString());
            for (int i = 1; i < Bytes.Length; i++)
                sb.AppendFormat(", {0}", Bytes[i]);

            return string.Format("Key = {0}, bytes=[{1}]", Key, sb);
        }

        /// <summary>
        /// Plain keys have no inner key; StorageKey&lt;T&gt; overrides this to return its typed
        /// value boxed.
        /// </summary>
        public virtual object InnerKey
        {
            get { throw new NotSupportedException("Key has no inner key."); }
        }
    }

    public abstract class StorageKey<T>: StorageKey
        where T: struct
    {
        protected StorageKey(long key) : base(key) { }
        protected StorageKey(params byte[] bytes) : base(bytes) { }
        protected StorageKey(StorageKey key, params byte[] bytes) : base(key, bytes) { }
        protected StorageKey(byte outerKey, params byte[] bytes) : base(outerKey, bytes) { }

        public abstract T GetInnerKey { get; }

        public override object InnerKey
        {
            get { return GetInnerKey; }
        }
    }
}
