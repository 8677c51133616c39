using System.Collections.Generic;

namespace VelvaTo.Core.Models
{
    /// <summary>
    /// One entry of an application's licence catalogue.
    /// </summary>
    public class LicenseSettings
    {
        public int ID { get; set; }
        public string AppName { get; set; }
        public string ApiEndpointPrefix { get; set; }
        public string StartsWith { get; set; }
        public string SecretKey { get; set; }
        public string ModuleName { get; set; }
        public List<string> ModuleNames { get; set; }
        public List<string> CompatibleAppNames { get; set; }
        public int[] LicenseIDs { get; set; }
        public int WebAPIPort { get; set; }
        public string WebAPIProtocol { get; set; } = "http";
        public bool IsAvailableInWebAPI { get; set; }
        public bool IsService { get; set; }
        public bool SageLicensing { get; set; }
        public bool EXE { get; set; }
        public bool ValidateLicense { get; set; } = true;
    }

    /// <summary>
    /// A licence as the licence server returns it and as it is stored locally.
    /// </summary>
    public class License
    {
        public string Key { get; set; }
        public string Status { get; set; }
        public string Productname { get; set; }
        public object ProductID { get; set; }
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// Bearer token answered by the licence server's authentication call.
    /// </summary>
    public class LicenseToken
    {
        public string Token { get; set; }
    }
}
