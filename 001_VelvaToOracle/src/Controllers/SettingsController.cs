/*
 * Reads and writes JSON settings in the SmartSettings table, keyed by key1 and key2. The untyped
 * GetLocalSettings fetches the raw value, and the generic overloads deserialize it with
 * Newtonsoft.Json, filling in key2 as "settings" and key1 as the application name when they are
 * omitted. SetLocalSetttings serializes an object and stores it under the same keys.
 */
using VelvaTo.Core.Interfaces;
using Newtonsoft.Json;
using VelvaTo.Oracle.Utilities;
using System;
using System.Data;

namespace VelvaTo.Oracle.Controllers
{
    public class SettingsController : ISettingsController
    {
        private ISmartApp _smartApp;

        public SettingsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Fixed key2 used by every overload that omits it, so values saved by SetLocalSetttings
        /// are found by the shorter GetLocalSettings overloads.
        /// </summary>
        private static readonly string KEY2 = "settings";

        public object GetLocalSettings(string key1, string key2, JsonConverter jsonConverter = null)
        {
            IDbDataParameter[] parameters = new[]
            {
                _smartApp.DTO.CreateParameter("@key1", key1, DbType.String),
                _smartApp.DTO.CreateParameter("@key2", key2, DbType.String)
            };

            // Returns the value column of the matching row, or whatever ExecuteScalar yields when
            // no row matches.
            return _smartApp.DTO.ExecuteScalar(@"SELECT value FROM SmartSettings WHERE key1=:key1 AND key2=:key2", 15, parameters);
        }

        public T GetLocalSettings<T>(string key1, string key2, JsonConverter jsonConverter = null)
        {
            var settings = GetLocalSettings(key1, key2, jsonConverter);

            var settingsAsString = settings?.ToString() ?? null;

            // A missing row, a null value or blank text yields default(T), for example null for
            // classes and 0 for int, instead of a deserialization error.
            if (!string.IsNullOrWhiteSpace(settingsAsString))
            {
                // A supplied converter is passed to the deserializer for custom type handling.
                if (jsonConverter == null)
                    return JsonConvert.DeserializeObject<T>(settingsAsString);
                else
                    return JsonConvert.DeserializeObject<T>(settingsAsString, jsonConverter);
            }
            else
                return default(T);
        }

        public T GetLocalSettings<T>(string key1, JsonConverter jsonConverter = null)
        {
            return this.GetLocalSettings<T>(key1, KEY2, jsonConverter);
        }

        public T GetLocalSettings<T>(JsonConverter jsonConverter = null)
        {
            return this.GetLocalSettings<T>(_smartApp._appName, KEY2, jsonConverter);
        }

        public void SetLocalSetttings<T>(T settingsObject)
        {
            this.SetLocalSetttings<T>(settingsObject, _smartApp._appName);
        }

        public void SetLocalSetttings<T>(T setttingsObject, string key1)
        {
            string settingsAsJson = JsonConvert.SerializeObject(setttingsObject);

            IDbDataParameter[] parameters = new[]
            {
                _smartApp.DTO.CreateParameter("@key1", !String.IsNullOrEmpty(key1) ? key1 : _smartApp._appName, DbType.String),
                _smartApp.DTO.CreateParameter("@key2", KEY2, DbType.String),
                 OracleUtility.CreateParameter("value", settingsAsJson),
            };

            // One block both inserts new keys and overwrites existing ones, so saving twice does
            // not create a duplicate row.
            _smartApp.DTO.ExecuteCommandCommandWithAffectedRows(@"BEGIN UPDATE SmartSettings SET value = :value WHERE key1 = :key1 AND key2 = :key2;
INSERT INTO SmartSettings (key1, key2, value) SELECT :key1, :key2, :value FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM SmartSettings WHERE key1 = :key1 AND key2 = :key2); END;", 15, parameters);
        }
    }
}
