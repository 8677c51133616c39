using System.Drawing;
using System.Reflection;

namespace VelvaTo.Oracle
{
    /// <summary>
    /// The app's resources: the form icons and the schema it creates at start. The icon images are
    /// not in the tree, so both give the icon of the running program.
    /// </summary>
    internal static class Resources
    {
        internal static Icon sage_16x16 => ProgramIcon();

        internal static Icon sd_ico => ProgramIcon();

        private static Icon ProgramIcon()
        {
            return Icon.ExtractAssociatedIcon((Assembly.GetEntryAssembly() ?? typeof(Resources).Assembly).Location);
        }

        /// <summary>
        /// The tables the app works on, one statement per block between "/" lines. Every statement
        /// may run again at each start: tables are created only when missing (CREATE TABLE IF NOT
        /// EXISTS, Oracle 23ai), and the project row is added only once. APP_ID and APP_NAME are
        /// replaced with the app's catalogue ID and name.
        /// </summary>
        internal static class OracleSchemaResource
        {
            internal const string APP_ID = "@@APP_ID@@";
            internal const string APP_NAME = "@@APP_NAME@@";

            internal const string OracleSchema = @"
-- Log rows written by the UxSdLogs target
CREATE TABLE IF NOT EXISTS UX_SD_Logs (
    Key1 VARCHAR2(255),
    Key2 VARCHAR2(255),
    Value CLOB,
    WorkstationID NUMBER(10),
    SessionID NUMBER(10),
    UserAlt NUMBER(10),
    DtAlt TIMESTAMP
)
/
-- Report repository items
CREATE TABLE IF NOT EXISTS UX_SD_RepoItems (
    ItemID VARCHAR2(255) PRIMARY KEY,
    Type VARCHAR2(255),
    Descriptor CLOB,
    Description VARCHAR2(255),
    TimestampUTC NUMBER(19),
    FileContent BLOB,
    ProjectID NUMBER(10),
    JsonToSave CLOB,
    QueryToSave CLOB,
    UX_SD_RepoItems_DataType_ID NUMBER(10)
)
/
-- Settings store
CREATE TABLE IF NOT EXISTS SmartSettings (
    key1 VARCHAR2(255) NOT NULL,
    key2 VARCHAR2(255) NOT NULL,
    value CLOB,
    PRIMARY KEY (key1, key2)
)
/
-- Tables and views served by the UXTables and UXViews endpoints
CREATE TABLE IF NOT EXISTS SdListaTabelas (
    bd_table_name VARCHAR2(128) PRIMARY KEY
)
/
CREATE TABLE IF NOT EXISTS SdListaViews (
    bd_view_name VARCHAR2(128) PRIMARY KEY
)
/
-- Stored licence key and licence data of each app
CREATE TABLE IF NOT EXISTS UX_SD_Registry (
    AppName VARCHAR2(255) NOT NULL,
    RegName VARCHAR2(255) NOT NULL,
    RegValue CLOB,
    PRIMARY KEY (AppName, RegName)
)
/
-- Apps that use this schema
CREATE TABLE IF NOT EXISTS UX_SD_Projects (
    ID NUMBER(10) PRIMARY KEY,
    ProjectName VARCHAR2(255)
)
/
INSERT INTO UX_SD_Projects (ID, ProjectName)
SELECT @@APP_ID@@, '@@APP_NAME@@' FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM UX_SD_Projects WHERE ID = @@APP_ID@@)
/
";
        }
    }
}
