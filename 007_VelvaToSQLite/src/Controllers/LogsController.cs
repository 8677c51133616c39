/*
 * Stands for a paged log list, but every call returns a failed SmartResponse under the method name
 * "get_logs".
 */
using Newtonsoft.Json;
using NLog;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Interfaces;
using System;
using System.Data.SQLite;

namespace VelvaTo.SQLite.Controllers
{
    public class LogsController
    {
        private readonly ISmartApp _smartApp;

        public LogsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        private static string methodeName => "get_logs";

        public SmartResponse GetList(int pageNumber)
        {
            try
            {
                // Returns a failed response with an empty message whatever pageNumber is; the
                // catch attaches the exception message instead.
                return new SmartResponse().GetFailed(methodeName, string.Empty);
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(methodeName, ex.Message);
            }
        }
    }
}
