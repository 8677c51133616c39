/*
 * Prints an item transaction document identified by document code, serial and number, and returns
 * the print result over a v2 GET endpoint. The action forwards the key to
 * SmartApp.SageControllers.ItemTransaction.Print and replies with that response's status and data.
 * Both constructors only set SmartApp. The parameterless one uses Shared.SmartApp.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.XD.Domain;
using VelvaTo.XD.Interfaces;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.XD.Controllers.Web
{
    public class ItemTransactionPrinterController : ApiController, IItemTransactionPrinterController
    {
        #region Constructors
        private readonly ISmartApp SmartApp;

        public ItemTransactionPrinterController()
        {
            SmartApp = Shared.SmartApp;
        }

        public ItemTransactionPrinterController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }
        #endregion
        #region Swagger Version 2

        [HttpGet]
        [Route("v2/ItemTransactionPrinter/Print")]
        [ResponseType(typeof(ItemTransactionPrint))]
        public HttpResponseMessage V2Get(string TransDoc, string TransSerial, double TransDocNumber)
        {
            // The reply passes Data through a JToken cast, so on success the print data must be
            // JSON, even though ResponseType documents ItemTransactionPrint.
            SmartResponse Response = SmartApp.SageControllers.ItemTransaction.Print(TransDoc, TransSerial, TransDocNumber);
            return Request.CreateResponse(Response.Status, (JToken)Response.Data);
        }
        #endregion
    }
}
