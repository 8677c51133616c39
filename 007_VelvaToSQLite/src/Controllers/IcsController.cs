/*
 * Wraps IcsManager for Windows Internet Connection Sharing. It lists IPv4 interfaces sorted by
 * name and moves sharing between two connections chosen by id. Failures are logged and returned as
 * a 500 SmartResponse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using IcsManagerLibrary;
using NETCONLib;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Interfaces;

namespace VelvaTo.SQLite.Controllers
{
    public class IcsController
    {
        public IcsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        private readonly ISmartApp _smartApp;

        public List<System.Net.NetworkInformation.NetworkInterface> GetAllIPv4Interfaces()
        {
            var interfaces = IcsManager.GetAllIPv4Interfaces();
            // Null is passed through, so callers must check for it.
            if (interfaces == null) return null;

            // Sorts by Name with the default culture-aware string comparison.
            return interfaces.OrderBy(c => c.Name).ToList();
        }

        public SmartResponse Reset(string connectionToShareId, string connectionToShareUseId)
        {
            var response = new SmartResponse()
            {
                Status = HttpStatusCode.OK
            };
            try
            {
                //First we have to "reset" the connection!
                IcsManager.ShareConnection(null, null);


                //Then actual sharing
                var connectionToShare = IcsManager.GetConnectionById(connectionToShareId);
                var connectionToShareUse = IcsManager.GetConnectionById(connectionToShareUseId);
                // The reset call runs before the lookups, so a failure in a lookup or in this call
                // comes after sharing was already reset.
                IcsManager.ShareConnection(connectionToShare, connectionToShareUse);
            }
            catch (System.Exception e)
            {
                // The returned Data holds the message, the inner message and the stack trace, the
                // same text that is logged.
                var message = $"Unable to configure internet sharing. {e.Message} {(e.InnerException != null ? e.InnerException.Message : string.Empty)} {e.StackTrace} \n";
                response.Status = HttpStatusCode.InternalServerError;
                response.Data = message;
                _smartApp.Logger.Error(message);
            }

            return response;
        }
    }
}
