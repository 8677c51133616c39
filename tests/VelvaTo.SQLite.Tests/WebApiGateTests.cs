/*
 * Runs the self-hosted Web API on the shared fixture app, whose licence is refused. A request
 * without a key still gets 401. Once KEY1 passes the key gate, every route listed answers 403 with
 * the module message and an X-Frame-Options header of DENY. The host is stopped in finally so the
 * port is released.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using VelvaTo.SQLServer.Controllers;
using Xunit;

namespace VelvaTo.SQLite.Tests
{
    [Collection(nameof(SQLiteApp))]
    public class WebApiGateTests
    {
        private readonly SQLiteApp _db;

        public WebApiGateTests(SQLiteApp db)
        {
            _db = db;
        }

        [Fact]
        public async Task The_self_hosted_API_refuses_every_route_of_this_part_while_the_licence_is_refused()
        {
            // Binding to port 0 gets a free loopback port, which is then released for the host to
            // bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _db.App._apiPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Sets the accepted keys on the shared app before the host is created from it.
            _db.App.xAPIKeys = new List<string> { "KEY1" };
            var webApi = new WebAPIController(_db.App);
            try
            {
                using (var client = new HttpClient { BaseAddress = new System.Uri($"http://127.0.0.1:{_db.App._apiPort}/") })
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("UXTables?tableName=uxItems")).StatusCode);

                    client.DefaultRequestHeaders.Add("x-api-key", "KEY1");
                    foreach (var route in new[] { "UXTables?tableName=uxItems", "UXViews?ViewName=uxItemNames", "GetEnums?AssemblyName=VelvaTo.Core", "v2/Framework/SyncLogs", "v2/Framework/LicenseKey" })
                    {
                        var response = await client.GetAsync(route);
                        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                        Assert.Contains("Module not unlocked", await response.Content.ReadAsStringAsync());
                        // The frame header is present on the refused answers, not only on allowed
                        // ones.
                        Assert.Equal(new[] { "DENY" }, response.Headers.GetValues("X-Frame-Options"));
                    }
                }
            }
            finally
            {
                webApi.Stop();
            }
        }
    }
}
