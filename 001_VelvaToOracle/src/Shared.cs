namespace VelvaTo.Oracle
{
    /// <summary>
    /// Process-wide holder of the running app for the Web API controllers. It is handed on to the
    /// SQL Server part's holder too, which its licence catalogue and Swagger filter read.
    /// </summary>
    public static class Shared
    {
        private static Interfaces.ISmartApp _SmartApp;
        public static Interfaces.ISmartApp SmartApp
        {
            get { return _SmartApp; }
            set { _SmartApp = value; VelvaTo.SQLServer.Shared.SmartApp = value; }
        }
    }
}
