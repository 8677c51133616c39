/*
 * Exposes the UX_SD_Logs entity to callers through SmartResponse results. GetList ignores
 * pageNumber and returns a failed response with an empty message, and its catch returns the
 * exception's message instead.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using VelvaTo.Core;
using VelvaTo.Core.Models.LogsModels;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using System;

namespace VelvaTo.XD.Controllers
{
    public class LogsController
    {
        private ISmartApp SmartApp;

        #region Global Definitions

        /// <summary>
        /// Entity name that each SmartResponse result reports.
        /// </summary>
        private static string Entity { get => "UX_SD_Logs"; }

        #endregion

        public LogsController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        public SmartResponse GetList(int pageNumber)
        {
            try
            {
                return new SmartResponse().GetFailed(Entity, string.Empty);
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(Entity, ex.Message);
            }
        }

    }
}
