/*
 * Holds one process-wide ISmartApp, readable and writable from anywhere without locking.
 */
namespace VelvaTo.SQLServer
{
    public static class Shared
    {
        private static VelvaTo.SQLServer.Interfaces.ISmartApp _SmartApp;
        public static VelvaTo.SQLServer.Interfaces.ISmartApp SmartApp
        {
            get { return _SmartApp; }
            set { _SmartApp = value; }
        }
    }
}
