/*
 * Wraps results for the MasterData table in SmartResponse objects; GetList returns a failed
 * response, carrying the message of any caught exception.
 */
using System;
using VelvaTo.Core.Utilities;
using NLog;
using VelvaTo.Oracle.Interfaces;

namespace VelvaTo.Oracle.Controllers
{
    public class LogsController
    {
        private ISmartApp _smartApp;

        public LogsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Table name passed to every SmartResponse this class builds.
        /// </summary>
        private static string _table => "MasterData";

        public SmartResponse GetList(int pageNumber)
        {
            try
            {
                return new SmartResponse().GetFailed(_table, string.Empty);
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(_table, ex.Message);
            }
        }
    }
}
