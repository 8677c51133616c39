/*
 * Tests the XD service's SmartCashless routes through the shared XdApp fixture: saving, listing
 * and deleting payment profiles, and transactions and a period on a profile's terminal. Save
 * asserts 200 and returns the new profile's ID so tests can delete by ID. The tests share one
 * database, so each uses its own profile names and deletes what it needs gone. CashFlow is sent
 * here as the character code of '+' or '-'.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace GalroVan.XD.Tests
{
    /// <summary>The XD service's SmartCashless routes: payment profiles in the app's database, transactions and periods on their terminals.</summary>
    [Collection(nameof(XdApp))]
    public class SmartCashlessTests
    {
        private readonly XdApp _xd;

        public SmartCashlessTests(XdApp xd)
        {
            _xd = xd;
        }

        /// <summary>
        /// A save that does not answer 200 fails the calling test on the spot, before its ID is
        /// read.
        /// </summary>
        private string Save(string provider, object settings)
        {
            var (status, body) = _xd.Send(HttpMethod.Post, "SmartCashless/SaveProfile?Provider=" + provider, settings);
            Assert.Equal(HttpStatusCode.OK, status);
            return (string)body["ID"];
        }

        [Fact]
        public void Profiles_of_two_providers_are_saved_listed_and_deleted_by_name_or_id()
        {
            Save("NetworkTerminal", new { ProfileName = "Loja", Host = "10.0.0.5", Port = 5000 });
            // The non-ASCII name must survive the round trip through the database.
            var serialId = Save("SerialTerminal", new { ProfileName = "Balcão", PortName = "/dev/ttyS0", BaudRate = 9600 });

            var names = _xd.Get("SmartCashless/GetProfiles").Body["Profiles"].Select(p => (string)p["ProfileName"]).ToList();
            Assert.Contains("Loja", names);
            Assert.Contains("Balcão", names);
            // Single requires exactly one SerialTerminal profile in the shared database at this
            // point, so no other test may leave one behind.
            var serial = _xd.Get("SmartCashless/GetProfiles?Provider=SerialTerminal").Body["Profiles"].Single();
            Assert.Equal("/dev/ttyS0", (string)serial["PortName"]);

            // Delete by name here, then by the ID returned from Save.
            Assert.Equal(HttpStatusCode.OK, _xd.Send(HttpMethod.Delete, "SmartCashless/DeleteProfile?ProfileIdOrName=Loja").Status);
            Assert.Equal(HttpStatusCode.OK, _xd.Send(HttpMethod.Delete, "SmartCashless/DeleteProfile?ProfileIdOrName=" + serialId).Status);
            Assert.DoesNotContain(_xd.Get("SmartCashless/GetProfiles").Body["Profiles"], p => (string)p["ProfileName"] == "Loja" || (string)p["ID"] == serialId);
        }

        /// <summary>
        /// Settings are given as JSON text. The "None" provider is refused before the name is
        /// checked, and a serial profile with no name is refused for the name.
        /// </summary>
        [Theory]
        [InlineData("None", "{\"ProfileName\":\"X\"}", "No provider specified")]
        [InlineData("SerialTerminal", "{\"PortName\":\"COM1\"}", "No profile name specified")]
        public void SaveProfile_refuses_a_missing_provider_or_name(string provider, string settings, string message)
        {
            var (status, body) = _xd.Send(HttpMethod.Post, "SmartCashless/SaveProfile?Provider=" + provider, settings);

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(message, (string)body);
        }

        [Fact]
        public void Payments_refunds_and_a_period_go_to_the_profile_terminal()
        {
            Save("NetworkTerminal", new { ProfileName = "Caixa", Host = "10.0.0.9", Port = 5000 });

            // The period is opened before the transactions, so the stop summary covers both of
            // them.
            Assert.StartsWith("Period opened", (string)_xd.Send(HttpMethod.Post, "SmartCashless/Period?ProfileIdOrName=Caixa&TpaPeriodState=Start", "").Body["Message"]);
            // CashFlow is the numeric code of '+' here, and of '-' for the refund.
            var payment = _xd.Send(HttpMethod.Post, "SmartCashless/PerformTransaction", new { ProfileID = "Caixa", TransactionAmount = 12.5, CashFlow = (int)'+' }).Body;
            var refund = _xd.Send(HttpMethod.Post, "SmartCashless/PerformTransaction", new { ProfileID = "Caixa", TransactionAmount = 2.5, CashFlow = (int)'-' }).Body;
            var period = _xd.Send(HttpMethod.Post, "SmartCashless/Period?ProfileIdOrName=Caixa&TpaPeriodState=Stop", "").Body;

            Assert.True((bool)payment["Success"]);
            Assert.StartsWith("Payment of 12.50 approved", (string)payment["Message"]);
            Assert.StartsWith("Refund of 2.50 approved", (string)refund["Message"]);
            // The refund is subtracted from the total: 12.50 − 2.50 = 10.00, over 2 transactions.
            Assert.Equal("Period closed: 2 transaction(s), total 10.00", (string)period["Message"]);
        }

        /// <summary>
        /// All three routes must answer an unknown profile with 404 and the same Message. The
        /// delete sends no body.
        /// </summary>
        [Theory]
        [InlineData("POST", "SmartCashless/PerformTransaction", "{\"ProfileID\":\"Nobody\",\"TransactionAmount\":1}")]
        [InlineData("POST", "SmartCashless/Period?ProfileIdOrName=Nobody", "")]
        [InlineData("DELETE", "SmartCashless/DeleteProfile?ProfileIdOrName=Nobody", null)]
        public void An_unknown_profile_answers_404(string method, string route, string body)
        {
            var (status, answer) = _xd.Send(new HttpMethod(method), route, body);

            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal("Profile not found", (string)answer["Message"]);
        }
    }
}
