/*
 * Serves salesmen as SmartResponse results, backed by employee records. Reads map entries of
 * GlobalVars.GlobalListEmployee to Core.Models.Salesman. Writes map the model to a UserBE and save
 * or delete it through DataOperationsManager with a UserProvider on a cloned database context.
 * Records are matched by comparing Id on the cached entry with SalesmanID on the model, or with
 * the double id passed to Get and Delete. Each method catches exceptions and returns a failed
 * response rather than throwing.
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
	public class SalesmanController
    {
        /// <summary>
        /// Cloned once in the constructor; each UserProvider this class builds uses it.
        /// </summary>
        private readonly DbUniversal _DbContext;

        private ISmartApp SmartApp;
        private static string Entity => typeof(Core.Models.Salesman).Name;

        public SalesmanController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList()
        {
            try
            {
                // Every cached employee is mapped; no entry is filtered out before mapping.
                var salesmanList = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<IEnumerable<Core.Models.Salesman>>(GlobalVars.GlobalListEmployee);
                return new SmartResponse { Status = HttpStatusCode.OK, Data = salesmanList };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(Entity, ex.Message);
            }
        }

        /// <summary>
        /// The id is a double compared with == against each Id, so it must match exactly: 7 finds
        /// an entry with Id 7, while 7.0000001 does not.
        /// </summary>
        public SmartResponse Get(double id)
        {
            try
            {
                if (!GlobalVars.GlobalListEmployee.Any(a => a.Id == id))
                {
                    // id.ToString() follows the current culture, so a fractional id may print with
                    // a comma in the message.
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                var salesman = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<Core.Models.Salesman>(GlobalVars.GlobalListEmployee.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = salesman
                };
            }
            catch (Exception ex)
            {
                // Only the first inner exception's message and the stack trace go to the log; the
                // caller sees ex.Message.
                var msg = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : String.Empty)}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(msg);
                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }

        public SmartResponse Post(Core.Models.Salesman obj)
        {
            try
            {
                // Mapping to UserBE happens before the duplicate check, so a mapping exception
                // surfaces as PostFailed even for an existing id.
                var salesman = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<UserBE>(obj);

                if (GlobalVars.GlobalListEmployee.Any(a => a.Id == obj.SalesmanID))
                {
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");
                }

                // Passing true here and false in Patch is the only difference between the two save
                // calls.
                var success = DataOperationsManager.Save(new UserProvider(_DbContext), salesman, true);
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
                var msg = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : String.Empty)}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(msg);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Patch(Core.Models.Salesman obj)
        {
            try
            {
                var salesman = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<UserBE>(obj);

                // Existence is tested on obj.SalesmanID, but the not-found message reports the
                // mapped salesman.Id.
                if (!GlobalVars.GlobalListEmployee.Any(a => a.Id == obj.SalesmanID))
                {
                    return new SmartResponse().NotFound(Entity, salesman.Id.ToString());
                }

                // The full mapped UserBE is saved regardless of which fields the caller filled in.
                var success = DataOperationsManager.Save(new UserProvider(_DbContext), salesman, false);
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
                return new SmartResponse().PatchFailed(Entity, obj.SalesmanID.ToString(), ex.Message);
            }
        }

        public SmartResponse Delete(double id)
        {
            try
            {
                if (!GlobalVars.GlobalListEmployee.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                // The entity handed to Delete comes from the cache, found by the same double
                // comparison as in Get.
                var entity = GlobalVars.GlobalListEmployee.FirstOrDefault(fod => fod.Id == id);
                var result = DataOperationsManager.Delete(new UserProvider(_DbContext), entity);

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
