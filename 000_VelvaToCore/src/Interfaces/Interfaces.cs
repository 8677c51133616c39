/*
 * Declares the contracts the parts implement: the app object with its settings and Init, database
 * access through IDTO, a CRUD surface for UX table controllers returning SmartResponse, and
 * licence lookup. Six of the interfaces declare no members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NLog;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;

namespace VelvaTo.Core.Interfaces
{
    /// <summary>
    /// The application object every part builds; the parts' own ISmartApp extend this one.
    /// </summary>
    public interface ISmartApp
    {
        string _appName { get; set; }
        Logger Logger { get; set; }
        IDTO DTO { get; set; }
        bool Debug { get; set; }
        bool IsValidConfig { get; set; }
        bool IsValidLicense { get; set; }
        ISageControllers SageControllers { get; set; }
        List<string> xAPIKeys { get; set; }
        bool displayErrors { get; set; }
        /// <summary>
        /// Receives all startup options in one SmartAppInitParameters object.
        /// </summary>
        void Init(SmartAppInitParameters smartAppInitParameters);
    }

    /// <summary>
    /// Data access of a part's database.
    /// </summary>
    public interface IDTO
    {
        /// <summary>
        /// DatabaseHealth.CheckAsync treats false as unreachable and then never calls Run.
        /// </summary>
        bool IsAvailable { get; }
        /// <summary>
        /// DatabaseHealth passes work that reads the connection's State and returns that result.
        /// </summary>
        T Run<T>(Func<IDbConnection, T> work);
        DataTable GetDataTable(string command, int connectionTimeout = 15, params object[] parameters);
        IDbDataParameter CreateParameter(string name, object value, DbType type);
        int ExecuteCommandCommandWithAffectedRows(string command, int connectionTimeout = 15, params IDataParameter[] parameters);
        object ExecuteScalar(string command, int connectionTimeout = 15, params object[] parameters);
    }

    public interface ISageControllers
    {
    }

    public interface ISettingsController
    {
    }

    public interface IHttpUtility
    {
    }

    public interface IUXBaseController
    {
        string EntityName { get; }
        Type Type { get; }
        SmartResponse Get(string whereClause = "");
        SmartResponse Post(object entity);
        SmartResponse Patch(object entity);
        /// <summary>
        /// Takes a long id, the same type BuildDeleteStatement accepts.
        /// </summary>
        SmartResponse Delete(long ID);
    }

    public interface ILicensing<T>
    {
        List<LicenseSettings> GetLicensesToSearch();
    }
}

namespace VelvaTo.Core.Interfaces.API
{
    public interface IUXTablesController
    {
    }

    public interface IUXViewsController
    {
    }

    public interface IQueryController
    {
    }
}
