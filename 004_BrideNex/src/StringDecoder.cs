using System.Globalization;

/// <summary>
/// Stand-in for the protected-string lookup the library was built with. The ids name hidden
/// strings; nothing here decodes them: the id itself is returned as its digits.
/// </summary>
internal static class StringDecoder
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
