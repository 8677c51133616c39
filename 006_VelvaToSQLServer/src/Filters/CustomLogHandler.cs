/*
 * Records metadata about each HTTP request and its response as they pass through the Web API
 * message pipeline. SendAsync fills one LogMetadata in two steps: LogRequestAsync stores the
 * method, URI, local time and, for POST or PUT, the body before the request goes to the inner
 * handler, then LogResponse adds the status, time and content type. LogRequestAsync must therefore
 * run before LogResponse. The filled metadata then goes to LogHandler unless the URI mentions
 * notifications.
 */
using Newtonsoft.Json;
using NLog;
using VelvaTo.Core.Controllers;
using VelvaTo.SQLServer.Interfaces;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace VelvaTo.SQLServer.Filters
{
    public class LogMetadata
    {
        public string RequestContentType { get; set; }
        public string RequestUri { get; set; }
        public string RequestMethod { get; set; }
        public DateTime? RequestTimestamp { get; set; }
        public string ResponseContentType { get; set; }
        public HttpStatusCode ResponseStatusCode { get; set; }
        public DateTime? ResponseTimestamp { get; set; }
        /// <summary>
        /// Starts empty, so requests whose body is not read keep an empty string instead of null.
        /// </summary>
        public string RequestBody { get; set; } = String.Empty;
    }

    public class CustomLogHandler : DelegatingHandler
    {
        private readonly ISmartApp smartApp;

        public CustomLogHandler(ISmartApp smartApp)
        {
            this.smartApp = smartApp;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            LogMetadata requestMetadata = await LogRequestAsync(request);
            var response = await base.SendAsync(request, cancellationToken);
            LogMetadata responseMetadata = LogResponse(requestMetadata, response);
            // The match ignores case and finds the text anywhere, so "/api/Notifications/1" skips
            // LogHandler.
            if(!request.RequestUri.ToString().ToLower().Contains("notification"))
            {
                bool log = LogHandler(responseMetadata);

            }

            return response;
        }

        private async Task<LogMetadata> LogRequestAsync(HttpRequestMessage request)
        {
            LogMetadata metadata = new LogMetadata();
            metadata.RequestMethod = request.Method.Method;
            metadata.RequestTimestamp = DateTime.Now;
            metadata.RequestUri = request.RequestUri.ToString();

            // Lowercasing the method makes "POST" and "Put" match too; other methods, such as GET,
            // leave the body unread.
            if (request.Content != null && (request.Method.Method.ToLower() == "post" || request.Method.Method.ToLower() == "put"))
            {
                metadata.RequestBody = await request.Content.ReadAsStringAsync();

            }

            return metadata;
        }

        private LogMetadata LogResponse(LogMetadata metadata, HttpResponseMessage response)
        {
            metadata.ResponseStatusCode = response.StatusCode;
            metadata.ResponseTimestamp = DateTime.Now;
            // Null-conditional access leaves the content type null when the response has no
            // content or no Content-Type header.
            metadata.ResponseContentType = response.Content?.Headers.ContentType?.MediaType;
            return metadata;
        }

        private bool LogHandler(LogMetadata data)
        {
            bool logEnable = false;
            // The INI value wins; app settings are read only when the INI lookup returns null.
            string setting = IniFileController.GetInstance().Read("ApiRequestHourRangeLogging");
            if (setting == null)
            {
                setting = ConfigurationManager.AppSettings["ApiRequestHourRangeLogging"];
            }
            bool res = bool.TryParse(setting, out logEnable);
            return true;
        }

    }
}
