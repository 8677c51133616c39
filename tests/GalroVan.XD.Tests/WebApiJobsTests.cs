/*
 * Exercises the XD connector's HTTP routes and the controllers behind them on one shared app
 * fixture. Tests set up data either through the Sage controllers (Create, PostDocument, the
 * customer and supplier helpers) or over HTTP. They then check the status and parsed JSON body
 * that _xd.Get and _xd.Send return, and sometimes read tables back with _xd.Execute or a document
 * provider. Since every test in the XdApp collection shares one database, most tests delete what
 * they made in a finally block, so later counts and Changes results are not thrown off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Models;
using XDPeople.Data;
using XDPeople.Data.Document;
using CashierAccountSession = XDPeople.Entities.CashierAccountSession;
using DocumentIdentifier = XDPeople.Entities.DocumentIdentifier;
using ItemTransactionDocument = XDPeople.Entities.ItemTransactionDocument;
using Unity;
using Xunit;

namespace GalroVan.XD.Tests
{
    /// <summary>The XD connector's Web API jobs, called over HTTP with the API key, on the XD stand-in and MariaDB.</summary>
    [Collection(nameof(XdApp))]
    public class WebApiJobsTests
    {
        /// <summary>
        /// One fixture instance is injected into every test of the collection, so rows written by
        /// one test stay visible to the next unless deleted.
        /// </summary>
        private readonly XdApp _xd;

        public WebApiJobsTests(XdApp xd)
        {
            _xd = xd;
        }

        /// <summary>
        /// Shortcut to the connector's own controllers, used to make and remove records without
        /// going through HTTP.
        /// </summary>
        private VelvaTo.XD.Interfaces.ISageControllers Sage => _xd.App.SageControllers;

        [Fact]
        public void The_container_the_start_fills_resolves_the_app_to_the_running_one()
        {
            // Starting the app must register it in the Unity container, so code resolving
            // ISmartApp gets this very instance and not a new one.
            Assert.Same(_xd.App, VelvaTo.XD.Controllers.UnityController.Container.Resolve<VelvaTo.XD.Interfaces.ISmartApp>());
        }

        [Fact]
        public void Login_answers_503_without_JWT_settings_and_the_user_check_behind_it_knows_users_and_passwords()
        {
            // Even valid credentials answer 503 because the fixture has no JWT settings; the
            // password check is therefore tested directly below.
            var (status, body) = _xd.Send(HttpMethod.Post, "auth/login", new { Username = "Admin", Password = "secret" });

            Assert.Equal(HttpStatusCode.ServiceUnavailable, status);
            Assert.Contains("JWT", (string)body);
            // Three cases: right password, wrong password for a known user, and an unknown user.
            Assert.True(Sage.User.VerifyUserPassword("Admin", "secret"));
            Assert.False(Sage.User.VerifyUserPassword("Admin", "wrong"));
            Assert.False(Sage.User.VerifyUserPassword("Nobody", "secret"));
        }

        /// <summary>A record of the route's entity, made through the connector's own controllers; its id.</summary>
        private string Create(string route)
        {
            // Each route gets a record made the way that entity allows, and the id returned is the
            // path segment the route expects; an unlisted route throws, so every new InlineData
            // route needs a case here.
            switch (route)
            {
                // Customer ids are assigned on save, so the id is read back from the response Data
                // instead of being fixed.
                case "v2/Customer/": return ((Customer)Sage.Customer.Post(new Customer { OrganizationName = "Cliente" }).Data).CustomerID.ToString();
                case "v2/Supplier/": Sage.Supplier.Post(new Supplier { SupplierID = 500, OrganizationName = "Fornecedor" }); return "500";
                case "v2/Item/": Sage.Item.Post(new Item { ItemID = "ART1", Description = "Artigo", FamilyID = 1 }); return "ART1";
                case "v1/Family/": Sage.Family.Post(new Family { FamilyID = 70, Description = "Família" }); return "70";
                case "v1/Currency/": Sage.Currency.Post(new Currency { CurrencyID = "USD", Description = "Dólar" }); return "USD";
                case "v1/Payment/": Sage.Payment.Post(new Payment { PaymentID = 50, Description = "30 dias", IncrementDays = 30 }); return "50";
                case "v1/Salesman/": Sage.Salesman.Post(new Salesman { SalesmanID = 90, Name = "Vendedor" }); return "90";
                case "v1/Zone/": Sage.Zone.Post(new Zone { ZoneID = 40, ZoneKey = "40", Description = "Açores" }); return "40";
                // Country is created through its HTTP route, and the POST must answer OK before
                // its id is used.
                case "v2/Country/": Assert.Equal(HttpStatusCode.OK, _xd.Send(HttpMethod.Post, "v2/Country", new Country { CountryID = "ES", Description = "Espanha" }).Status); return "ES";
                default: throw new ArgumentOutOfRangeException(nameof(route));
            }
        }

        [Theory]
        [InlineData("v2/Customer/")]
        [InlineData("v2/Supplier/")]
        [InlineData("v2/Item/")]
        [InlineData("v1/Family/")]
        [InlineData("v1/Currency/")]
        [InlineData("v1/Payment/")]
        [InlineData("v1/Salesman/")]
        [InlineData("v1/Zone/")]
        [InlineData("v2/Country/")]
        public void Delete_removes_the_record_from_the_ERP_and_answers_404_for_an_unknown_id(string route)
        {
            var id = Create(route);

            // The first delete must succeed; repeating it on the same id proves the record is
            // gone, answering 404 with code not_found.
            Assert.Equal(HttpStatusCode.OK, _xd.Send(HttpMethod.Delete, route + id).Status);
            var (status, body) = _xd.Send(HttpMethod.Delete, route + id);
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal("not_found", (string)body["code"]);
        }

        [Theory]
        [InlineData("v2/Item/", "Description", "Artigo")]
        [InlineData("v2/Country/", "Description", "Espanha")]
        public void Get_answers_the_record_the_ERP_holds_and_404_for_an_unknown_id(string route, string field, string expected)
        {
            // The delete in finally runs even when an assertion fails, so the fixed-id record does
            // not linger for later tests.
            var id = Create(route);
            try
            {
                Assert.Equal(expected, (string)_xd.Get(route + id).Body[field]);
                // UNKNOWN is an id no Create case makes.
                Assert.Equal(HttpStatusCode.NotFound, _xd.Get(route + "UNKNOWN").Status);
            }
            finally
            {
                _xd.Send(HttpMethod.Delete, route + id);
            }
        }

        [Fact]
        public void List_routes_answer_the_countries_the_product_categories_and_the_localities()
        {
            Create("v2/Country/");
            // All localities are replaced with two known rows, so the count of 2 below holds
            // whatever earlier tests left.
            _xd.Execute("DELETE FROM LocalityCodes; INSERT INTO LocalityCodes VALUES (1, 'PT', 'Lisboa', '2024-05-01'), (2, 'PT', 'Porto', '2020-01-01');");
            try
            {
                // The country list must include the ES record just created.
                Assert.Contains("ES", _xd.Get("v2/Country").Body.Select(c => (string)c["CountryID"]));
                // Both names and their order are checked.
                Assert.Equal(new[] { "Articles", "Services" }, _xd.Get("ProductCategory").Body.Select(c => (string)c["Name"]));
                // Without LocalityID every locality comes back; with it, that one.
                Assert.Equal(2, _xd.Get("LocalityCode").Body.Count());
                // Filtering by LocalityID=2 must yield exactly one row, the Porto one.
                Assert.Equal("Porto", (string)_xd.Get("LocalityCode?LocalityID=2").Body.Single()["LocalityName"]);
            }
            finally
            {
                // Only the country is removed; the locality rows stay until the next test replaces
                // them.
                _xd.Send(HttpMethod.Delete, "v2/Country/ES");
            }
        }

        [Theory]
        [InlineData("Localities")]
        [InlineData("Provinces")]
        public void Changes_answers_the_records_changed_since_the_date(string entityType)
        {
            // Lisboa rows are dated 2024-05-01 and Porto rows 2020-01-01 in both tables, so a
            // SinceDate of 2024-01-01 leaves only Lisboa whichever entity type is asked for.
            _xd.Execute(@"DELETE FROM LocalityCodes; INSERT INTO LocalityCodes VALUES (1, 'PT', 'Lisboa', '2024-05-01'), (2, 'PT', 'Porto', '2020-01-01');
                DELETE FROM ProvinceCodes; INSERT INTO ProvinceCodes VALUES ('11', 'PT', 'Lisboa', '2024-05-01'), ('13', 'PT', 'Porto', '2020-01-01');");

            var (status, body) = _xd.Get($"Changes?EntityType={entityType}&SinceDate=2024-01-01");

            Assert.Equal(HttpStatusCode.OK, status);
            // The name field differs by entity: LocalityName for Localities, ProvinceName for
            // Provinces.
            Assert.Equal("Lisboa", (string)body.Single()[entityType == "Localities" ? "LocalityName" : "ProvinceName"]);
        }

        /// <summary>
        /// SinceDate carries seven fractional digits so sub-second precision reaches the route; the
        /// customer test below depends on a cut-off only 20 ms from the records around it.
        /// </summary>
        private (HttpStatusCode Status, JToken Body) Changes(string entityType, DateTime since)
            => _xd.Get($"Changes?EntityType={entityType}&SinceDate={since:yyyy-MM-ddTHH:mm:ss.fffffff}");

        [Fact]
        public void Changes_of_customers_answers_only_the_one_changed_since_the_date()
        {
            var first = (Customer)Sage.Customer.Post(new Customer { OrganizationName = "Primeiro" }).Data;
            var second = (Customer)Sage.Customer.Post(new Customer { OrganizationName = "Segundo" }).Data;
            // The sleeps put both creations before since and the patch after it, so only the
            // patched customer counts as changed.
            Thread.Sleep(20);
            var since = DateTime.Now;
            Thread.Sleep(20);
            try
            {
                second.OrganizationName = "Segundo, alterado";
                Assert.Equal(HttpStatusCode.OK, Sage.Customer.Patch(second).Status);

                var (status, body) = Changes("Customers", since);

                Assert.Equal(HttpStatusCode.OK, status);
                // The JSON id is read as double to compare with CustomerID; the whole sequence
                // must be that single tuple, so the unchanged first customer must not appear.
                Assert.Equal(new[] { (second.CustomerID, "Segundo, alterado") }, body.Select(c => ((double)c["CustomerID"], (string)c["OrganizationName"])));
            }
            finally
            {
                // Both customers are deleted even if an assertion fails.
                Sage.Customer.Delete(first.CustomerID);
                Sage.Customer.Delete(second.CustomerID);
            }
        }

        [Theory]
        [InlineData("Suppliers", "v2/Supplier/", "SupplierID")]
        [InlineData("Items", "v2/Item/", "ItemID")]
        [InlineData("ItemPrices", "v2/Item/", "ItemID")]
        [InlineData("Families", "v1/Family/", "FamilyID")]
        [InlineData("Currencies", "v1/Currency/", "CurrencyID")]
        [InlineData("Countries", "v2/Country/", "CountryID")]
        public void Changes_answers_the_record_made_since_the_date_in_its_API_model(string entityType, string route, string idField)
        {
            // since is taken before the record exists, so its creation falls after the cut-off.
            var since = DateTime.Now;
            var id = Create(route);
            try
            {
                var (status, body) = Changes(entityType, since);

                Assert.Equal(HttpStatusCode.OK, status);
                // Distinct collapses repeated rows carrying the same id, so the check still
                // demands that the new record is the only one answered.
                Assert.Equal(new[] { id }, body.Select(r => (string)r[idField]).Distinct());
            }
            finally
            {
                _xd.Send(HttpMethod.Delete, route + id);
            }
        }

        [Fact]
        public void Changes_answers_an_empty_list_when_nothing_changed_since_the_date()
        {
            // The test depends on no warehouse having changed since 2024-01-01 in the fixture
            // database; an empty JSON array, not an error, is expected.
            var (status, body) = Changes("Warehouses", new DateTime(2024, 1, 1));

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Empty(body);
        }

        /// <summary>A sales invoice (FT) or a stock document (GT) of two lines' worth, saved through the connector; its number.</summary>
        private int PostDocument(string doc)
        {
            // The DOC1 item is made once and found in the GlobalListItemBE list on later calls; a
            // fresh customer is made on every call and is not deleted.
            if (!XDPeople.Utils.GlobalVars.GlobalListItemBE.Any(i => i.KeyId == "DOC1"))
                Sage.Item.Post(new Item { ItemID = "DOC1", Description = "Artigo" });
            var party = ((Customer)Sage.Customer.Post(new Customer { OrganizationName = "Cliente", City = "Lisboa", AddressLine1 = "Rua 1" }).Data).CustomerID.ToString();
            // One detail line of 2 units at 10 each.
            var details = new List<ItemTransactionDetail> { new ItemTransactionDetail { ItemID = "DOC1", Quantity = 2, UnitPrice = 10 } };
            // FT goes through PostItemTransaction and any other document through
            // PostStockTransaction, both with the same true flag.
            var response = doc == "FT"
                ? Sage.ItemTransaction.PostItemTransaction(new ItemTransaction { TransDocument = doc, TransSerial = "1", PartyID = party, Details = details }, true)
                : Sage.ItemTransaction.PostStockTransaction(new StockTransaction { TransDocument = doc, TransSerial = "1", PartyID = party, Details = details }, true);
            Assert.Equal(HttpStatusCode.OK, response.Status);
            // The saved document's number is what callers put in routes and Stored lookups.
            return (int)((TransactionBase)response.Data).TransDocNumber;
        }

        /// <summary>
        /// Reads the document straight from the database, bypassing the connector; the tests pass
        /// type 1 for FT and 2 for GT, always with serial 1.
        /// </summary>
        private static ItemTransactionDocument Stored(int type, int number) => new SalesDocumentProvider(Db.CurrentDatabase).Get<ItemTransactionDocument>(new DocumentIdentifier(type, 1, number));

        [Theory]
        [InlineData("v3/ItemTransaction/Sales/FT/1/{0}/false", "FT")]
        [InlineData("v3/StockTransaction/Stock/GT/1/{0}/true", "GT")]
        public void Transaction_GET_stops_at_the_licence_gate_and_the_read_behind_it_maps_the_saved_document(string route, string doc)
        {
            // The HTTP GET is refused behind the licence gate with code not_licensed inside Data,
            // so the controller's Get is called directly to check the mapping.
            var number = PostDocument(doc);

            var (status, body) = _xd.Get(string.Format(route, number));
            Assert.Equal(HttpStatusCode.ServiceUnavailable, status);
            Assert.Equal("not_licensed", (string)body["Data"]["code"]);

            var read = doc == "FT" ? Sage.ItemTransaction.Get<ItemTransaction>(doc, "1", number) : Sage.ItemTransaction.Get<StockTransaction>(doc, "1", number);
            var document = (TransactionBase)read.Data;
            Assert.Equal(number, document.TransDocNumber);
            // The single line must keep its quantity of 2.
            Assert.Equal(2, document.Details.Single().Quantity);
            if (document is ItemTransaction invoice)
                Assert.Equal(24.6, invoice.TotalAmount, 2);

            // number + 1000 is taken as a number no test reaches, so the read must answer 404.
            var missing = doc == "FT" ? Sage.ItemTransaction.Get<ItemTransaction>(doc, "1", number + 1000) : Sage.ItemTransaction.Get<StockTransaction>(doc, "1", number + 1000);
            Assert.Equal(HttpStatusCode.NotFound, missing.Status);
        }

        [Theory]
        [InlineData(null, "999999990")]
        [InlineData("ES", null)]
        public void A_document_customer_without_e_mail_is_made_rather_than_matched_to_another_one_without_e_mail(string countryId, string taxId)
        {
            // An existing customer with an empty e-mail is the one the helper must not match the
            // new customer to.
            var other = (Customer)Sage.Customer.Post(new Customer { OrganizationName = "Outro", Email = "" }).Data;
            var helper = new VelvaTo.XD.Helpers.CustomerHelper(_xd.App);
            try
            {
                // Each InlineData leaves out a different identifying field: one has no country,
                // the other no tax id.
                var response = helper.GetOrCreateCustomer(new Customer { OrganizationName = "Novo", CountryID = countryId, FederalTaxId = taxId, Email = "" }, false, false, false);

                Assert.Equal(HttpStatusCode.OK, response.Status);
                Assert.Equal("Novo", ((Customer)response.Data).OrganizationName);
            }
            finally
            {
                Sage.Customer.Delete(other.CustomerID);
                // CreatedEntities holds the ids of customers the helper made, so they are removed
                // as well.
                helper.CreatedEntities.ForEach(id => Sage.Customer.Delete(id));
            }
        }

        [Theory]
        [InlineData(777, "f@x.pt", true)]
        [InlineData(778, null, false)]
        public void A_document_supplier_unknown_by_its_id_is_created_only_with_its_mandatory_e_mail(int id, string email, bool created)
        {
            var helper = new VelvaTo.XD.Helpers.SupplierHelper(_xd.App);
            try
            {
                // The supplier's e-mail is the only field that differs between the two cases.
                var supplier = helper.GetOrCreateSupplier(new Supplier { SupplierID = id, OrganizationName = "Fornecedor novo", CountryID = "ES", FederalTaxId = "999999990", Email = email }, false);

                // supplier?. covers the helper returning null when it does not create the
                // supplier; the later Get confirms whether it reached the ERP.
                Assert.Equal(created, supplier?.SupplierID == id);
                Assert.Equal(created, Sage.Supplier.Get(id).Status == HttpStatusCode.OK);
            }
            finally
            {
                helper.CreatedEntities.ForEach(supplierId => Sage.Supplier.Delete(supplierId));
            }
        }

        [Fact]
        public void Print_answers_the_document_as_a_PDF_file()
        {
            var number = PostDocument("FT");

            // The printed invoice is answered as JSON with a file name and the PDF in Base64.
            var (status, body) = _xd.Get($"v2/ItemTransactionPrinter/Print?TransDoc=FT&TransSerial=1&TransDocNumber={number}");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.EndsWith(".pdf", (string)body["PdfFileName"]);
            // Decoded bytes must begin with the %PDF header.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Convert.FromBase64String((string)body["PdfBase64"])));
            // Number 9999 is taken as one no test reaches.
            Assert.Equal(HttpStatusCode.NotFound, _xd.Get("v2/ItemTransactionPrinter/Print?TransDoc=FT&TransSerial=1&TransDocNumber=9999").Status);
        }

        [Fact]
        public void CommunicateTransDocToAT_stores_and_answers_the_code_the_tax_authority_gives()
        {
            var number = PostDocument("GT");

            // A stock document (GT) is the one sent to the tax authority here.
            var (status, body) = _xd.Get($"v1/ItemTransaction/CommunicateTransDocToAT?TransDoc=GT&TransSerial=1&TransDocNumber={number}");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("TransmissionStatusWebserviceSubmitedToAT", (string)body["TransmissionStatus"]);
            // The code in the answer must equal the one saved on the stored document, and must not
            // be empty.
            Assert.Equal((string)body["ATDocCodeId"], Stored(2, number).ATDocCodeId);
            Assert.False(string.IsNullOrEmpty((string)body["ATDocCodeId"]));
        }

        [Theory]
        [InlineData("v1/ItemTransaction/Sales/FT/1/", "FT", 1)]
        [InlineData("v1/StockTransaction/ITM/GT/1/", "GT", 2)]
        public void Delete_voids_the_document_and_answers_404_for_an_unknown_number(string route, string doc, int type)
        {
            var number = PostDocument(doc);

            // Delete voids rather than removes: Stored still finds the document, with IsVoid set.
            Assert.Equal(HttpStatusCode.OK, _xd.Send(HttpMethod.Delete, route + number).Status);
            Assert.True(Stored(type, number).IsVoid);
            Assert.Equal(HttpStatusCode.NotFound, _xd.Send(HttpMethod.Delete, route + "9999").Status);
        }

        [Fact]
        public void CloseSession_closes_the_till_session_and_books_its_balance_out()
        {
            // A session for cashier account 1 starting today is saved first, so it gets the Id the
            // answer must echo.
            var session = new CashierAccountSession { CashierAccountId = 1, SalesmanId = 1, StartDate = DateTime.Today };
            new CashierAccountSessionProvider(Db.CurrentDatabase).Save(session, true);
            // One ledger row of amount 50 dated today; after closing, a row with BalanceType 1 and
            // MovementType 2 must carry that same 50.
            _xd.Execute($"INSERT INTO BusinessAccountLedger VALUES (1, 1, 1, 1, 2, 3, 50, '{DateTime.Today:yyyy-MM-dd}')");
            var request = new { TillID = "1", BusinessDayDate = DateTime.Today.ToString("yyyy-MM-dd") };

            var (status, body) = _xd.Send(HttpMethod.Post, "v1/Till/CloseSession", request);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(session.Id, (int)body["SessionID"]);
            Assert.False((bool)body["IsOpen"]);
            Assert.False((bool)body["AlreadyClosed"]);
            Assert.Equal(50m, Convert.ToDecimal(_xd.Execute("SELECT Amount FROM BusinessAccountLedger WHERE BalanceType = 1 AND MovementType = 2")));
            // Closing the same day again succeeds but reports AlreadyClosed.
            Assert.True((bool)_xd.Send(HttpMethod.Post, "v1/Till/CloseSession", request).Body["AlreadyClosed"]);
        }

        /// <summary>
        /// Each body fails a different check, from malformed JSON through to a till or session that
        /// does not exist.
        /// </summary>
        [Theory]
        [InlineData("{", HttpStatusCode.BadRequest, "invalid_json")]
        [InlineData("{\"TillID\":\"\",\"BusinessDayDate\":\"2024-01-01\"}", HttpStatusCode.BadRequest, "TILL_ID_REQUIRED")]
        [InlineData("{\"TillID\":\"1\",\"BusinessDayDate\":\"01/01/2024\"}", HttpStatusCode.BadRequest, "INVALID_BUSINESS_DAY_DATE")]
        [InlineData("{\"TillID\":\"1\",\"BusinessDayDate\":\"2999-01-01\"}", HttpStatusCode.BadRequest, "BUSINESS_DAY_IN_FUTURE")]
        [InlineData("{\"TillID\":\"1\",\"BusinessDayDate\":\"2024-01-01\",\"SessionID\":0}", HttpStatusCode.BadRequest, "INVALID_SESSION_ID")]
        [InlineData("{\"TillID\":\"A1\",\"BusinessDayDate\":\"2024-01-01\"}", HttpStatusCode.BadRequest, "INVALID_TILL_ID")]
        [InlineData("{\"TillID\":\"99\",\"BusinessDayDate\":\"2024-01-01\"}", HttpStatusCode.NotFound, "TILL_NOT_FOUND")]
        [InlineData("{\"TillID\":\"1\",\"BusinessDayDate\":\"2020-01-01\"}", HttpStatusCode.NotFound, "TILL_SESSION_NOT_FOUND")]
        public void CloseSession_refuses_what_it_cannot_close_with_the_error_code(string body, HttpStatusCode expected, string code)
        {
            var (status, error) = _xd.Send(HttpMethod.Post, "v1/Till/CloseSession", body);

            Assert.Equal(expected, status);
            // The error code is read from Code or from code, since error answers may use either
            // casing.
            Assert.Equal(code, (string)(error["Code"] ?? error["code"]));
        }

        [Fact]
        public void SystemManager_Users_lists_the_ERP_users()
        {
            var (status, body) = _xd.Get("v2/SystemManager/Users");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains(body, u => (int)u["UserID"] == 1 && (string)u["Name"] == "Admin");
        }

        [Fact]
        public void Query_answers_a_SELECT_and_refuses_any_other_statement()
        {
            // A SELECT runs and its rows come back as JSON; row 6 holds the fixture's own project
            // name.
            var (status, body) = _xd.Send(HttpMethod.Post, "v2/Query", new { Query = "SELECT ProjectName FROM UX_SD_Projects WHERE ID = 6" });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(XdApp.AppName, (string)body.Single()["ProjectName"]);

            Assert.Equal(HttpStatusCode.Forbidden, _xd.Send(HttpMethod.Post, "v2/Query", new { Query = "DELETE FROM UX_SD_Projects" }).Status);
            // The row count is still 2, proving the refused DELETE never ran.
            Assert.Equal(2L, Convert.ToInt64(_xd.Execute("SELECT COUNT(*) FROM UX_SD_Projects")));
        }
    }
}
