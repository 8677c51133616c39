/*
 * Maps statuses, codes and exceptions to ApiError bodies for the Web API.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using VelvaTo.Core.Exceptions;
using VelvaTo.Core.Models;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// Builds the error bodies the Web API answers with.
    /// </summary>
    public static partial class ApiErrors
    {
        public static ApiError Create(HttpStatusCode status, string code, string message, string field = null) =>
            new ApiError { Status = (int)status, Code = code, Message = message, Field = field };

        public static ApiError ErpNotConnected(object detail = null)
        {
            var error = Create(HttpStatusCode.ServiceUnavailable, "erp_not_connected", "The database is not connected.");
            error.Detail = detail;
            return error;
        }

        /// <summary>
        /// A null exception gives "Invalid JSON." with no field.
        /// </summary>
        public static ApiError InvalidJson(JsonReaderException ex) =>
            Create(HttpStatusCode.BadRequest, "invalid_json", ex?.Message ?? "Invalid JSON.", ex?.Path);

        /// <summary>
        /// Checked in this order: a ready ApiErrorException body wins, then an unreachable database
        /// anywhere in the chain gives 503. A JSON reader error gives 400 with its path, and an
        /// ArgumentException or subclass gives 400 with the parameter name. Anything else gives
        /// 500, and null gives 500 with "Internal error."
        /// </summary>
        public static ApiError FromException(Exception ex)
        {
            if (ex is ApiErrorException api)
                return api.Error;
            if (ErpNotConnectedException.IsInChain(ex))
                return ErpNotConnected();
            if (ex is JsonReaderException json)
                return InvalidJson(json);
            if (ex is ArgumentException argument)
                return Create(HttpStatusCode.BadRequest, "invalid_argument", argument.Message, argument.ParamName);
            return Create(HttpStatusCode.InternalServerError, "internal_error", ex?.Message ?? "Internal error.");
        }
    }
}
