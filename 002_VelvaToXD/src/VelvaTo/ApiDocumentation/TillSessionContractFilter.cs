/*
 * An operation filter that replaces an operation's body schema with an inline object. TillID and
 * BusinessDayDate are required, SessionID is an optional positive integer, and the body itself is
 * marked required.
 */
namespace VelvaTo.ApiDocumentation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Swashbuckle.Swagger;

    public sealed class TillSessionContractFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry,
            System.Web.Http.Description.ApiDescription apiDescription)
        {
            // Single throws unless the operation has exactly one body parameter, so the filter
            // only fits operations that take a body.
            Parameter bodyParameter = operation.parameters.Single(p => p.@in == "body");
            bodyParameter.@required = true;
            // The date pattern checks only the shape (four, two and two digits joined by hyphens),
            // not whether the month or day is valid.
            bodyParameter.schema = new Schema
            {
                type = "object",
                required = new List<string> { "TillID", "BusinessDayDate" },
                properties = new Dictionary<string, Schema>
                {
                    ["TillID"] = new Schema { type = "string", minLength = 1, description = "Till ID; XD uses the numeric cashier account ID as a string." },
                    ["BusinessDayDate"] = new Schema { type = "string", pattern = "^\\d{4}-\\d{2}-\\d{2}$", description = "Original business day, yyyy-MM-dd; cannot be in the future. XD uses the opening date." },
                    ["SessionID"] = new Schema { type = "integer", format = "int32", minimum = 1, description = "Required when the till has multiple sessions on that day, including closed sessions." }
                }
            };
        }
    }
}
