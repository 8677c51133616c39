using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using VelvaTo.Oracle.Controllers;
using VelvaTo.Oracle.Models;
using VelvaTo.Oracle.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelvaTo.Oracle.Tests
{
    /// <summary>
    /// An Oracle app on a fresh stand-in database, connected the way SmartApp.Init connects it.
    /// Under Mono the WMI fingerprint that ends Engine.Initialize throws after the connection has
    /// been proven, so the engine is connected while the config is not valid: the jobs run behind
    /// the licence gate.
    /// </summary>
    internal static class OracleApp
    {
        internal const string AppName = "SmartCashless API v2";

        internal static SmartApp Start(string appName = AppName)
        {
            var app = new SmartApp { _appName = appName };
            app.Engine = new Engine(app);
            app.Engine.Initialize(Config());
            app.DTO = new OracleUtility(app);
            return app;
        }

        internal static ConfigParameters Config()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oracle-" + Guid.NewGuid().ToString("N") + ".db");
            return new ConfigParameters { DataSource = file, Username = "velvato", Password = "velvato" };
        }

        /// <summary>A controller as Web API hands it a request.</summary>
        internal static T WithRequest<T>(T controller) where T : ApiController
        {
            var request = new HttpRequestMessage();
            request.SetConfiguration(new HttpConfiguration());
            controller.Request = request;
            return controller;
        }

        /// <summary>The JSON body of a response, which must be 200.</summary>
        internal static JToken Ok(HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, (int)response.StatusCode + " " + body);
            return JToken.Parse(body);
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
