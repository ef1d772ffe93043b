/*
 * Attribute that gives a data property a description and a byte field index.
 */
using System;

namespace Obravel.Storage
{


    public sealed class DataAttribute : Attribute
    {
        public string Desc { get; set; }

        public byte Index { get; set; }

        public DataAttribute()
        {

        }

        public DataAttribute(string desc, byte index)
        {
            Desc = desc;
            Index = index;
        }
    }
}
