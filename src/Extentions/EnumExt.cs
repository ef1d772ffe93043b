using System;

namespace Obravel.Extentions
{
    /// <summary>
    /// Helpers for enum types.
    /// </summary>
    public static class EnumExt
    {
        /// <summary>
        /// Every value of enum T, in the order of their numbers.
        /// </summary>
        public static T[] Elements<T>()
            where T : struct
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// The value of enum T named by the string, or given as its number.
        /// </summary>
        public static T ParseToEnum<T>(this string value)
            where T : struct
        {
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
