// Stand-in for Syncfusion.Licensing: the stand-in controls need no licence, so the key is taken and not checked.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
