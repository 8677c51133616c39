/*
 * Tests the self-hosted Web API host and its licence key endpoint in the SQL Server build. The
 * host test starts a WebAPIController on a free port and sends real HTTP requests. It checks the
 * gates in order: no key, then a wrong key, then a known key on a module that is not unlocked.
 * Shared.SmartApp is set for the host, and the finally block stops the host and clears
 * Shared.SmartApp so later tests do not see them. The other tests call LicenseKeyController
 * directly and parse the exported Swagger document as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using VelvaTo.SQLServer.Controllers;
using VelvaTo.SQLServer.Controllers.Web;
using Xunit;

namespace VelvaTo.SQLServer.Tests
{
    /// <summary>
    /// The self-hosted Web API: its key and licence gates, the controllers Web API creates, the
    /// licence key endpoint and the exported API document.
    /// </summary>
    public class WebApiTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port; the port is read and the
        /// listener stopped so the host can bind it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async System.Threading.Tasks.Task HostRefusesMissingOrUnknownKeysAndUnlicensedModules()
        {
            // Only KEY1 is configured as an accepted key.
            var app = new SmartApp { _apiProtocol = "http", _apiPort = FreePort(), xAPIKeys = new List<string> { "KEY1" } };
            Shared.SmartApp = app;
            var webApi = new WebAPIController(app);
            try
            {
                using (var client = new HttpClient { BaseAddress = new System.Uri($"http://127.0.0.1:{app._apiPort}/") })
                {
                    // With no x-api-key header at all, the request is answered 401.
                    Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("v2/Framework/SyncLogs")).StatusCode);

                    // A key that is not in xAPIKeys also gets 401.
                    client.DefaultRequestHeaders.Add(SwaggerConfig._XApiKey, "WRONG");
                    Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("GetEnums")).StatusCode);

                    // The header is replaced rather than added a second time. "key1" differs from
                    // KEY1 only in case and is expected to pass the key gate. It then reaches the
                    // licence gate, which answers 403.
                    client.DefaultRequestHeaders.Remove(SwaggerConfig._XApiKey);
                    client.DefaultRequestHeaders.Add(SwaggerConfig._XApiKey, "key1");
                    var unlicensed = await client.GetAsync("GetEnums");
                    Assert.Equal(HttpStatusCode.Forbidden, unlicensed.StatusCode);
                    Assert.Contains("Module not unlocked", await unlicensed.Content.ReadAsStringAsync());
                }
            }
            finally
            {
                // Stopping the host releases the port, and clearing Shared.SmartApp keeps this app
                // out of other tests.
                webApi.Stop();
                Shared.SmartApp = null;
            }
        }

        [Fact]
        public void LicenseKeyIsRefusedWhenTheLicenceServerCannotConfirmIt()
        {
            var app = new SmartApp { _appName = "GalroVan Desktop" };
            app.Licensing = new LicensingController(app, false);
            var controller = new LicenseKeyController(app) { Request = new HttpRequestMessage() };
            controller.Request.SetConfiguration(new HttpConfiguration());

            // The key goes in the licenseKey property of the posted JSON body.
            var response = controller.V2Post(JObject.Parse("{\"licenseKey\": \"ABCD-1234\"}"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // Verify answers (false, empty string) for the unconfirmed key, the outcome the post
            // turned into 400.
            Assert.Equal(System.Tuple.Create(false, string.Empty), app.Licensing.Verify(app._appName, "ABCD-1234"));
        }

        [Fact]
        public void ExportedDocumentDescribesTheRoutesAndOnlyDefinedSecuritySchemes()
        {
            var json = JObject.Parse(SwaggerConfig.ExportDocument(new SmartApp { _appName = "GalroVan Desktop", _appVersion = "1.0" }));

            // Names of all declared security schemes, so each scheme named in a requirement can be
            // checked against them.
            var schemes = ((JObject)json["securityDefinitions"]).Properties().Select(p => p.Name).ToList();
            Assert.Equal("header", (string)json["securityDefinitions"][SwaggerConfig._XApiKey]["in"]);
            // Each entry of the security array is an object whose property names are scheme names;
            // these are flattened and de-duplicated.
            var required = json["security"].SelectMany(r => ((JObject)r).Properties().Select(p => p.Name)).Distinct().ToList();
            Assert.Contains(SwaggerConfig._XApiKey, required);
            Assert.All(required, name => Assert.Contains(name, schemes));

            var paths = (JObject)json["paths"];
            Assert.Contains("/UXTables", paths.Properties().Select(p => p.Name));
            // The GET operation of the route that takes appName as a path parameter.
            var byApp = paths["/v2/Framework/LicenseKey/{appName}"]["get"];
            Assert.Contains("Get license key by application name.", byApp.ToString());
            // The operation description carries the text naming the licence module the route is
            // permitted for.
            Assert.Contains("Permitted by license for: Library.", (string)byApp["description"]);
        }
    }
}
