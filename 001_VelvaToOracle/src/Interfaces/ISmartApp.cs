using VelvaTo.Core.Models;
using VelvaTo.Oracle.Controllers;

namespace VelvaTo.Oracle.Interfaces
{
    /// <summary>
    /// The Oracle app as its controllers, views and utilities see it. It is also the app the SQL
    /// Server part's Web API filters, Swagger set-up and licence catalogue take, so it carries
    /// their members; the engine, licensing and controllers here are the Oracle ones.
    /// </summary>
    public interface ISmartApp : VelvaTo.SQLServer.Interfaces.ISmartApp
    {
        new Engine Engine { get; set; }
        new ILicensing<License> Licensing { get; set; }
        new ISageControllers SageControllers { get; set; }
    }
}
