using System.Text.RegularExpressions;

namespace VelvaTo.Oracle.Utilities
{
    /// <summary>
    /// Tells whether a name can be put into SQL unquoted: an Oracle simple identifier (a letter,
    /// then letters, digits, '_', '$' or '#', at most 128 characters), optionally prefixed by a
    /// schema name of the same form.
    /// </summary>
    public static class SqlIdentifierUtils
    {
        private static readonly Regex _identifierRegex = new Regex(@"^([A-Za-z][A-Za-z0-9_$#]{0,127}\.)?[A-Za-z][A-Za-z0-9_$#]{0,127}$", RegexOptions.Compiled);

        public static bool IsValidIdentifier(string identifier)
        {
            return identifier != null && _identifierRegex.IsMatch(identifier);
        }
    }
}
