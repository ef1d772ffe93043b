/*
 * Property-only attribute that names a related grid type and which of its properties to display,
 * with "Name" as the default.
 */
using System;

namespace Obravel.Storage
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RelatedGridAttribute : Attribute
    {
        public Type StorageGrid { get; set; }

        public string DisplayProperty { get; set; }

        public RelatedGridAttribute(Type storageGrid, string displayProperty = "Name")
        {
            StorageGrid = storageGrid;
            DisplayProperty = displayProperty;
        }
    }
}
