/*
 * Message handler that records request metadata before passing the request on, then adds response
 * metadata once the inner pipeline returns. It calls SendToLog for every URI that does not contain
 * swagger. SendToLog reads the logging flag from the ini file and falls back to app settings.
 */
using VelvaTo.Core.Controllers;
using VelvaTo.XD.Interfaces;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VelvaTo.XD.Filters
{
    //https://docs.microsoft.com/en-us/aspnet/web-api/overview/advanced/http-message-handlers
    //https://stackoverflow.com/questions/23154141/how-to-log-request-and-response-journey-after-wap-api-is-handled-in-c/60379093?noredirect=1#comment106851379_60379093
    public class LogMetadata
    {
        /// <summary>
        /// Defaults to empty, so a request whose body is not read still has a non-null value.
        /// </summary>
        public string RequestBody { get; set; } = string.Empty;
        public string RequestContentType { get; set; }
        public string RequestUri { get; set; }
        public string RequestMethod { get; set; }
        public DateTime? RequestTimestamp { get; set; }
        public string ResponseContentType { get; set; }
        public HttpStatusCode ResponseStatusCode { get; set; }
        public DateTime? ResponseTimestamp { get; set; }
    }

    public class CustomLogHandler : DelegatingHandler
    {

        private ISmartApp SmartApp;
        public CustomLogHandler(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                CancellationToken cancellationToken)
        {
            LogMetadata logMetadata = await BuildRequestMetadata(request);
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            logMetadata = BuildResponseMetadata(logMetadata, response);
            // The check runs on the whole lower-cased URI, so swagger anywhere in the path or
            // query skips SendToLog.
            if (!request.RequestUri.ToString().ToLower().Contains("swagger"))
            {
                SendToLog(logMetadata);
            }

            return response;
        }

        private async Task<LogMetadata> BuildRequestMetadata(HttpRequestMessage request)
        {
            LogMetadata log = new LogMetadata();

            log.RequestMethod = request.Method.Method;
            // Local time, taken before the inner handler runs, so the gap to ResponseTimestamp
            // covers the rest of the pipeline.
            log.RequestTimestamp = DateTime.Now;
            log.RequestUri = request.RequestUri.ToString();

            if (request.Content != null)
            {
                // Only POST and PATCH bodies are read, and other methods keep the empty default.
                if (request.Method.Method.ToLower() == "post" || request.Method.Method.ToLower() == "patch")
                {
                    log.RequestBody = await request.Content.ReadAsStringAsync();
                }

            }

            return log;
        }

        private LogMetadata BuildResponseMetadata(LogMetadata logMetadata, HttpResponseMessage response)
        {
            logMetadata.ResponseStatusCode = response.StatusCode;
            logMetadata.ResponseTimestamp = DateTime.Now;
            // Null when the response has no content or no content type.
            logMetadata.ResponseContentType = response.Content?.Headers.ContentType?.MediaType;

            return logMetadata;
        }

        private bool SendToLog(LogMetadata logMetadata)
        {
            // The ini value takes precedence, and app settings are read only when the ini read
            // returns null.
            var logUX_SD_logsValue = IniFileController.GetInstance().Read("logUX_SD_Logs") ?? ConfigurationManager.AppSettings["logUX_SD_Logs"];

            var logUX_SD_logsCanLog = false;
            // A missing or unparsable value leaves the flag false.
            bool.TryParse(logUX_SD_logsValue, out logUX_SD_logsCanLog);

            return true;
        }


    }
}
