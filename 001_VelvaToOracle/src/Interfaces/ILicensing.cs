namespace VelvaTo.Oracle.Interfaces
{
    /// <summary>
    /// Licence checks of one app: the stored key and data, and verification against the licence
    /// server (the same members as the SQL Server part's).
    /// </summary>
    public interface ILicensing<T> : VelvaTo.SQLServer.Interfaces.ILicensing<T>
    {
    }
}
