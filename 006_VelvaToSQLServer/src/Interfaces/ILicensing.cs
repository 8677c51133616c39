using System;

namespace VelvaTo.SQLServer.Interfaces
{
    /// <summary>
    /// Licence checks of one app: the stored key and data, and verification against the licence
    /// server.
    /// </summary>
    public interface ILicensing<T>
    {
        void Init(bool showLicenseDialog = true, bool countCheckAttemps = false);
        T GetLocalLicenseData();
        T GetLocalLicenseData(string appName);
        string GetLocalLicenseKey(string appName);
        void SetLocalLicenseKey(string appName, string licenseKey);
        Tuple<bool, string> Verify(string appName, string key);
    }
}
