/*
 * Holds the shared app context and answers a paged logs request with a SmartResponse labelled "Get
 * Logs".
 */
using System;
using System.Web.Http;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Models.Tables;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.Core.Models.ViewModels;
using VelvaTo.Core.Utilities;
using System.Web.Http.Description;

namespace VelvaTo.SQLServer.Controllers
{
    public class LogsController
    {
        private readonly ISmartApp _smartApp;
        
        public LogsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// This is the operation label that every response returned by GetList carries.
        /// </summary>
        private static string OperationName { get { return "Get Logs"; } }

        /// <summary>
        /// Get Logs
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public SmartResponse GetList(int pageNumber)
        {
            try
            {
                return new SmartResponse().GetFailed(OperationName, string.Empty);
            }
            catch (Exception ex)
            {
                // The exception's message becomes the failure detail, so even an error response
                // carries the operation name.
                return new SmartResponse().GetFailed(OperationName, ex.Message);

            }
        }
    }
}
