/*
 * Serves stock transaction documents over HTTP. GET v3 fetches one document identified by document
 * code, serial and number, and DELETE v1 removes one. The GET first initialises a SmartRequest and
 * stops with that request's response if it fails, then reads through a new Sage
 * ItemTransactionController. The DELETE goes straight to the ItemTransaction Sage controller of
 * the ISmartApp.
 */
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Controllers.Sage;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using System.Web.Http.Description;
using static VelvaTo.Core.Enums.Enums;
using VelvaTo.Core.Models.DTOs;
using VelvaTo.Core.Helpers;
using VelvaTo.XD.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;

namespace VelvaTo.XD.Controllers.Web
{
    public class StockTransactionController : ApiController, IStockTransactionController
    {
        private readonly ISmartApp SmartApp;

        public StockTransactionController()
        {
            this.SmartApp = Shared.SmartApp;
        }
        public StockTransactionController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("v3/StockTransaction/{TransactionType}/{Doc}/{DocSerial}/{DocNumber}/{PrintDocument}")]
        [HttpGet]
        [ResponseType(typeof(StockTransaction))]
        [SwaggerOperation(OperationId = "GetStockTransactionV3")]
        public HttpResponseMessage Get(TransactionType TransactionType, string Doc, string DocSerial, double DocNumber, bool PrintDocument = false)
        {
            HttpResponseMessage response = null;

            //Smart WebAPI Logic Start
            SmartRequest smartRequest = new SmartRequest(this.SmartApp);
            // Init must return OK before any document is read; otherwise the SmartRequest's own
            // SmartResponse is sent back whole, with its status.
            SmartResponse sr = smartRequest.Init();
            if (sr.Status != HttpStatusCode.OK)
            {
                return Request.CreateResponse(sr.Status, sr);
            }
            //Define the Controller and Execute Method on Sage Controller Library
            var stkTransactionController = new Sage.ItemTransactionController(this.SmartApp);

            // The document is looked up by code, serial and number, with PrintDocument passed
            // through. On OK the Data is a StockTransaction; any other status carries a JToken
            // error body, and each branch below casts to match.
            SmartResponse objJson = stkTransactionController.Get<StockTransaction>(Doc, DocSerial, DocNumber, PrintDocument);
            if (objJson.Status == HttpStatusCode.OK)
            {
                response = Request.CreateResponse(objJson.Status, (StockTransaction)objJson.Data);
            }
            else
            {
                response = Request.CreateResponse(objJson.Status, (JToken)objJson.Data);
            }
            return response;
        }

        [Route("v1/StockTransaction/{DocType}/{Doc}/{DocSerial}/{DocNumber}")]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteStockTransactionV1")]
        public HttpResponseMessage Delete(DocumentTypeEnum DocType, string Doc, string DocSerial, double DocNumber, string VoidMotive = "")
        {
            // The Sage call picks the document by type, code, serial and number, and its status
            // and JToken data are returned unchanged.
            SmartResponse objJson = this.SmartApp.SageControllers.ItemTransaction.Delete(DocType, Doc, DocSerial, DocNumber);
            return Request.CreateResponse(objJson.Status, (JToken)objJson.Data);
        }
    }
}
