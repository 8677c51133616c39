/*
 * Exception filter that turns any exception whose chain contains ErpNotConnectedException, as
 * judged by IsInChain, into a 503 response with the ErpNotConnected error body. Other exceptions
 * are left to normal handling.
 */
using VelvaTo.Core.Exceptions;
using VelvaTo.Core.Utilities;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;

namespace VelvaTo.XD.Filters
{
    //Here you is register your filter and control the error
    public class ErpNotConnectedExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            if (context?.Request != null && ErpNotConnectedException.IsInChain(context.Exception))
            {
                context.Response = context.Request.CreateResponse(HttpStatusCode.ServiceUnavailable, ApiErrors.ErpNotConnected());
            }
        }
    }
}
