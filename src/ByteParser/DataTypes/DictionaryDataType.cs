namespace Obravel.ByteParser.DataTypes
{
    /// <summary>
    /// A dictionary field; how it takes bytes is left to the type that derives from it. Its
    /// default is null, which is also what a text parses to.
    /// </summary>
    public abstract class DictionaryDataType<T> : BaseDataType<T>
        where T : class
    {
        public override object Parse(string value)
        {
            return GetDefaultObject;
        }
    }
}
