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

        public static string SELECT_REG =>
            "SELECT RegValue FROM UX_SD_Registry WHERE AppName = :p_app_name AND RegName = :p_reg_name";

        public static string UPDATE_REG =>
            "MERGE INTO UX_SD_Registry r USING (SELECT :p_app_name AS AppName, :p_reg_name AS RegName, :p_reg_value AS RegValue FROM DUAL) s " +
            "ON (r.AppName = s.AppName AND r.RegName = s.RegName) " +
            "WHEN MATCHED THEN UPDATE SET r.RegValue = s.RegValue " +
            "WHEN NOT MATCHED THEN INSERT (AppName, RegName, RegValue) VALUES (s.AppName, s.RegName, s.RegValue)";

        public static string UPDATE_PROJECT =>
            "MERGE INTO UX_SD_Projects p USING (SELECT :p_app_id AS ID, :p_app_name AS ProjectName FROM DUAL) s " +
            "ON (p.ID = s.ID) " +
            "WHEN MATCHED THEN UPDATE SET p.ProjectName = s.ProjectName " +
            "WHEN NOT MATCHED THEN INSERT (ID, ProjectName) VALUES (s.ID, s.ProjectName)";
    }
}
