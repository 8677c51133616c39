/*
 * Closes a till session on POST v1/Till/CloseSession. The body is checked first by model binding,
 * then by TillSessionClosure.Validate, and only then passed with a TillSessionClosureBackend to
 * TillSessionClosure.Execute. Every exception from validation or execution is mapped by
 * ApiErrors.FromException to an ApiError, whose Status becomes the HTTP status code.
 */
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.CustomAttributes;
using VelvaTo.XD.Helpers;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.ApiDocumentation;

namespace VelvaTo.XD.Controllers.Web
{
    public class TillController : ApiController
    {
        [Route("v1/Till/CloseSession")]
        [ResponseType(typeof(CloseTillSessionResponse))]
        [HttpPost]
        [ValidateJson]
        [SwaggerOperation(OperationId = "CloseTillSession")]
        [SwaggerOperationFilter(typeof(TillSessionContractFilter))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Invalid request", typeof(ApiError))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Till or session not found", typeof(ApiError))]
        [SwaggerResponse(HttpStatusCode.Conflict, "Ambiguous session or ERP refusal; value includes session choices when ambiguous", typeof(ApiError))]
        public HttpResponseMessage CloseSession([FromBody] CloseTillSessionRequest body)
        {
            // A binding failure returns 400 with code INVALID_JSON before any validation or
            // closure work runs.
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(
                    HttpStatusCode.BadRequest,
                    ApiErrors.Create(
                        HttpStatusCode.BadRequest,
                        "INVALID_JSON",
                        "O corpo do pedido contém valores inválidos."));
            }

            try
            {
                TillSessionClosure.Validate(body);
                CloseTillSessionResponse result = ExecuteClosure(body);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                ApiError error = ApiErrors.FromException(ex);
                // The ApiError's Status is cast directly to the HTTP status, so FromException
                // alone decides the code returned.
                return Request.CreateResponse((HttpStatusCode)error.Status, error);
            }
        }

        /// <summary>
        /// Virtual, so a derived controller can replace how the closure runs; the backend created
        /// here is disposed when Execute returns or throws.
        /// </summary>
        protected virtual CloseTillSessionResponse ExecuteClosure(CloseTillSessionRequest body)
        {
            using (TillSessionClosureBackend backend = new TillSessionClosureBackend())
                return TillSessionClosure.Execute(body, backend);
        }
    }
}
