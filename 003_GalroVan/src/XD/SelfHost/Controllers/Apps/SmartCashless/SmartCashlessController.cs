/*
 * Exposes HTTP endpoints under the SmartCashless route that list, save and delete cashless payment
 * provider profiles, run a transaction against one profile, and run a period operation on one.
 * Endpoints that act on a single profile read the stored profile container through a virtual hook,
 * find the profile by matching the given value against its ID or its profile name, and then hand
 * the work to ProviderHelper. The virtual hooks and the protected constructor let a subclass
 * replace storage and provider calls without changing request handling. Validation failures return
 * 400, unknown profiles 404, and helper failures or caught exceptions 500.
 */
using Newtonsoft.Json.Linq;
using SmartDigit.SmartCashless.Sage.Helpers;
using SmartDigit.SmartCashless.Sage.Interfaces;
using SmartDigit.SmartCashless.Sage.Localization;
using SmartDigit.SmartCashless.Sage.Models;
using VelvaTo.Core.Interfaces;
using VelvaTo.XD;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using ProviderEnum = SmartDigit.SmartCashless.Sage.Enums.Enums.Provider;
using TpaPeriodState = SmartDigit.SmartCashless.Sage.Enums.Enums.TpaPeriodState;

namespace GalroVan.XD.SelfHost.Controllers.Apps.SmartCashless
{
    public class SmartCashlessController : ApiController
    {
        /// <summary>
        /// Used for profile reads, transactions and periods, while saving and deleting each build a
        /// fresh helper from Shared.SmartApp.
        /// </summary>
        private readonly ProviderHelper _providerHelper;

        /// <summary>
        /// Parameterless constructor that takes the application instance from Shared.SmartApp.
        /// </summary>
        public SmartCashlessController()
        {
            _providerHelper = new ProviderHelper((ISmartApp)Shared.SmartApp);
        }

        public SmartCashlessController(ISmartApp smartApp)
        {
            _providerHelper = new ProviderHelper(smartApp);
        }

        /// <summary>
        /// Lets a subclass supply a ready ProviderHelper, for example one built around test data.
        /// </summary>
        protected SmartCashlessController(ProviderHelper helper)
        {
            _providerHelper = helper;
        }

        /// <summary>
        /// Reads profiles with instant TPA reload turned off and may return null, which callers
        /// treat as no profiles found.
        /// </summary>
        protected virtual ProfileContainer ReadProfiles()
            => _providerHelper.ReadProfilesDataBase(instantTpaReloadIfPossible: false);

        protected virtual IProviderSettings DeserializeSettings(ProviderEnum provider, string json)
            => ProviderHelper.DeserializeSettings(provider, json);

        protected virtual bool SaveProvider(IProviderSettings settings)
            => new ProviderHelper((ISmartApp)Shared.SmartApp).SaveProvider(settings, settings.ProfileName, false);

        protected virtual bool DeleteProvider(string profileIdOrName)
            => new ProviderHelper((ISmartApp)Shared.SmartApp).DeleteProvider(profileIdOrName, false);

        /// <summary>
        /// Returns the first profile whose ID or ProfileName equals the argument, or null when none
        /// matches or nothing was read.
        /// </summary>
        private IProviderSettings GetProfileByIdOrName(string profileIdOrName)
            => ReadProfiles()?.Profiles.Find(x => x.ID == profileIdOrName || x.ProfileName == profileIdOrName);

        [HttpGet]
        [Route("SmartCashless/GetProfiles")]
        [ResponseType(typeof(ProfileContainer))]
        public HttpResponseMessage GetProfiles(ProviderEnum Provider = default(ProviderEnum))
        {
            ProfileContainer profiles = default;
            try
            {
                profiles = ReadProfiles();
                // A Provider left at its default value means no filter, so every stored profile is
                // returned; otherwise only profiles whose ProviderID equals it are kept. When
                // nothing was read, the response is 200 with a null value.
                if (profiles != null)
                    profiles = new ProfileContainer
                    {
                        Profiles = profiles.Profiles.FindAll(x => Provider == default(ProviderEnum) || x.ProviderID == Provider)
                    };
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, profiles);
            }
            return Request.CreateResponse(HttpStatusCode.OK, profiles);
        }

