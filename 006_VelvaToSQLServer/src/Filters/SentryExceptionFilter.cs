/*
 * Web API exception filter that reports exceptions thrown by actions to the SentryService
 * singleton when it is initialized. Tags carry the controller, action, HTTP method and masked
 * path; extra data carries the status code, user agent, masked request body and masked route
 * values. Each optional piece is gathered in its own try block, so a failure there drops only that
 * piece, and the outer catch keeps reporting errors from replacing the original exception. The
 * base handler runs in every case.
 */
using System;
using System.Collections.Generic;
using System.Web.Http.Filters;
using VelvaTo.SQLServer.Services;

namespace VelvaTo.SQLServer.Filters;

public class SentryExceptionFilter : ExceptionFilterAttribute {
    public override void OnException(HttpActionExecutedContext context) {
        if (context?.Exception != null) {
            var sentryService = Services.SentryService.GetInstance();
            if (sentryService.IsInitialized) {
                try {
                    // Create tags from request information
                    var tags = new Dictionary<string, object>();
                    var data = new Dictionary<string, object>();
                    
                    tags.Add("controller", context.ActionContext.ControllerContext.ControllerDescriptor.ControllerName);
                    tags.Add("action", context.ActionContext.ActionDescriptor.ActionName);
                    tags.Add("method", context.Request.Method.Method);
                    
                    // Path and query string pass through the masker before being used as a tag, so
                    // query values are not sent as written.
                    tags.Add("path", Security.SensitiveDataMasker.MaskPathAndQuery(context.Request.RequestUri.PathAndQuery));
                    
                    // Response may not be set yet when the action threw, in which case a null
                    // status code is stored.
                    data.Add("status_code", context.Response?.StatusCode);
                    data.Add("user_agent", context.Request.Headers.UserAgent?.ToString());
                    
                    try {
                        if (context.Request.Content != null) {
                            // Reading blocks until the body is available; empty bodies are skipped
                            // and non-empty ones are masked before being attached.
                            var content = context.Request.Content.ReadAsStringAsync().Result;
                            if (!string.IsNullOrEmpty(content)) {
                                data["request_body"] = Security.SensitiveDataMasker.MaskJsonBody(content);
                            }
                        }
                    } catch {
                    }
                    
                    try {
                        // Route values are copied into a plain dictionary so they can be masked
                        // together; a route with no values adds no entry.
                        if (context.Request.Properties.ContainsKey("MS_RouteData")) {
                            var routeData = context.Request.Properties["MS_RouteData"] as System.Web.Routing.RouteData;
                            if (routeData != null) {
                                if (routeData.Values.Count > 0) {
                                    var routeValues = new Dictionary<string, object>();
                                    foreach (var kvp in routeData.Values) {
                                        routeValues[kvp.Key] = kvp.Value;
                                    }
                                    data["route"] = Security.SensitiveDataMasker.MaskValues(routeValues);
                                }
                            }
                        }
                    } catch {
                    }
                    
                    sentryService.CaptureException(context.Exception, Sentry.SentryLevel.Error, tags, data);
                } catch {
                }
            }
        }
        
        base.OnException(context);
    }
}
