/*
 * Holds the SQLite database file path; the database type defaults to SQLite.
 */
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.SQLite.Models
{
    public class ConfigParameters
    {
        public DatabaseTypeUniversal DatabaseType { get; set; } = DatabaseTypeUniversal.SQLite;
        public string PathToDatabase { get; set; }
    }
}
