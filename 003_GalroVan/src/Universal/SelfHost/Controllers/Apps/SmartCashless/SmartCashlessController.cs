/*
 * Exposes HTTP endpoints that list, save and delete payment provider profiles, run a card-reader
 * transaction on a profile, and start or stop a period. Each endpoint validates its input, then
 * goes through a protected virtual method that hands the work to a ProviderHelper, so a subclass
 * can replace any single step. Profiles are reread through ReadProfiles on every lookup, and
 * nothing is cached between calls. The only instance state is the helper set by a constructor.
 * Validation and lookup failures map to 400 or 404, and exceptions are caught and answered with
 * 500.
 */
using SmartDigit.SmartCashless.Sage.Enums;
using SmartDigit.SmartCashless.Sage.Helpers;
using SmartDigit.SmartCashless.Sage.Interfaces;
using SmartDigit.SmartCashless.Sage.Localization;
using SmartDigit.SmartCashless.Sage.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using GalroVan.Universal.SelfHost.Models;
using VelvaTo.Core.Interfaces;
using Newtonsoft.Json.Linq;
using SmartDigit.SmartCashless.Sage;
using VelvaTo.Core;

namespace GalroVan.Universal.SelfHost.Controllers.Apps.SmartCashless
{
    /// <summary>
    /// Web API controller whose routes all sit under the SmartCashless prefix.
    /// </summary>
    public class SmartCashlessController : ApiController
    {
        #region Private members

        /// <summary>
        /// GalroVan-SmartCashless Provider Helper
        /// </summary>
        private readonly ProviderHelper _helper;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SmartCashlessController()
        {
            // The parameterless constructor builds its helper from the shared application object.
            _helper = new ProviderHelper(Shared.SmartApp);
        }

        public SmartCashlessController(ISmartApp smartApp)
        {
            // Builds the helper from the supplied application object instead of the shared one.
            _helper = new ProviderHelper(smartApp);
        }

        #endregion

        #region Protected

        protected SmartCashlessController(ProviderHelper helper)
        {
            // Takes an already built helper as is, so a subclass controls which helper the read
            // and execute steps use.
            _helper = helper;
        }

        /// <summary>
        /// بارگذاری مشخصات پرداخت
        /// </summary>
        protected virtual ProfileContainer ReadProfiles()
        {
            return _helper.ReadProfilesDataBase(false);
        }

        /// <summary>
        /// Deserialize provider setting
        /// </summary>
        /// <param name="provider">Provider</param>
        /// <param name="json">Provider's settings in JSON format</param>
        /// <returns></returns>
        protected virtual IProviderSettings DeserializeSettings(Enums.Provider provider, string json)
        {
            return ProviderHelper.DeserializeSettings(provider, json);
        }

        /// <summary>
        /// Save provider setting
        /// </summary>
        /// <param name="settings"></param>
        /// <returns>true if saving is successfull</returns>
        protected virtual bool SaveProvider(IProviderSettings settings)
        {
            // Saves under the profile name carried by the settings; SaveProfile has already
            // rejected an empty name before this runs.
            return new ProviderHelper(Shared.SmartApp).SaveProvider(settings, settings.ProfileName, false);
        }

        /// <summary>
        /// Delete a profile
        /// </summary>
        /// <param name="profileIdOrName">ID or profile name of provider</param>
        /// <returns></returns>
        protected virtual bool DeleteProvider(string profileIdOrName)
        {
            // The argument may be either a profile ID or a profile name.
            return new ProviderHelper(Shared.SmartApp).DeleteProvider(profileIdOrName, false);
        }

        /// <summary>
        /// اجرای جداگانه تراکنش کارت‌خوان
        /// </summary>
        /// <param name="cashFlow">تی فرستاده شود به معنی برداشت '-' و در صورت دریافت مبلغ '+' ارسال می‌گردد</param>
        /// <param name="amount">مبلغ برداشت</param>
        /// <param name="profile">مشخصات ارائه دهنده موبایل پرداز</param>
        protected virtual PerformTransactionResult ExecuteTransaction(string cashFlow, double amount,
            IProviderSettings profile, JObject customData, string printer)
        {
            // cashFlow is the one-character string "+" or "-" that PerformTransaction builds from
            // the request enum.
            return _helper.PerformTransaction(cashFlow, amount, profile, customData, printer, string.Empty, false);
        }

