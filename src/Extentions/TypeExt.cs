using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obravel.Extentions
{
    /// <summary>
    /// A property together with the attribute of type TAttribute that it carries.
    /// </summary>
    public class CachedProperty<TAttribute>
        where TAttribute : Attribute
    {
        public PropertyInfo PropertyInfo { get; private set; }

        public Attribute Attribute { get; private set; }

        public CachedProperty(PropertyInfo propertyInfo, Attribute attribute)
        {
            PropertyInfo = propertyInfo;
            Attribute = attribute;
        }
    }

    /// <summary>
    /// Reflection over a type's properties, built once per type and attribute.
    /// </summary>
    public static class TypeExt
    {
        private static class PropertyCache<TAttribute>
            where TAttribute : Attribute
        {
            internal static readonly ConcurrentDictionary<Type, IList<CachedProperty<TAttribute>>> Cache = new ConcurrentDictionary<Type, IList<CachedProperty<TAttribute>>>();
        }

        /// <summary>
        /// The instance properties, public and non-public, inherited included, that carry
        /// TAttribute.
        /// </summary>
        public static IList<CachedProperty<TAttribute>> GetCachedProperties<TAttribute>(this Type type)
            where TAttribute : Attribute
        {
            return PropertyCache<TAttribute>.Cache.GetOrAdd(type, t => t
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(p => new { Property = p, Attribute = p.GetCustomAttribute<TAttribute>(true) })
                .Where(x => x.Attribute != null)
                .Select(x => new CachedProperty<TAttribute>(x.Property, x.Attribute))
                .ToList());
        }
    }
}
