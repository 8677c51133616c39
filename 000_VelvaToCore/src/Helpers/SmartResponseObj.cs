/*
 * Pairs an HTTP status code with a message of any type.
 */
using System.Net;

namespace VelvaTo.Core.Helpers
{
    public class SmartResponseObj
    {
        public HttpStatusCode Status { get; set; }
        public object Message { get; set; }
    }
}