        /// <summary>
        /// The task yields a pair: Item1 is the success flag and Item2 is the message, which Period
        /// copies into its response.
        /// </summary>
        protected virtual Task<Tuple<bool, string>> ExecutePeriod (Enums.TpaPeriodState state, string profileIdOrName, string printer)
        {
            return _helper.PerformPeriod(state, profileIdOrName, false, string.Empty, string.Empty, printer);
        }

        #endregion







        #region APIs

        /// <summary>
        /// Returns list of profiles available in GalroVan
        /// </summary>
        /// <param name="Provider">Filter profiles by provider</param>
        /// <returns></returns>
        [HttpGet, Route("SmartCashless/GetProfiles"), ResponseType(typeof(ProfileContainer))]
        public HttpResponseMessage GetProfiles(Enums.Provider Provider = Enums.Provider.None)
        {
            ProfileContainer data = null;
            try
            {
                data = ReadProfiles();
                // A null container skips the filter and is returned as null with 200. With
                // Provider None the predicate is always true and every profile is kept; otherwise
                // only profiles whose ProviderID matches are kept. The result is a new container
                // holding just that list.
                if (data != null)
                    data = new ProfileContainer { Profiles = data.Profiles.FindAll(c => (Provider != Enums.Provider.None ? c.ProviderID == Provider : true)) };
            }
            catch (Exception)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, data);
            }