        [HttpPost]
        [Route("SmartCashless/SaveProfile")]
        [ResponseType(typeof(IProviderSettings))]
        public HttpResponseMessage SaveProfile(ProviderEnum Provider, [FromBody] JObject Body)
        {
            // The default enum value stands for no provider, so a request without one is rejected
            // before the body is parsed.
            if (Provider == default(ProviderEnum))
                return Request.CreateResponse(HttpStatusCode.BadRequest, Global.ProviderRequired);
            if (Body == null)
                return Request.CreateResponse(HttpStatusCode.BadRequest, Global.SettingsRequired);
            try
            {
                var json = Body.ToString();
                // The provider decides which concrete settings type the JSON maps to, and null
                // means the JSON did not fit that type.
                var settings = DeserializeSettings(Provider, json);
                if (settings == null)
                    return Request.CreateResponse(HttpStatusCode.BadRequest, Global.SettingsInvalidJSON);
                // The profile name is required because SaveProvider stores the settings under it.
                if (string.IsNullOrEmpty(settings.ProfileName))
                    return Request.CreateResponse(HttpStatusCode.BadRequest, Global.ProfileNameRequired);
                if (!SaveProvider(settings))
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, Global.ProfileSaveFailed);
                return Request.CreateResponse(HttpStatusCode.OK, settings);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [HttpDelete]
        [Route("SmartCashless/DeleteProfile")]
        public HttpResponseMessage DeleteProfile(string ProfileIdOrName)
        {
            if (string.IsNullOrWhiteSpace(ProfileIdOrName))
                return Request.CreateResponse(HttpStatusCode.BadRequest, Global.ProfileNameRequired);
            try
            {
                // Checking that the profile exists first gives an unknown profile a 404 instead of
                // a generic delete failure.
                if (GetProfileByIdOrName(ProfileIdOrName) == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound,
                        new PerformTransactionResult { Success = false, Message = Global.ProfileNotFound });
                if (!DeleteProvider(ProfileIdOrName))
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, Global.ProfileDeleteFailed);
                return Request.CreateResponse(HttpStatusCode.OK, $"Profile '{ProfileIdOrName}' deleted");
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Override point for the provider call; an empty string and false fill the helper's last
        /// two arguments.
        /// </summary>
        protected virtual PerformTransactionResult ExecuteTransaction(string cashFlow, double amount, IProviderSettings profile, JObject customData, string printer)
            => _providerHelper.PerformTransaction(cashFlow, amount, profile, customData, printer, string.Empty, false);

        [HttpPost]
        [Route("SmartCashless/PerformTransaction")]
        [ResponseType(typeof(PerformTransactionResult))]
        public HttpResponseMessage PerformTransaction([FromBody] Models.PerformTransactionRequest request)
        {
            PerformTransactionResult result = default;
            ProfileContainer profiles = default;
            try
            {
                // ProfileID may hold either the profile's ID or its profile name.
                var profile = ReadProfiles()?.Profiles.Find(x => x.ID == request.ProfileID || x.ProfileName == request.ProfileID);
                if (profile == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound, new PerformTransactionResult { Success = false, Message = Global.ProfileNotFound });
                // The cash flow enum values are characters, so Plus becomes "+" and Minus becomes
                // "-" before reaching the helper.
                result = ExecuteTransaction(((char)request.CashFlow).ToString(), request.TransactionAmount, profile, request.CustomData, request.Printer);
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, profiles);
            }
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Override point for the period call; empty strings and false fill the helper arguments
        /// that this endpoint does not expose.
        /// </summary>
        protected virtual Task<Tuple<bool, string>> ExecutePeriod(TpaPeriodState state, string profileIdOrName, string printer)
            => _providerHelper.PerformPeriod(state, profileIdOrName, false, string.Empty, string.Empty, printer);

        [HttpPost]
        [Route("SmartCashless/Period")]
        [ResponseType(typeof(PerformTransactionResult))]
        public HttpResponseMessage Period(string ProfileIdOrName, TpaPeriodState TpaPeriodState = default(TpaPeriodState), string Printer = "")
        {
            PerformTransactionResult result = default;
            ProfileContainer profiles = default;
            try
            {
                if (GetProfileByIdOrName(ProfileIdOrName) == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound,
                        new PerformTransactionResult { Success = false, Message = Global.ProfileNotFound });
                var task = ExecutePeriod(TpaPeriodState, ProfileIdOrName, Printer);
                // Blocks until the period finishes. An exception inside the task surfaces here as
                // an AggregateException and becomes a 500 below.
                task.Wait();
                Tuple<bool, string> periodResult = task.Result;
                // The tuple's flag and text are reshaped into the same result type that the
                // transaction endpoint returns.
                result = new PerformTransactionResult { Success = periodResult.Item1, Message = periodResult.Item2 };
            }
            catch (Exception e)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, profiles);
            }
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }
    }
}
