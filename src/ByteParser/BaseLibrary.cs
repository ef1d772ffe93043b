using System;
using System.Collections.Generic;
using System.Linq;
using Obravel.ByteParser.DataTypes;

namespace Obravel.ByteParser
{
    /// <summary>
    /// Finds the data type for a property's type among the concrete data types of this assembly,
    /// those that other namespaces of it declare included.
    /// </summary>
    public static class BaseLibrary
    {
        private static readonly Dictionary<Type, BaseDataType> DataTypes = typeof(BaseDataType).Assembly.GetTypes()
            .Where(t => typeof(BaseDataType).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
            .Select(t => (BaseDataType)Activator.CreateInstance(t))
            .ToDictionary(x => x.GetSourceType);

        public static BaseDataType GetValue(Type propertyType)
        {
            BaseDataType dataType;
            if (DataTypes.TryGetValue(propertyType, out dataType))
                return dataType;
            throw new NotSupportedException("No data type for property type " + propertyType);
        }
    }
}
