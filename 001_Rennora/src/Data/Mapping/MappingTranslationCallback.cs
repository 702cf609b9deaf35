namespace Rennora.Data.Mapping
{
    /// <summary>
    /// Translates a database value into the value to be set on a mapped field or property.
    /// </summary>
    /// <param name="value">The value read from the database.</param>
    /// <returns>The translated value.</returns>
    public delegate object MappingTranslationCallback(object value);
}