            return Request.CreateResponse(HttpStatusCode.OK, data);
        }

        /// <summary>
        /// Save or update a profile
        /// </summary>
        /// <param name="Provider"></param>
        /// <param name="Body"></param>
        [HttpPost, Route("SmartCashless/SaveProfile"), ResponseType(typeof(IProviderSettings))]
        public HttpResponseMessage SaveProfile(Enums.Provider Provider, [FromBody] JObject Body)
        {
            // Settings are deserialized per provider type, so a provider must be named before the
            // body can be read.
            if (Provider == Enums.Provider.None)
                return Request.CreateResponse(HttpStatusCode.BadRequest, Global.NoProviderSpecified);

            if (Body == null)
                return Request.CreateResponse(HttpStatusCode.BadRequest, Global.ProviderSettingsMissing);

            try
            {
                // The JObject is turned back into a JSON string, and the provider-specific
                // deserializer reads that string.
                var settings = DeserializeSettings(Provider, Body.ToString());
                // A null result means the JSON could not be shaped into that provider's settings
                // type.
                if (settings == null)
                    return Request.CreateResponse(HttpStatusCode.BadRequest, Global.InvalidJsonStructure);

                // The profile name is the key the settings are saved under, so an empty name
                // cannot be stored.
                if (string.IsNullOrEmpty(settings.ProfileName))
                    return Request.CreateResponse(HttpStatusCode.BadRequest, Global.ProfileNameNotSpecified);

                if (SaveProvider(settings) == false)
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, Global.ProfileSaveFailed);

                // Echoes back the deserialized settings as they were saved.
                return Request.CreateResponse(HttpStatusCode.OK, settings);
            }
            catch (Exception ex)
            {
                // Any exception from deserializing or saving is reported with its message as a
                // 500.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Delete an existing profile
        /// </summary>
        /// <param name="ProfileIdOrName"></param>
        [HttpDelete, Route("SmartCashless/DeleteProfile")]
        public HttpResponseMessage DeleteProfile(string ProfileIdOrName)
        {
            // Whitespace-only names are rejected here, although the lookup below would compare
            // them literally.
            if (string.IsNullOrWhiteSpace(ProfileIdOrName))
                return Request.CreateResponse(HttpStatusCode.BadRequest, Global.ProfileNameNotSpecified);

            try
            {
                // Checks existence first, so a missing profile returns 404 and does not reach
                // DeleteProvider, where it would show up as a 500.
                if (GetProfileByIdOrName(ProfileIdOrName) == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new PerformTransactionResult { Success = false, Message = Global.ProfileNotFound });

                if (DeleteProvider(ProfileIdOrName) == false)
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, Global.DeleteProfileFailed);

                // The success message is built by concatenation, for example ProfileDeleteSuccess
                // + "Main" + Deleted.
                return Request.CreateResponse(HttpStatusCode.OK, Global.ProfileDeleteSuccess + ProfileIdOrName + Global.Deleted);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Execute a transaction
        /// </summary>
        /// <param name="request"></param>
        [HttpPost, Route("SmartCashless/PerformTransaction"), ResponseType(typeof(PerformTransactionResult))]
        public HttpResponseMessage PerformTransaction([FromBody] PerformTransactionRequest request)
        {
            PerformTransactionResult result = null;
            ProfileContainer data = null;
            try
            {
                // A profile matches when either its ID or its name equals request.ProfileID, and
                // Find returns the first match in list order. A null request body throws here and
                // lands in the catch as a 500.
                var settings = ReadProfiles()?.Profiles.Find(c => (c.ID == request.ProfileID) || (c.ProfileName == request.ProfileID));
                if (settings == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new PerformTransactionResult { Success = false, Message = Global.ProfileNotFound });

                // The enum members are backed by the characters '+' and '-', so casting to char
                // and calling ToString turns Minus into "-" and Plus into "+".
                result = ExecuteTransaction(((char)request.CashFlow).ToString(), request.TransactionAmount, settings, request.CustomData, request.Printer);
            }
            catch (Exception)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, data);
            }

            // The transaction result is returned with 200 even when it reports failure; only
            // exceptions produce a 500.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Start or Stop a Period
        /// </summary>
        /// <param name="ProfileIdOrName">ID or Name of the profile</param>
        /// <param name="TpaPeriodState"></param>
        /// <param name="Printer">Printer IP or name</param>
        /// <returns></returns>
        [HttpPost, Route("SmartCashless/Period"), ResponseType(typeof(PerformTransactionResult))]
        public HttpResponseMessage Period(string ProfileIdOrName, Enums.TpaPeriodState TpaPeriodState = Enums.TpaPeriodState.Start, string Printer = "")
        {
            PerformTransactionResult resultObj = null;
            ProfileContainer container = null;

            try
            {
                // Same ID-or-name lookup as DeleteProfile. Its only purpose is to return 404
                // before the period operation is started.
                if (GetProfileByIdOrName(ProfileIdOrName) == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new PerformTransactionResult { Success = false, Message = Global.ProfileNotFound });

                var task = ExecutePeriod(TpaPeriodState, ProfileIdOrName, Printer);
                // Blocks the request thread until the period operation completes. If the task
                // faults, Wait throws an AggregateException, which the catch below turns into a
                // 500.
                task.Wait();
                var result = task.Result;
                // The helper's tuple is reshaped into the same result type that transactions use.
                resultObj = new PerformTransactionResult { Success = result.Item1, Message = result.Item2 };
            }
            catch (Exception)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, container);
            }
            // As with transactions, a failed period still returns 200 with Success set to false.
            return Request.CreateResponse(HttpStatusCode.OK, resultObj);
        }

        #endregion







        #region Helper methods (not apis)

        /// <summary>
        /// Rereads all profiles on each call. It returns null when there is no container or no
        /// profile whose ID or name equals the argument.
        /// </summary>
        private IProviderSettings GetProfileByIdOrName(string ProfileIdOrName)
        {
            var data = ReadProfiles();
            if (data == null)
                return null;

            // Comparison is ordinal and case-sensitive, so "main" does not match a profile named
            // "Main".
            return data.Profiles.Find(c => (c.ID == ProfileIdOrName) || (c.ProfileName == ProfileIdOrName));
        }

        #endregion
    }
}
