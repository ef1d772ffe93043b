/*
 * Grid items whose inner keys are the members of an enum. By default every member is used. A
 * subclass can name members to exclude through ExcludeInnerKeys. The key set is built on first use
 * and cached in the shared _keys field, and inner key strings are parsed as enum names.
 */
using System;
using System.Collections.Generic;
using Obravel.Extentions;

namespace Obravel.Storage
{
    public abstract class EnumKeyGSI<T, TR> : GridStorageItem<T, TR>
        where T : struct, IConvertible
        where TR : GridRowStorageItem
    {
        /// <summary>
        /// Replaces the base Keys, so the set is built here rather than from InnerKeys. InnerKeys
        /// in turn returns this set.
        /// </summary>
        public override HashSet<T> Keys
        {
            get
            {
                if (_keys != null)
                    return _keys;

                var excludeInnerKeys = ExcludeInnerKeys;
                var all = EnumExt.Elements<T>();
                if (excludeInnerKeys == null)
                {
                    return _keys = new HashSet<T>(all);
                }
                else
                {
                    // The array is sized as all members minus the excluded count. For example, 5
                    // members with 2 excluded give 3 slots, filled in enum order.
                    var keys = new T[all.Length - excludeInnerKeys.Count];
                    var index = 0;
                    for (var i = 0; i < all.Length; i++)
                    {
                        var @enum = all[i];
                        if (!excludeInnerKeys.Contains(@enum))
                        {
                            keys[index++] = @enum;
                        }
                    }
                    return _keys = new HashSet<T>(keys);
                }
            }
        }

        protected virtual HashSet<T> ExcludeInnerKeys
        {
            get { return null; }
        }

        public override int Count
        {
            get { return Keys.Count; }
        }

        protected override IEnumerable<T> InnerKeys
        {
            get { return Keys; }
        }

        public override T Parse(string innerKey)
        {
            return innerKey.ParseToEnum<T>();
        }


    }
}
