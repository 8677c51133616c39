/*
 * Wraps IcsManager calls to list IPv4 network interfaces and to move connection sharing to a new
 * pair of connections. Reset first clears any existing share by passing two nulls, then looks both
 * connections up by id and shares the first through the second. Reset reports failures in its
 * SmartResponse instead of throwing. The injected ISmartApp is used only for its logger.
 */
using IcsManagerLibrary;
using NETCONLib;
using VelvaTo.Core;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace VelvaTo.SQLServer.Controllers
{
    public class IcsController
    {
        private readonly ISmartApp SmartApp;
        public IcsController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        public List<NetworkInterface> GetAllIPv4Interfaces()
        {
            try
            {
                var allIPv4Interfaces = IcsManager.GetAllIPv4Interfaces();
                // A null result from IcsManager stays null rather than becoming an empty list;
                // otherwise the interfaces are returned sorted by Name.
                return allIPv4Interfaces?.OrderBy(c => c.Name).ToList();

            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public SmartResponse Reset(string connectionToShareId, string connectionToShareUseId)
        {
            SmartResponse response = new SmartResponse
            {
                Status = HttpStatusCode.OK
            };
            try
            {
                #region Delete old ICS
                // Passing two nulls removes the current share before the new pair is set.
                IcsManager.ShareConnection(null, null);

                #endregion

                INetConnection connectionToShare = IcsManager.GetConnectionById(connectionToShareId);
                INetConnection connectionToShareUse = IcsManager.GetConnectionById(connectionToShareUseId);
                IcsManager.ShareConnection(connectionToShare, connectionToShareUse);
            }
            catch (Exception exc)
            {
                // The error text packs the message, the inner message (empty if there is none) and
                // the stack trace behind the m:, i: and s: markers. The same string goes to the
                // caller in Data and to the log.
                var error = "m: " + exc.Message + " ||i: " + (exc.InnerException == null ? string.Empty : exc.InnerException.Message) + " ||s: " + exc.StackTrace + " ||";
                response.Status = HttpStatusCode.InternalServerError;
                response.Data = error;
                SmartApp.Logger.Error(error);
            }
            return response;


        }
    }
}
