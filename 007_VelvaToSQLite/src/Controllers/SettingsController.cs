/*
 * Stores and reads JSON-serialized settings objects in the SQLite settings table, one value per
 * (key1, key2) pair. key2 defaults to "constants" and key1 to the application name. Reads return
 * default(T) when no value is found, and writes replace any existing value for the same pair.
 */
using Newtonsoft.Json;
using VelvaTo.Core.Interfaces;
using VelvaTo.SQLite.Utilities;
using System.Data;
using System.Data.SQLite;

namespace VelvaTo.SQLite.Controllers
{
    public class SettingsController : ISettingsController
    {
        private readonly ISmartApp _smartApp;

        public SettingsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Every write uses this key2, and the shorter read overloads use it too.
        /// </summary>
        private static string _defaultKey2 = "constants";

        public object GetLocalSettings(string key1, string key2, JsonConverter jsonConverter = null)
        {
            IDbDataParameter[] sqlParameters =
            {
                new SQLiteParameter("@key1", DbType.String) { Value = key1 },
                new SQLiteParameter("@key2", DbType.String) { Value = key2 },
            };

            // Returns the first column of the first matching row through
            // SQLUtility.ExecuteCommandScalar.
            return new SQLUtility(_smartApp).ExecuteCommandScalar("SELECT value FROM settings WHERE key1 = @key1 AND key2 = @key2", sqlParameters);
        }

        public T GetLocalSettings<T>(string key1, string key2, JsonConverter jsonConverter = null)
        {
            var result = GetLocalSettings(key1, key2, jsonConverter)?.ToString();
            // A missing row or a value that is empty or only whitespace gives default(T) without
            // deserializing, for example null for a class or 0 for an int.
            if (!string.IsNullOrWhiteSpace(result))
            {
                if (jsonConverter == null)
                {
                    // Invalid JSON makes JsonConvert throw; nothing here catches it.
                    return JsonConvert.DeserializeObject<T>(result);
                }
                else
                {
                    return JsonConvert.DeserializeObject<T>(result, jsonConverter);
                }
            }

            return default;
        }

        public T GetLocalSettings<T>(string key1, JsonConverter jsonConverter = null)
        {
            return GetLocalSettings<T>(key1, _defaultKey2, jsonConverter);
        }

        public T GetLocalSettings<T>(JsonConverter jsonConverter = null)
        {
            return GetLocalSettings<T>(_smartApp._appName, _defaultKey2, jsonConverter);
        }

        public void SetLocalSetttings<T>(T settingsObject)
        {
            SetLocalSetttings<T>(settingsObject, _smartApp._appName);
        }

        public void SetLocalSetttings<T>(T setttingsObject, string key1)
        {
            string jsonObject = JsonConvert.SerializeObject(setttingsObject);
            IDbDataParameter[] sqlParameters =
            {
                new SQLiteParameter("@key1", DbType.String) { Value = string.IsNullOrEmpty(key1) ? _smartApp._appName : key1 },
                new SQLiteParameter("@key2", DbType.String) { Value = _defaultKey2 },
                new SQLiteParameter("@value", DbType.String) { Value = jsonObject },
            };

            // SQLite accepts this ON CONFLICT target only when settings has a unique constraint or
            // index on (key1, key2). excluded.value is the value this insert tried to write.
            string commandString = @"INSERT INTO settings (key1, key2, value)
                                    VALUES (@key1, @key2, @value)   
                                    ON CONFLICT (key1, key2)
                                    DO UPDATE SET value = excluded.value;";

            new SQLUtility(_smartApp).ExecuteCommandCommandWithAffectedRows(commandString, 15, sqlParameters);
        }
    }
}
