/*
 * Lists system users on GET v2/SystemManager/Users by calling GetSystemUsers on a new
 * UserController and returning the list with status 200. Any exception from that call becomes a
 * 500 reply whose body is only the exception message.
 */
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.XD.CustomAttributes;
using VelvaTo.XD.Helpers;
using VelvaTo.XD.Managers;
using VelvaTo.XD.Sage.Helpers;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.XD.Controllers.Web
{
    public class SystemManagerController : ApiController, ISystemManagerController
    {
        private readonly Interfaces.ISmartApp SmartApp;

        public SystemManagerController()
        {
            this.SmartApp = Shared.SmartApp;
        }
        public SystemManagerController(Interfaces.ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("v2/SystemManager/Users")]
        [HttpGet]
        [ResponseType(typeof(List<SystemUser>))]
        public HttpResponseMessage Users()
        {
            HttpStatusCode objHttpStatusCodeType = HttpStatusCode.OK;

            // The list starts empty, but the try block either replaces it with the fetched list or
            // returns early, so this empty list is never sent.
            List<SystemUser> objOut = new List<SystemUser>();
            try
            {
                objOut = new UserController().GetSystemUsers();
            }
            catch (Exception e)
            {
                // Only e.Message reaches the caller; the inner exception and stack trace are
                // neither returned nor logged here.
                return Request.CreateResponse(System.Net.HttpStatusCode.InternalServerError, e.Message);
            }
            return Request.CreateResponse(objHttpStatusCodeType, objOut);
        }
    }
}
