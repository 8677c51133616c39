/*
 * Serves payment modes as SmartResponse results. Reads map entries of the in-memory list
 * GlobalVars.GlobalListPaymentMode to Core.Models.Payment through the mapping profile held by
 * SmartApp. Writes pass a mapped PaymentModeBE to DataOperationsManager with a PaymentModeProvider
 * on a cloned database context. Records are keyed by an integer, matched between Id on the cached
 * entry and PaymentID on the model. Each method catches exceptions and returns a failed response
 * instead of throwing.
 */
using AutoMapper;
using VelvaTo.Core.Models;
using VelvaTo.Core.Models.Requests;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Repositories.Sage;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using XDPeople.Data;
using XDPeople.Data.Providers;
using XDPeople.Entities;
using XDPeople.Framework;
using XDPeople.Utils;


namespace VelvaTo.XD.Controllers.Sage
{
	public class PaymentController
    {
        /// <summary>
        /// Cloned once per controller instance and shared by every provider this class creates.
        /// </summary>
        private readonly DbUniversal _DbContext;

        private ISmartApp SmartApp;
        private static string Entity => typeof(Core.Models.Payment).Name;

        public PaymentController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList()
        {
            try
            {
                // The whole cached list is mapped with no filter, unlike items, which drop GroupId
                // 0 and accept filters.
                var paymentList = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<IEnumerable<Core.Models.Payment>>(GlobalVars.GlobalListPaymentMode);
                return new SmartResponse { Status = HttpStatusCode.OK, Data = paymentList };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Get(int id)
        {
            try
            {
                // The list is scanned twice, once to test and once to fetch, so a missing id
                // returns NotFound before any mapping.
                if (!GlobalVars.GlobalListPaymentMode.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                var payment = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<Core.Models.Payment>(GlobalVars.GlobalListPaymentMode.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = payment
                };
            }
            catch (Exception ex)
            {
                // Logs the first inner exception's message and the stack trace; the response
                // carries only ex.Message.
                var msg = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : String.Empty)}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(msg);
                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }

        public SmartResponse Post(Core.Models.Payment obj)
        {
            try
            {
                // Mapping runs before the duplicate check, so a mapping exception is reported as
                // PostFailed even when the id already exists.
                var payment = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<PaymentModeBE>(obj);

                if (GlobalVars.GlobalListPaymentMode.Any(a => a.Id == obj.PaymentID))
                {
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");
                }

                // The flag is true here and false in Patch; otherwise the two save calls match.
                var success = DataOperationsManager.Save(new PaymentModeProvider(_DbContext), payment, true);
                if (!success)
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                // The response echoes the caller's object rather than reading the saved record
                // back.
                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                var msg = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : String.Empty)}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(msg);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Patch(Core.Models.Payment obj)
        {
            try
            {
                var payment = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<PaymentModeBE>(obj);

                if (!GlobalVars.GlobalListPaymentMode.Any(a => a.Id == obj.PaymentID))
                {
                    // The not-found response reports the mapped payment.Id, not the obj.PaymentID
                    // that was searched for.
                    return new SmartResponse().NotFound(Entity, payment.Id.ToString());
                }

                // The whole mapped object is passed, whichever fields the caller set; there is no
                // blank-field skip like the Description check in the item Patch.
                var success = DataOperationsManager.Save(new PaymentModeProvider(_DbContext), payment, false);
                if (!success)
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PatchFailed(Entity, obj.PaymentID.ToString(), ex.Message);
            }
        }

        public SmartResponse Delete(int id)
        {
            try
            {
                if (!GlobalVars.GlobalListPaymentMode.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                // The cached entry, not a freshly read record, is what DataOperationsManager
                // receives.
                var entity = GlobalVars.GlobalListPaymentMode.FirstOrDefault(fod => fod.Id == id);
                var result = DataOperationsManager.Delete(new PaymentModeProvider(_DbContext), entity);

                if (!result)
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(Entity, id.ToString(), ex.Message);
            }
        }
    }
}
