/*
 * Wraps IcsManager for Windows Internet Connection Sharing: one method lists IPv4 network
 * interfaces sorted by name, and the other re-applies sharing between two connections looked up by
 * id. Both catch every exception, log it through SmartApp.Logger with its inner message and stack
 * trace, and return a fallback instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using LogLevel = NLog.LogLevel;
using IcsManagerLibrary;
using NETCONLib;
using VelvaTo.Oracle.Controllers.Base;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Core.Utilities;

namespace VelvaTo.Oracle.Controllers
{
    public class IcsController
    {
        private ISmartApp SmartApp { get; set; }
        public IcsController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        public List<NetworkInterface> GetAllIPv4Interfaces()
        {
            try
            {
                IEnumerable<NetworkInterface> networkInterfaces = IcsManager.GetAllIPv4Interfaces();

                // The null-conditional operators make the result null, not empty, if IcsManager
                // yields null; a thrown exception instead gives an empty list below.
                return networkInterfaces?.OrderBy(x => x.Name)?.ToList();
            }
            catch (Exception ex)
            {
                string message = $"Errore durante il recupero della lista delle schede di rete: {ex.Message}\n{(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}\n{ex.StackTrace}";
                SmartApp.Logger.Error(message);
                return new List<NetworkInterface>();
            }
        }

        public SmartResponse Reset(string connectionToShareId, string connectionToShareUseId)
        {
            SmartResponse response = new SmartResponse() { Status = HttpStatusCode.OK };

            try
            {
                // Called with two nulls before the chosen pair is shared, so in every successful
                // run the new sharing is applied after this call.
                IcsManager.ShareConnection(null, null);

                // The first id becomes the first ShareConnection argument and the second id the
                // second, so swapping the ids swaps their roles.
                INetConnection icsClient = IcsManager.GetConnectionById(connectionToShareId);
                INetConnection icsServer = IcsManager.GetConnectionById(connectionToShareUseId);
                IcsManager.ShareConnection(icsClient, icsServer);
            }
            catch (Exception ex)
            {
                string message = $"Errore durante la fase di reset dell'icam: {ex.Message}\n{(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}\n{ex.StackTrace}";

                // Status starts as OK, and only a caught exception turns it to 500, with the full
                // logged text also returned in Data.
                response.Status = HttpStatusCode.InternalServerError;
                response.Data = message;

                SmartApp.Logger.Error(message);
            }

            return response;
        }
    }
}
