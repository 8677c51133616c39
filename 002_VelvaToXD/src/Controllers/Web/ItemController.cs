/*
 * Exposes item lookup and deletion by ID, plus the list of product category values for combo
 * boxes, as Web API endpoints. The item actions hand the ID to SmartApp.SageControllers.Item and
 * copy the returned SmartResponse status and data straight into the HTTP response. Both
 * constructors only set SmartApp, which every action reads. The parameterless one takes the
 * process-wide Shared.SmartApp.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.CustomAttributes;
using VelvaTo.XD.Domain;
using VelvaTo.XD.Interfaces;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.XD.Controllers.Web
{
    #region Swagger Version 2
    public class ItemController : ApiController, IItemController
    {
        #region Constructors
        private readonly ISmartApp SmartApp;

        public ItemController()
        {
            SmartApp = Shared.SmartApp;
        }

        public ItemController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        #endregion

        /*
		 * VelvaTo.XD sample request :
		 * http://localhost:3001/v2/Item/CDSSMA270XN
		 * */
        [HttpGet]
        [ResponseType(typeof(Item))]
        [Route("v2/Item/{ID}")]
        [SwaggerOperation(OperationId = "GetItem")]
        public HttpResponseMessage V2Get(string ID)
        {
            SmartResponse Response = SmartApp.SageControllers.Item.Get(ID);
            // Data is passed as an untyped object, so the JSON formatter serializes whatever
            // runtime type the Sage layer returned.
            return Request.CreateResponse(Response.Status, Response.Data);
        }

        [HttpDelete]
        [Route("v2/Item/{ID}")]
        [SwaggerOperation(OperationId = "DeleteItem")]
        public HttpResponseMessage V2Delete(string ID)
        {
            SmartResponse Response = SmartApp.SageControllers.Item.Delete(ID);
            // Unlike the GET action, the data is cast to JToken, so any non-null Data of another
            // type makes the cast throw.
            return Request.CreateResponse(Response.Status, (JToken)Response.Data);
        }

        #endregion

        #region Combos

        [HttpGet]
        [ResponseType(typeof(List<EnumValue>))]
        [Route("ProductCategory")]
        public HttpResponseMessage ProductCategory()
        {
            // The list is built from the enum alone, with no SmartApp call. The route has no
            // version prefix and the reply is always 200.
            List<EnumValue> list = Core.Converters.Converter.ConvertEnumToListItemType<Enums.ProductCategory>();
            return Request.CreateResponse(HttpStatusCode.OK, list);
        }

        #endregion
    }
}
