/*
 * Holds the plain data shapes passed around the core. These are the options given to
 * ISmartApp.Init, the startup-module description and its contract, query and settings bodies, the
 * enum listing built by GetEnums, the Web API error body and the licence key input. None of them
 * holds logic beyond default values.
 */
using System;
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.Core.Models
{
    public class SmartAppInitParameters
    {
        /// <summary>
        /// Only the first four arguments are required. The rest default to AppCenter and messages
        /// on, every other flag off, and no callback or module parameters. Every value stays
        /// settable afterwards.
        /// </summary>
        public SmartAppInitParameters(string appSecret, string appName, string appVersion, bool extensibility, bool enableAppCenter = true,
            bool enableRestartSageAPITimer = false, bool canShowMessages = true, bool openSettingsForm = false, bool openSmartLabelForm = false,
            Action applicationIsRunningMethod = null, bool exitOnError = false, StartupModule moduleParameters = null)
        {
            AppSecret = appSecret;
            AppName = appName;
            AppVersion = appVersion;
            Extensibility = extensibility;
            EnableAppCenter = enableAppCenter;
            EnableRestartSageAPITimer = enableRestartSageAPITimer;
            CanShowMessages = canShowMessages;
            OpenSettingsForm = openSettingsForm;
            OpenSmartLabelForm = openSmartLabelForm;
            ApplicationIsRunningMethod = applicationIsRunningMethod;
            ExitOnError = exitOnError;
            ModuleParameters = moduleParameters;
        }

        public string AppSecret { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public bool Extensibility { get; set; }
        public bool EnableAppCenter { get; set; }
        public bool EnableRestartSageAPITimer { get; set; }
        public bool CanShowMessages { get; set; }
        public bool OpenSettingsForm { get; set; }
        public bool OpenSmartLabelForm { get; set; }
        public Action ApplicationIsRunningMethod { get; set; }
        public bool ExitOnError { get; set; }
        public StartupModule ModuleParameters { get; set; }
    }

    /// <summary>
    /// Names the assembly whose startup modules run after the app is initialised, and what they get.
    /// </summary>
    public class StartupModule
    {
        public string Assembly { get; set; }
        public StartupModuleParameters Parameters { get; set; }
        /// <summary>
        /// Left unset, it is SQLite, the enum's first member with value 0.
        /// </summary>
        public DatabaseTypeUniversal DatabaseType { get; set; }
    }

    public class StartupModuleParameters
    {
        public bool Offline { get; set; }
        public string JsonOffline { get; set; }
        public bool CreatePOSFunctions { get; set; }
    }

    /// <summary>
    /// A module found by reflection in the referenced assemblies and started with the app.
    /// </summary>
    public interface IStartupModule
    {
        /// <summary>
        /// Receives the same StartupModule shape that SmartAppInitParameters.ModuleParameters
        /// holds.
        /// </summary>
        bool Initialize(StartupModule moduleParameters);
    }

    public class QueryModel
    {
        public string Query { get; set; }

        /// <summary>Command timeout in seconds; null or out of range uses the default.</summary>
        public int? Timeout { get; set; }
    }

    public class SystemSettings
    {
        /// <summary>The company's base currency (XD connector).</summary>
        public Currency BaseCurrency { get; set; }
    }

    /// <summary>
    /// An enum of an assembly as GetEnums lists it.
    /// </summary>
    public class ExternalEnum
    {
        public string Assembly { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Maps each member name to its numeric value, which GetEnums widens to long for every
        /// underlying type.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, long> Values { get; set; }
    }

    public class ApiError
    {
        /// <summary>
        /// The numeric HTTP status, e.g. 503 for erp_not_connected as ApiErrors builds it.
        /// </summary>
        public int Status { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// ApiErrors puts the JSON path or the argument's parameter name here; otherwise it is
        /// null.
        /// </summary>
        public string Field { get; set; }
        /// <summary>
        /// ApiErrors.ErpNotConnected sets it from its optional argument.
        /// </summary>
        public object Detail { get; set; }
    }
}

namespace VelvaTo.Core.Models.BodySchemas
{
    public class LicenseKeyInput
    {
        public string licenseKey { get; set; }
    }
}
