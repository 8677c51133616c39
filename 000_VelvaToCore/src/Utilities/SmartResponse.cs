/*
 * Builds the status, message and JSON body of a controller answer on one mutable instance. Each
 * builder overwrites Status and Data (the failure builders also overwrite Message) and returns the
 * same object for chaining. All failures go through Fail, so they share one body shape.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// Result of a controller call: an HTTP status and its body. The builders put the body in
    /// Data as a JToken, which the Web controllers hand on as the response content.
    /// </summary>
    public class SmartResponse
    {
        public HttpStatusCode Status { get; set; }
        public object Data { get; set; }
        public string Message { get; set; }

        public SmartResponse OkWithoutSerializer(object data)
        {
            Status = HttpStatusCode.OK;
            // A JToken is kept as it is and null becomes a JSON null value. Anything else is
            // serialised with Json.NET's JToken.FromObject.
            Data = data as JToken ?? (data == null ? JValue.CreateNull() : JToken.FromObject(data));
            return this;
        }

        public SmartResponse GetFailed(string entity, string message) => GetFailed(entity, null, message);

        public SmartResponse GetFailed(string entity, string id, string message) =>
            Fail(HttpStatusCode.BadRequest, "get_failed", $"Get {entity}{IdText(id)} failed", message);

        public SmartResponse PostFailed(string entity, string message = "") =>
            Fail(HttpStatusCode.BadRequest, "post_failed", $"Post {entity} failed", message);

        public SmartResponse PatchFailed(string entity, object id, string message = "") =>
            Fail(HttpStatusCode.BadRequest, "patch_failed", $"Patch {entity}{IdText(id?.ToString())} failed", message);

        public SmartResponse DeleteFailed(string entity, string id, string message = "") =>
            Fail(HttpStatusCode.BadRequest, "delete_failed", $"Delete {entity}{IdText(id)} failed", message);

        public SmartResponse NotFound(string entity, string id) =>
            Fail(HttpStatusCode.NotFound, "not_found", $"{entity}{IdText(id)} not found", null);

        public SmartResponse PostFailedObjectAlreadyExists(string entity, string message = "") =>
            Fail(HttpStatusCode.Conflict, "already_exists", $"{entity} already exists", message);

        public SmartResponse PostForbidden(string code, string message = "") =>
            Fail(HttpStatusCode.Forbidden, code, "Forbidden", message);

        /// <summary>
        /// For example, PatchFailed("Order", 7, "locked") gives 400, Message "Patch Order 7 failed:
        /// locked" and Data {"code":"patch_failed","message":"Patch Order 7 failed: locked"}. An
        /// empty or null detail leaves just the text.
        /// </summary>
        internal SmartResponse Fail(HttpStatusCode status, string code, string text, string detail)
        {
            Status = status;
            Message = string.IsNullOrEmpty(detail) ? text : text + ": " + detail;
            Data = new JObject { ["code"] = code, ["message"] = Message };
            return this;
        }

        /// <summary>
        /// A null or empty id adds nothing, so the text reads "Get Order failed" with no double
        /// space.
        /// </summary>
        private static string IdText(string id) => string.IsNullOrEmpty(id) ? string.Empty : " " + id;
    }
}
