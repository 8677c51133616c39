/*
 * Gives the shared English texts as read-only properties returning fixed strings, plus Oracle
 * statements that read and store registry values and project rows. Several texts are sentence
 * fragments without trailing spaces. The {AppName} in ErrorAppLicenseNotFound is returned
 * literally, not filled in.
 */
namespace VelvaTo.Core.Localization
{
    /// <summary>
    /// Texts of the shared string resource (English). The licence-storage statements are Oracle SQL
    /// on the UX_SD_Registry and UX_SD_Projects tables.
    /// </summary>
    public static partial class Global
    {
        public static string InfoVerify => "Verify";
        public static string InfoConfig => "Configuration";
        public static string ErrorAppLicenseNotFound => "No licence settings found for the application {AppName}.";
        public static string ErrorInvalidJSONFormat => "Invalid JSON format.";
        public static string InfoControllerNotFoundProvidedTableName => "No controller found for the provided table name.";
        public static string InfoTheModel => "The module";
        public static string InfoNotExistOnLicense => "does not exist on the licence. Licensed modules:";
        public static string InfoLicenseNotValid => "The licence is not valid.";
        public static string InfoEmptyLicense => "No licence key was entered.";
        public static string InfoVerifyLicenseAddon => "Please verify the";
        public static string InfoLicense => "licence";
        public static string InfoNeedValidLicense => "A valid licence is needed to run this application.";
        public static string InfoConfigSaveWithSucess => "Configuration saved successfully.";
        public static string ErrorConfigInvalid => "The configuration is not valid.";
        public static string ExceptionMessagePrefix => "Exception in ";
        public static string StringComma => ", ";
        public static string InfoCriticalError => "A critical error occurred.";
        public static string WarningForbiddenSql => "The SQL statement is not allowed: only read queries may run.";
        public static string Key2LicenseKey => "LicenseKey";
        public static string Key2LicenseData => "License";

        /// <summary>
        /// Uses Oracle named binds with a colon prefix, and returns no row when the AppName and
        /// RegName pair is not stored.
        /// </summary>
        public static string SELECT_REG =>
            "SELECT RegValue FROM UX_SD_Registry WHERE AppName = :p_app_name AND RegName = :p_reg_name";

        /// <summary>
        /// An anonymous PL/SQL block that updates the pair's value and inserts a row only when none
        /// exists, so repeated calls keep one value per pair. Each bind name appears several times,
        /// so values must be bound by name.
        /// </summary>
        public static string UPDATE_REG =>
            "BEGIN UPDATE UX_SD_Registry SET RegValue = :p_reg_value WHERE AppName = :p_app_name AND RegName = :p_reg_name; " +
            "INSERT INTO UX_SD_Registry (AppName, RegName, RegValue) SELECT :p_app_name, :p_reg_name, :p_reg_value FROM DUAL " +
            "WHERE NOT EXISTS (SELECT 1 FROM UX_SD_Registry WHERE AppName = :p_app_name AND RegName = :p_reg_name); END;";

        /// <summary>
        /// Follows the same update-then-insert pattern keyed by ID, renaming an existing project or
        /// adding a new one.
        /// </summary>
        public static string UPDATE_PROJECT =>
            "BEGIN UPDATE UX_SD_Projects SET ProjectName = :p_app_name WHERE ID = :p_app_id; " +
            "INSERT INTO UX_SD_Projects (ID, ProjectName) SELECT :p_app_id, :p_app_name FROM DUAL " +
            "WHERE NOT EXISTS (SELECT 1 FROM UX_SD_Projects WHERE ID = :p_app_id); END;";
    }
}
