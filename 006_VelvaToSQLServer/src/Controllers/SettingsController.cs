using System;
using System.Web.Http;
using VelvaTo.Core.Models.Tables;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.SQLServer.Utilities;
using System.Data;
using System.Configuration;
using SmartSettings.Common;
using VelvaTo.Core.Models.ViewModels;
using VelvaTo.Core.Utilities;
using static SmartSettings.Common.ServerConnectionTools;
using Newtonsoft.Json;
using VelvaTo.Core.Interfaces;

namespace VelvaTo.SQLServer.Controllers
{
    public class SettingsController : ISettingsController
    {
        private readonly ISmartApp _smartApp;
        
        public SettingsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }
        
        /// <summary>
        /// Fixed Key2 used by every overload that takes no explicit Key2, on reads and on writes.
        /// </summary>
        private static string SETTING_NAME = "LocalSettings";

        /// <summary>
        /// Returns Object as a String Setting on LocalSettings Table
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="jsonConverter"></param>
        /// <returns></returns>
        public object GetLocalSettings(string key1, string key2, JsonConverter jsonConverter = null)
        {
            var parameters = new IDbDataParameter[]
            {
                  _smartApp.DTO.CreateParameter("@Key1", key1, DbType.String)
                , _smartApp.DTO.CreateParameter("@Key2", key2, DbType.String)
            };

            // The stored procedure's result is returned as it is, which is null or DBNull when no
            // row matches; jsonConverter is not used in this overload.
            return _smartApp.DTO.ExecuteScalar("usp_LocalSettings_GetLocalSetting", (int)ObjectScope.Local, parameters);
        }
        /// <summary>
        /// Returns Object of type T on LocalSettings table
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="jsonConverter"></param>
        /// <returns></returns>
        public T GetLocalSettings<T>(string key1, string key2, JsonConverter jsonConverter = null)
        {
            var localSettingsJson = GetLocalSettings(key1, key2, jsonConverter);

            // Null, DBNull, empty or whitespace-only values give default(T), not a deserialization
            // error.
            if (!string.IsNullOrWhiteSpace(localSettingsJson?.ToString()))
            {
                if (jsonConverter == null)
                    return JsonConvert.DeserializeObject<T>(localSettingsJson.ToString());
                else
                    return JsonConvert.DeserializeObject<T>(localSettingsJson.ToString(), jsonConverter);
            }

            return default(T);
        }
        /// <summary>
        /// Returns Object of type T on LocalSettings table - with Fixed Key2
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="jsonConverter"></param>
        /// <returns></returns>
        public T GetLocalSettings<T>(string key1, JsonConverter jsonConverter = null)
        {
            return GetLocalSettings<T>(key1, SETTING_NAME, jsonConverter);
        }

        /// <summary>
        /// Returns Object of type T on LocalSettings - Using App Name as Key1
        /// </summary>
        /// <param name="jsonConverter"></param>
        /// <returns></returns>
        public T GetLocalSettings<T>(JsonConverter jsonConverter = null)
        {
            return GetLocalSettings<T>(_smartApp._appName, SETTING_NAME, jsonConverter);
        }
        /// <summary>
        /// Updates LocalSettings
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="settingsObject"></param>
        public void SetLocalSetttings<T>(T settingsObject)
        {
            // Key1 is the app name, so this matches the reads made by
            // GetLocalSettings<T>(jsonConverter).
            SetLocalSetttings<T>(settingsObject, _smartApp._appName);
        }
        /// <summary>
        /// Updates LocalSettings
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="setttingsObject"></param>
        /// <param name="key1"></param>
        public void SetLocalSetttings<T>(T setttingsObject, string key1)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(setttingsObject);

            var parameters = new IDbDataParameter[]
            {
                  _smartApp.DTO.CreateParameter("@Key1", string.IsNullOrEmpty(key1) ? _smartApp._appName : key1, DbType.String)
                , _smartApp.DTO.CreateParameter("@Key2", SETTING_NAME, DbType.String)
                , _smartApp.DTO.CreateParameter("@Value", json, DbType.String)
            };

            var spName = "EXEC usp_LocalSettings";

            var updatedRows = _smartApp.DTO.ExecuteCommandCommandWithAffectedRows(spName, (int)ObjectScope.Local, parameters);
        }
    }
}
