/*
 * Serves create, read, update and delete requests for currencies and wraps every outcome in a
 * SmartResponse. Reads and existence checks go against
 * XDPeople.Utils.GlobalVars.GlobalCurrencyList. Writes go through DataOperationsManager with a
 * CurrencyProvider built on the controller's own database context. Records are converted between
 * the VelvaTo Currency model and DocumentCurrencyBE by a mapper created from the app's
 * RepositoriesMappingProfile on each call. Every method catches its exceptions and returns a
 * failure response instead of throwing, and Get and Post also log them.
 */
using AutoMapper;
using Newtonsoft.Json.Serialization;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Sage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using XDPeople.Data;
using XDPeople.Entities;
using XDPeople.Framework;
using Currency = VelvaTo.Core.Models.Currency;
using MapperConfiguration = AutoMapper.MapperConfiguration;
using VelvaTo.XD.Interfaces;
using CurrencyProvider = XDPeople.Data.CurrencyProvider;
using GlobalVars = XDPeople.Utils.GlobalVars;

namespace VelvaTo.XD.Controllers.Sage
{
    public class CurrencyController
    {
        /// <summary>
        /// Source of the mapping profile and the logger; set once by the constructor.
        /// </summary>
        private ISmartApp SmartApp;

        /// <summary>
        /// Taken from Db.CurrentDatabase.Clone() when the controller is built, so every
        /// CurrencyProvider this instance creates shares that one context rather than reading
        /// Db.CurrentDatabase at call time.
        /// </summary>
        private readonly DbUniversal _DbContext;
        /// <summary>
        /// Entity name put into every failure and not-found response; it is the simple name of the
        /// VelvaTo Currency model, i.e. "Currency".
        /// </summary>
        static string Entity { get { return typeof(Currency).Name; } }

        public CurrencyController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            this._DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList()
        {
            try
            {
                // Maps the whole cached currency list in one call; an empty list yields an empty
                // sequence and still an OK response.
                IEnumerable<Currency> currenciesSmartEntities =
                    SmartApp
                    .SageControllers
                    .RepositoriesMappingProfile
                    .Configuration
                    .CreateMapper()
                    .Map<IEnumerable<Currency>>(XDPeople.Utils.GlobalVars.GlobalCurrencyList);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = currenciesSmartEntities
                };
            }
            catch (Exception e)
            {
                return new SmartResponse().GetFailed(Entity, e.Message);
            }
        }
        
        public SmartResponse Get(string id)
        {
            Currency currencySmartEntity;

            try
            {
                // Existence is checked first so an unknown id gives a not-found response instead
                // of mapping the null that FirstOrDefault would return; the match is an exact,
                // case-sensitive comparison with KeyId.
                if (!XDPeople.Utils.GlobalVars.GlobalCurrencyList.Any(a => a.KeyId == id))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                currencySmartEntity =
                    SmartApp
                    .SageControllers
                    .RepositoriesMappingProfile
                    .Configuration
                    .CreateMapper()
                    .Map<Currency>(XDPeople.Utils.GlobalVars.GlobalCurrencyList.FirstOrDefault(fod => fod.KeyId == id));

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = currencySmartEntity
                };
            }
            catch (Exception ex)
            {
                // Builds one log line from the message, the first inner exception's message (empty
                // if there is none) and the stack trace; only ex.Message goes back to the caller.
                var message = "Message: " + ex.Message + ". " +
                    "InnerException: " + (ex.InnerException != null 
                        ? ex.InnerException.Message 
                        : string.Empty) + ". " +
                    "StackTrace: " + ex.StackTrace + ".";
                SmartApp.Logger.Error(message);
                return new SmartResponse().GetFailed(
                    Entity,
                    id.ToString(),
                    ex.Message);
            }
        }

        public SmartResponse Post(Currency obj)
        {
            try
            {
                // Mapping runs before the duplicate check, so a model the profile cannot map ends
                // in the catch even when its id already exists.
                var dbCurrency = SmartApp
                    .SageControllers
                    .RepositoriesMappingProfile
                    .Configuration
                    .CreateMapper()
                    .Map<DocumentCurrencyBE>(obj);

                // Duplicates are detected against the cached list by the incoming CurrencyID, not
                // by the mapped record's KeyId.
                if (XDPeople.Utils.GlobalVars.GlobalCurrencyList.Any(a => a.KeyId == obj.CurrencyID))
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity);

                // The third argument is true here and false in Patch, which is the only difference
                // between the two save calls; a false result, rather than an exception, yields
                // PostFailed.
                var saveStatus = DataOperationsManager
                    .Save(new CurrencyProvider(_DbContext), dbCurrency, true);

                if (!saveStatus)
                    return new SmartResponse().PostFailed(Entity);

                // The response echoes the incoming model, not anything read back after the save.
                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception e)
            {
                var message = "Message: " + e.Message + ". " +
                    "InnerException: " + (e.InnerException != null
                        ? e.InnerException.Message
                        : string.Empty) + ". " +
                    "StackTrace: " + e.StackTrace + ".";
                SmartApp.Logger.Error(message);
                return new SmartResponse().PostFailed(Entity, e.Message);
            }
        }

        public SmartResponse Patch(Currency obj)
        {
            try
            {
                var dbCurrency = SmartApp
                    .SageControllers
                    .RepositoriesMappingProfile
                    .Configuration
                    .CreateMapper()
                    .Map<DocumentCurrencyBE>(obj);

                // Unlike Post, an unknown CurrencyID is the error here; the not-found message
                // reports the mapped KeyId.
                if (
                    !XDPeople.Utils.GlobalVars.GlobalCurrencyList.Any(a => a.KeyId == obj.CurrencyID))
                    return new SmartResponse().NotFound(
                        Entity,
                        dbCurrency.KeyId);

                var saveStatus = XDPeople.Framework.DataOperationsManager
                    .Save(
                        new CurrencyProvider(_DbContext),
                        dbCurrency,
                        false);

                if (!saveStatus)
                    return new SmartResponse().PostFailed(
                        Entity);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception e)
            {
                return new SmartResponse().PatchFailed(
                    Entity, 
                    obj.CurrencyID.ToString(), 
                    e.Message);
            }
        }

        public SmartResponse Delete(string id)
        {
            try
            {
                var existingCheck = XDPeople.Utils.GlobalVars.GlobalCurrencyList.Any(a => a.KeyId == id);
                if (!existingCheck)
                    return new SmartResponse().NotFound(Entity, id.ToString());

                // The cached DocumentCurrencyBE instance itself is handed to the delete, so this
                // path does no mapping.
                var dbCurrency = GlobalVars.GlobalCurrencyList.FirstOrDefault(fod => fod.KeyId == id);
                
                var deleteStatus = DataOperationsManager.Delete(new CurrencyProvider(_DbContext), dbCurrency);

                if (!deleteStatus)
                    return new SmartResponse().PostFailed(Entity);

                // A successful delete carries no Data.
                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(
                    Entity,
                    id.ToString(),
                    ex.Message);
            }
        }

        /// <summary>The currencies created or changed since SinceDate (read by ChangesController).</summary>
        public static List<Currency> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            // The filtering and mapping happen in MapChanges; this method only supplies the cached
            // currency list, DtAlt as the timestamp to compare and SinceDate.
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<DocumentCurrencyBE, Currency>(GlobalVars.GlobalCurrencyList, x => x.DtAlt, SinceDate);
        }
    }
}
