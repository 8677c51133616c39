/*
 * Serves item transaction documents over Web API: a v3 read that can attach a printed PDF, a v1
 * delete, and a v1 call that sends a transport document to AT. The v3 read first runs
 * SmartRequest.Init and stops on any non-OK status. It then loads the document through a
 * Sage-layer controller built on the same SmartApp. When PrintDocument is set and the load
 * succeeds, CreateResponseWithPdf prints the document and merges the PDF into the JSON. A failed
 * print only logs and falls back to the plain transaction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Helpers;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.Core.Validations;
using VelvaTo.XD.Controllers;
using VelvaTo.XD.Domain;
using VelvaTo.XD.Interfaces;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.XD.Controllers.Web
{
    public class ItemTransactionController : ApiController, IItemTransactionController
    {
        #region Constructors
        private readonly ISmartApp SmartApp;

        public ItemTransactionController()
        {
            SmartApp = Shared.SmartApp;
        }

        public ItemTransactionController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }
        #endregion
        #region Swagger Version 3

        /*
		 * http://localhost:3001/v3/ItemTransaction/6/PRE/Normal/110103/0?PrintDocument=false
		 * */
        [HttpGet]
        [Route("v3/ItemTransaction/{TransactionType}/{Doc}/{DocSerial}/{DocNumber}/{PrintDocument}")]
        [SwaggerOperation(OperationId = "GetItemTransactionV3")]
        [ResponseType(typeof(ItemTransaction))]
        public HttpResponseMessage Get(Enums.TransactionType TransactionType, string Doc, string DocSerial, double DocNumber, bool PrintDocument = false)
        {
            HttpResponseMessage response = null;
            // Init must report OK before the document is loaded. Otherwise the whole
            // SmartResponse, not just its Data, becomes the error body.
            SmartResponse controllerResp = new SmartRequest(SmartApp).Init();
            if (controllerResp.Status != HttpStatusCode.OK)
            {
                return Request.CreateResponse(controllerResp.Status, controllerResp);
            }

            VelvaTo.XD.Controllers.Sage.ItemTransactionController itemTransactionCtl = new VelvaTo.XD.Controllers.Sage.ItemTransactionController(SmartApp);
            // PrintDocument is also handed to the Sage Get, so the load step sees the same flag as
            // the branch below.
            SmartResponse foundResp = itemTransactionCtl.Get<ItemTransaction>(Doc, DocSerial, DocNumber, PrintDocument);
            // PrintDocument only matters on success. A failed load always takes the last branch,
            // whatever the flag.
            if (foundResp.Status == HttpStatusCode.OK && PrintDocument)
            {
                response = CreateResponseWithPdf((ItemTransaction)foundResp.Data);
            }
            else if (foundResp.Status == HttpStatusCode.OK)
            {
                response = Request.CreateResponse(foundResp.Status, (ItemTransaction)foundResp.Data);
            }
            else
            {
                // On failure the data is cast to JToken, so the Sage layer is expected to return
                // JSON error details or null here.
                response = Request.CreateResponse(foundResp.Status, (JToken)foundResp.Data);
            }
            return response;
        }
        #endregion
        #region Swagger Version 1
        [HttpDelete]
        [Route("v1/ItemTransaction/{DocType}/{Doc}/{DocSerial}/{DocNumber}")]
        [SwaggerOperation(OperationId = "DeleteItemTransactionV1")]
        public HttpResponseMessage Delete(Enums.DocumentTypeEnum DocType, string Doc, string DocSerial, double DocNumber, string VoidMotive = "")
        {
            // Only the document type and the three-part key (Doc, DocSerial, DocNumber) reach the
            // Sage delete.
            SmartResponse Response = SmartApp.SageControllers.ItemTransaction.Delete(DocType, Doc, DocSerial, DocNumber);
            return Request.CreateResponse(Response.Status, (JToken)Response.Data);
        }

        /*
		 * http://localhost:3001/v1/ItemTransaction/CommunicateTransDocToAT?TransDoc=&TransSerial=&TransDocNumber=
		 * */
        [HttpGet]
        [Route("v1/ItemTransaction/CommunicateTransDocToAT")]
        [ResponseType(typeof(CommunicateTransDocToATResponse))]
        public HttpResponseMessage CommunicateTransDocToAT(string TransDoc, string TransSerial, double TransDocNumber)
        {
            SmartResponse foundTransDocumentResp = SmartApp.SageControllers.ItemTransaction.CommunicateTransDocToAT(TransDoc, TransSerial, TransDocNumber);
            // A null response counts as not OK and is answered with 500 and null data instead of
            // throwing.
            if (foundTransDocumentResp?.Status != HttpStatusCode.OK)
            {
                return Request.CreateResponse(foundTransDocumentResp == null ? HttpStatusCode.InternalServerError : foundTransDocumentResp.Status, (JToken)(foundTransDocumentResp?.Data));
            }
            // Reached only with a non-null OK response, whose Data must be a
            // CommunicateTransDocToATResponse for the cast to succeed.
            return Request.CreateResponse(foundTransDocumentResp.Status, (CommunicateTransDocToATResponse)foundTransDocumentResp.Data);
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Returns true only when the key exists and its text parses as a boolean true. For
        /// example, "True" or "true" gives true, while "yes", "false" or a missing key give false.
        /// </summary>
        private static bool IsSkipSDR(JObject Obj)
        {
            bool skipSDR;
            return Obj["SkipSDR"] != null && bool.TryParse(Obj["SkipSDR"].ToString(), out skipSDR) && skipSDR;
        }

        private static bool IsPrintingEnabled()
        {
            // Reads the EnablePrinting key through the IniFileController singleton.
            string enablePrinting = Core.Controllers.IniFileController.GetInstance().Read("EnablePrinting");
            bool ctrPrintingEnabled;
            // A missing or empty setting counts as enabled. Only a value that parses to true also
            // enables, so "false" or unparseable text such as "no" disables printing.
            return (string.IsNullOrEmpty(enablePrinting) || (bool.TryParse(enablePrinting, out ctrPrintingEnabled) && ctrPrintingEnabled));
        }

        private HttpResponseMessage CreateResponseWithPdf(ItemTransaction itemTransaction)
        {
            // Prints by the transaction's own document, serial and number, not by the route
            // values.
            SmartResponse printResp = SmartApp.SageControllers.ItemTransaction.Print(itemTransaction.TransDocument, itemTransaction.TransSerial, itemTransaction.TransDocNumber);

            // Each value is null when the print status is not OK or Data is null. When the status
            // is OK, Data is cast to JObject before its fields are read.
            string name = (printResp?.Status == HttpStatusCode.OK) ? (string)((JObject)printResp.Data)?["PdfFileName"] : null;
            string file = (printResp?.Status == HttpStatusCode.OK) ? (string)((JObject)printResp.Data)?["PdfBase64"] : null;

            // The PDF is attached only if both the name and the Base64 content are non-empty.
            // Otherwise the failure and the raw print data are logged, and the caller still gets
            // the transaction with 200.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(file))
            {
                SmartApp.Logger.Error($"ItemTransactionController->CreateResponseWithPdf: print failed for TransDoc: {itemTransaction.TransDocument}. TransSerial: {itemTransaction.TransSerial}. TransDocNumber: {itemTransaction.TransDocNumber}. {JsonConvert.SerializeObject(printResp?.Data)}");
                return Request.CreateResponse(HttpStatusCode.OK, itemTransaction);
            }

            // Uses the JSON formatter's own serializer settings, so the merged object has the same
            // property shape as the plain transaction response.
            JObject obj = JObject.FromObject(itemTransaction, JsonSerializer.Create(Configuration.Formatters.JsonFormatter.SerializerSettings));
            // FileName and Base64 sit beside the transaction's fields at the top level of the same
            // object.
            obj["FileName"] = name;
            obj["Base64"] = file;
            return Request.CreateResponse(HttpStatusCode.OK, obj);
        }

        #endregion
    }
}
