/*
 * Tests the SmartCashless profile, transaction and period routes and App/Health end to end,
 * through the fixture's in-memory HttpClient. Send turns every answer into a status and a parsed
 * JSON body, and Save wraps the SaveProfile route. Every test in the collection shares one
 * UniversalService and one database, so profiles saved in one test stay visible in the others. For
 * that reason each test uses its own profile names and ports, and listings are filtered to the
 * test's own names. The health test makes the database unreachable by putting a directory where
 * the SQLite file was, and its finally block puts the file back for the tests that follow.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalroVan.Universal.Tests
{
    /// <summary>
    /// The SmartCashless routes and App/Health of the service, behind the licence gate: the app the
    /// start builds on a SQLite file, the controllers reached through Web API.
    /// </summary>
    [Collection(nameof(UniversalService))]
    public class SmartCashlessTests
    {
        /// <summary>
        /// One fixture instance for the whole collection, so its client, app and database carry
        /// state from test to test.
        /// </summary>
        private readonly UniversalService _service;

        public SmartCashlessTests(UniversalService service)
        {
            _service = service;
        }

        /// <summary>
        /// With no body the request is sent without content. The body is serialized through JToken,
        /// so anonymous objects become JSON with their property names as written.
        /// </summary>
        private async Task<(HttpStatusCode Status, JToken Body)> Send(HttpMethod method, string route, object body = null)
        {
            var request = new HttpRequestMessage(method, route);
            if (body != null)
                request.Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            var response = await _service.Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // An empty answer gives a null Body, and indexing it throws instead of failing an
            // assertion. JToken.Parse also takes a bare JSON string, which is why plain-text
            // answers such as "Profile Front desk deleted" are read with (string)Body while object
            // answers are indexed by key.
            return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        /// <summary>
        /// The provider goes in the query string and the settings object becomes the JSON body.
        /// </summary>
        private Task<(HttpStatusCode Status, JToken Body)> Save(string provider, object settings) =>
            Send(HttpMethod.Post, "SmartCashless/SaveProfile?Provider=" + provider, settings);

        [Fact]
        public async Task Profiles_are_saved_listed_by_provider_and_deleted_by_name_and_by_id()
        {
            // The two providers take different fields: Host and Port for the network terminal,
            // PortName and BaudRate for the serial one.
            var front = await Save("NetworkTerminal", new { ProfileName = "Front desk", Host = "127.0.0.1", Port = 9101 });
            var bar = await Save("SerialTerminal", new { ProfileName = "Bar", PortName = "/dev/ttyS1", BaudRate = 9600 });

            Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (front.Status, bar.Status));
            var all = await Send(HttpMethod.Get, "SmartCashless/GetProfiles");
            // The Where keeps only this test's two names, because other tests may have saved
            // profiles too. "Bar" is expected before "Front desk" even though "Front desk" was
            // saved first, so this depends on the order the route lists profiles in.
            Assert.Equal(new[] { "Bar", "Front desk" }, all.Body["Profiles"].Select(p => (string)p["ProfileName"]).Where(n => n == "Bar" || n == "Front desk"));
            var serial = await Send(HttpMethod.Get, "SmartCashless/GetProfiles?Provider=SerialTerminal");
            // With the Provider filter, every returned profile is expected to carry ProviderID 2.
            Assert.All(serial.Body["Profiles"], p => Assert.Equal(2, (int)p["ProviderID"]));
            // The ID returned by SaveProfile must match the listed one, and the provider-specific
            // PortName must come back unchanged.
            Assert.Contains(serial.Body["Profiles"], p => (string)p["ID"] == (string)bar.Body["ID"] && (string)p["PortName"] == "/dev/ttyS1");

            // %20 encodes the space in the name. The same parameter takes a name here and an ID on
            // the next call.
            var byName = await Send(HttpMethod.Delete, "SmartCashless/DeleteProfile?ProfileIdOrName=Front%20desk");
            var byId = await Send(HttpMethod.Delete, "SmartCashless/DeleteProfile?ProfileIdOrName=" + (string)bar.Body["ID"]);

            // A delete by name answers with a bare string. The delete by ID is checked only by its
            // status.
            Assert.Equal((HttpStatusCode.OK, "Profile Front desk deleted"), (byName.Status, (string)byName.Body));
            Assert.Equal(HttpStatusCode.OK, byId.Status);
            var left = await Send(HttpMethod.Get, "SmartCashless/GetProfiles");
            Assert.DoesNotContain(left.Body["Profiles"], p => (string)p["ProfileName"] == "Bar" || (string)p["ProfileName"] == "Front desk");
        }

        [Fact]
        public async Task Profiles_that_are_unknown_have_no_provider_or_no_name_are_refused()
        {
            // An unknown profile gives 404 with an object carrying Message, while the BadRequest
            // answers below are bare strings; the asserts read each shape accordingly.
            var unknown = await Send(HttpMethod.Delete, "SmartCashless/DeleteProfile?ProfileIdOrName=Nobody");
            // "None" as the provider counts as no provider at all.
            var noProvider = await Save("None", new { ProfileName = "X", Host = "127.0.0.1", Port = 9102 });
            var noName = await Save("NetworkTerminal", new { Host = "127.0.0.1", Port = 9102 });
            // A null body means Send attaches no content, which the route reports as missing
            // settings rather than a missing name.
            var noBody = await Save("NetworkTerminal", null);
            // Serial fields sent to the network provider are refused as not fitting.
            var notFitting = await Save("NetworkTerminal", new { ProfileName = "X", PortName = "/dev/ttyS1" });
            // A name made only of a space is refused as no name (400), not looked up and reported
            // as not found (404).
            var blankDelete = await Send(HttpMethod.Delete, "SmartCashless/DeleteProfile?ProfileIdOrName=%20");

            Assert.Equal((HttpStatusCode.NotFound, "Profile not found"), (unknown.Status, (string)unknown.Body["Message"]));
            Assert.Equal((HttpStatusCode.BadRequest, "No provider specified"), (noProvider.Status, (string)noProvider.Body));
            Assert.Equal((HttpStatusCode.BadRequest, "No profile name specified"), (noName.Status, (string)noName.Body));
            Assert.Equal((HttpStatusCode.BadRequest, "Provider settings are missing"), (noBody.Status, (string)noBody.Body));
            Assert.Equal((HttpStatusCode.BadRequest, "The settings do not fit the provider"), (notFitting.Status, (string)notFitting.Body));
            Assert.Equal((HttpStatusCode.BadRequest, "No profile name specified"), (blankDelete.Status, (string)blankDelete.Body));
        }

        [Fact]
        public async Task Transactions_go_to_the_profiles_terminal_and_an_unknown_profile_is_not_found()
        {
            // Transactions name the profile in their ProfileID field, so a profile name such as
            // "Till 1" works there.
            await Save("NetworkTerminal", new { ProfileName = "Till 1", Host = "127.0.0.1", Port = 9103 });

            // CashFlow is sent by its name. The message formats the amount with two decimals, so
            // 12.5 becomes "12.50".
            var payment = await Send(HttpMethod.Post, "SmartCashless/PerformTransaction", new { ProfileID = "Till 1", TransactionAmount = 12.5, CashFlow = "Plus" });
            // "Minus" makes the transaction a refund, and 2 is shown as "2.00".
            var refund = await Send(HttpMethod.Post, "SmartCashless/PerformTransaction", new { ProfileID = "Till 1", TransactionAmount = 2, CashFlow = "Minus" });
            // No CashFlow is given here, and the profile lookup fails first with 404 and Success
            // false.
            var unknown = await Send(HttpMethod.Post, "SmartCashless/PerformTransaction", new { ProfileID = "Till 9", TransactionAmount = 1 });
            // With no body at all the route answers 500, not 400.
            var noRequest = await Send(HttpMethod.Post, "SmartCashless/PerformTransaction");

            Assert.Equal(HttpStatusCode.OK, payment.Status);
            Assert.True((bool)payment.Body["Success"]);
            // StartsWith, because the message goes on after the approval text.
            Assert.StartsWith("Payment of 12.50 approved", (string)payment.Body["Message"]);
            Assert.StartsWith("Refund of 2.00 approved", (string)refund.Body["Message"]);
            Assert.Equal((HttpStatusCode.NotFound, false, "Profile not found"), (unknown.Status, (bool)unknown.Body["Success"], (string)unknown.Body["Message"]));
            Assert.Equal(HttpStatusCode.InternalServerError, noRequest.Status);
        }

        [Fact]
        public async Task A_period_is_started_and_stopped_on_the_profiles_terminal()
        {
            await Save("NetworkTerminal", new { ProfileName = "Till 2", Host = "127.0.0.1", Port = 9104 });

            // The period state is passed in the query string, and the profile is given by name.
            var start = await Send(HttpMethod.Post, "SmartCashless/Period?ProfileIdOrName=Till%202&TpaPeriodState=Start");
            // This single transaction of 5 is what the stop summary must count.
            await Send(HttpMethod.Post, "SmartCashless/PerformTransaction", new { ProfileID = "Till 2", TransactionAmount = 5, CashFlow = "Plus" });
            var stop = await Send(HttpMethod.Post, "SmartCashless/Period?ProfileIdOrName=Till%202&TpaPeriodState=Stop");
            // No TpaPeriodState is given, and the unknown profile still gives 404.
            var unknown = await Send(HttpMethod.Post, "SmartCashless/Period?ProfileIdOrName=Till%209");

            Assert.Equal((HttpStatusCode.OK, true, "Period opened"), (start.Status, (bool)start.Body["Success"], (string)start.Body["Message"]));
            // Closing the period reports the transactions made since it was opened: one, totalling
            // 5.00.
            Assert.Equal((HttpStatusCode.OK, "Period closed: 1 transaction(s), total 5.00"), (stop.Status, (string)stop.Body["Message"]));
            Assert.Equal((HttpStatusCode.NotFound, "Profile not found"), (unknown.Status, (string)unknown.Body["Message"]));
        }

        [Fact]
        public async Task Health_answers_200_with_the_database_reachable_without_it_503_and_the_profile_routes_500()
        {
            var healthy = await Send(HttpMethod.Get, "App/Health");

            Assert.Equal(HttpStatusCode.OK, healthy.Status);
            Assert.Equal(("ok", "connected"), ((string)healthy.Body["status"], (string)healthy.Body["database"]));

            // Moving the file alone would not be enough, because opening a SQLite connection on a
            // missing path creates a new file (CreateDatabase relies on this). A directory at that
            // path cannot be opened as a database.
            var moved = _service.DbPath + ".moved";
            File.Move(_service.DbPath, moved);
            Directory.CreateDirectory(_service.DbPath);
            try
            {
                var down = await Send(HttpMethod.Get, "App/Health");
                var list = await Send(HttpMethod.Get, "SmartCashless/GetProfiles");
                var save = await Save("NetworkTerminal", new { ProfileName = "Till 3", Host = "127.0.0.1", Port = 9105 });

                // Health reports the outage as 503, while the profile routes fail with 500, and
                // SaveProfile returns its own message.
                Assert.Equal(HttpStatusCode.ServiceUnavailable, down.Status);
                Assert.Equal(HttpStatusCode.InternalServerError, list.Status);
                Assert.Equal((HttpStatusCode.InternalServerError, "The profile could not be saved"), (save.Status, (string)save.Body));
            }
            finally
            {
                // The directory has to be removed before the file is moved back, because File.Move
                // fails when the destination exists. Restoring the file keeps the database
                // available to later tests.
                Directory.Delete(_service.DbPath);
                File.Move(moved, _service.DbPath);
            }
        }
    }
}
