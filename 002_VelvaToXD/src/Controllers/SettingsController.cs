/*
 * Keeps an application's settings as one JSON value in the ConfGeneric table, found by Key1, the
 * application name from the injected ISmartApp, and Key2, the fixed value Settings.
 * GetLocalSettings reads one matching SettingValue and deserializes it with Json.NET, giving
 * default(T) when no row or only blank text is found. SetLocalSetttings serializes an object and
 * upserts it, so saving twice under the same keys leaves one row holding the latest JSON.
 */
using Newtonsoft.Json;
using VelvaTo.Core.Interfaces;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;
using ISmartApp = VelvaTo.XD.Interfaces.ISmartApp;
using System.Data;

namespace VelvaTo.XD.Controllers
{
    public class SettingsController : ISettingsController
    {
        /// <summary>
        /// The read and write paths share this Key2 value, which is what lets them meet on the same
        /// row.
        /// </summary>
        private const string Key2Settings = "Settings";   
        ISmartApp SmartApp;


        public SettingsController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }



        public T GetLocalSettings<T>()
        {
            var appName = MySqlConnector.MySqlHelper.EscapeString(SmartApp._appName ?? string.Empty);
            // limit 1 picks a single row if several match. A missing row gives a null scalar,
            // which the ?. turns into a null string so the blank check below returns default.
            var ssettings = SQLUtility.ExecuteCommandScalar($"select SettingValue from ConfGeneric where Key1 = '{appName}' and Key2 = '{Key2Settings}' limit 1;")?.ToString();

            if (!string.IsNullOrWhiteSpace(ssettings))
            {
                return JsonConvert.DeserializeObject<T>(ssettings);
            }

            return default;
        }

        public T GetLocalSettings<T>(string appName)
        {
            throw new System.NotImplementedException();
        }

        public T GetLocalSettings<T>(JsonConverter jsonConverter = null)
        {
            return GetLocalSettings<T>();
        }

        public T GetLocalSettings<T>(string appName, JsonConverter jsonConverter = null)
        {
            throw new System.NotImplementedException();
        }

        public object GetLocalSettings(string key1, string key2, JsonConverter jsonConverter = null)
        {
            throw new System.NotImplementedException();
        }

        public T GetLocalSettings<T>(string key1, string key2, JsonConverter jsonConverter = null)
        {
            throw new System.NotImplementedException();
        }

        public void SetLocalSetttings<T>(T settingsObject)
        {
            // Appname defaults to current Application name if you're not providing an KEY1!
            this.SetLocalSetttings(settingsObject, SmartApp._appName);
        }

        public void SetLocalSetttings<T>(T setttingsObject, string key1)
        {
            // Convert the incoming object to JSON
            string jsonData = JsonConvert.SerializeObject(setttingsObject);

            var param = new IDataParameter[]
            {
                new MySqlConnector.MySqlParameter("@key1", MySqlConnector.MySqlDbType.VarString)
                {
                    // A null or empty key1 falls back to the application name, so both save
                    // overloads write the same row by default.
                    Value = (string.IsNullOrEmpty(key1) ? SmartApp._appName : key1)
                },
                new MySqlConnector.MySqlParameter("@key2", MySqlConnector.MySqlDbType.VarString)
                {
                    Value = Key2Settings
                },
                new MySqlConnector.MySqlParameter("@jsonData", MySqlConnector.MySqlDbType.JSON)
                {
                    Value = jsonData
                }
            };

            // When the insert collides with an existing unique key, the row is updated in place
            // with this call's JSON and the same column values as the insert, so repeated saves do
            // not add rows.
            string insertUpdateQuery = @"
                INSERT INTO ConfGeneric (Key1, Key2, SettingValue, ExportToBranch, ExportToStore, ExportToHeadOffice, WorkstationID, SessionID, UserAlt, DtAlt, HrAlt)
                VALUES (@key1, @key2, @jsonData, 0, 0, 0, 1, 1, 1, NOW(), 0)
                ON DUPLICATE KEY UPDATE
                    SettingValue = VALUES(SettingValue),
                    ExportToBranch = VALUES(ExportToBranch),
                    ExportToStore = VALUES(ExportToStore),
                    ExportToHeadOffice = VALUES(ExportToHeadOffice),
                    WorkstationID = VALUES(WorkstationID),
                    SessionID = VALUES(SessionID),
                    UserAlt = VALUES(UserAlt),
                    DtAlt = VALUES(DtAlt),
                    HrAlt = VALUES(HrAlt);
            ";

            // Writes go through a SQLUtility instance built from the app, while reads use the
            // static ExecuteCommandScalar.
            SQLUtility db = new SQLUtility(SmartApp);
            db.ExecuteCommandCommandWithAffectedRows(
                command: insertUpdateQuery,
                15,
                parameters: param
            );
        }
    }
}
