/*
 * Storage key for a grid row. It carries an outer grid key, the inner key bytes, and a function
 * that turns a long back into the typed inner key. GetInnerKey drops the low 8 bits of Key and
 * passes the rest to that function.
 */
using System;

namespace Obravel.Storage
{
    public class GridStorageKey<T> : StorageKey<T> where T : struct
    {

        private readonly byte _innerKeyLength;
        private readonly Func<long, T> _innerKeyFunc;
        /// <summary>
        /// These constructors leave the inner key length at 0 and the decoder unset.
        /// </summary>
        protected GridStorageKey() : base(new byte[] {})
        {

        }

        protected GridStorageKey(params byte[] bytes) : base(bytes)
        {
        }

        public GridStorageKey(byte innerKeyLength, Func<long, T> innerKeyFunc, byte outerKey, params byte[] bytes)
            : base(outerKey, bytes)
        {
            _innerKeyLength = innerKeyLength;
            _innerKeyFunc = innerKeyFunc;
        }


        public virtual byte GridPrimaryKeyLength
        {
            get
            {
                return _innerKeyLength;
            } 
        }




        /// <summary>
        /// Shows the decoded inner key rather than the raw key.
        /// </summary>
        public override string ToViewString()
        {
            return GetInnerKey.ToString();
        }

        public override T GetInnerKey
        {
            get
            {
                return _innerKeyFunc.Invoke(Key >> 8);
            }
        }
    }
}
