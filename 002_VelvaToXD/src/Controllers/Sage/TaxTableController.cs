/*
 * Provides create, read, update and delete operations for tax table entries, converting between
 * the VelvaTo.Core TaxTable model and XConfigTaxesBE. Each call uses an AutoMapper mapper created
 * from the repository mapping profile held by SmartApp. Lookups and existence checks use the
 * in-memory GlobalVars.GlobalListTaxes, matched on Id. Post, Patch and Delete persist through
 * DataOperationsManager with a TaxProvider over this instance's database context. Every outcome,
 * including caught exceptions, is returned as a SmartResponse.
 */
using AutoMapper;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using XDPeople.Data;
using XDPeople.Data.Common;
using XDPeople.Entities;
using XDPeople.Framework;
using XDPeople.Utils;

namespace VelvaTo.XD.Controllers.Sage
{
    public class TaxTableController
    {
        private ISmartApp SmartApp;
        private readonly DbUniversal _DbContext;

        public TaxTableController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
            // The database context is a clone of Db.CurrentDatabase, taken once per controller and
            // shared by every TaxProvider this instance creates.
            _DbContext = XDPeople.Data.Db.CurrentDatabase.Clone();
        }

        /// <summary>
        /// Evaluates to "TaxTable", the label placed in failure and not-found responses.
        /// </summary>
        private static string Entity { get => typeof(VelvaTo.Core.Models.TaxTable).Name; }


        public SmartResponse GetList()
        {
            try
            {
                var mapper = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                // The whole cached tax list is mapped as it stands, with no filtering and no
                // database read.
                var taxesBE = GlobalVars.GlobalListTaxes;

                var list = mapper.Map<IEnumerable<VelvaTo.Core.Models.TaxTable>>(taxesBE);

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = list };
            }
            catch (Exception ex) { return new SmartResponse().GetFailed(Entity, ex.Message); }
        }

        public SmartResponse Get(int id)
        {
            try
            {
                // Returns NotFound with the id as text when no cached entry has that Id, so
                // FirstOrDefault below always finds a match.
                if (!GlobalVars.GlobalListTaxes.Any(a => a.Id == id))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                var mapper = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();
                var obj = mapper.Map<VelvaTo.Core.Models.TaxTable>(GlobalVars.GlobalListTaxes.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                // The log gets the message, the inner exception message or an empty string, and
                // the stack trace, while the caller receives only ex.Message.
                var message = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(message);

                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }

        public SmartResponse Post(VelvaTo.Core.Models.TaxTable obj)
        {
            try
            {
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                // Mapping runs before the duplicate check, so a mapping exception is also reported
                // as PostFailed.
                var objBE = mapper.Map<XConfigTaxesBE>(obj);

                // TaxSequenceID is compared with the cached Id directly, with no conversion step;
                // any match rejects the insert as already existing.
                if (XDPeople.Utils.GlobalVars.GlobalListTaxes.Any(a => a.Id == obj.TaxSequenceID))
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");

                // A true flag selects the insert form of Save, and Patch passes false; a false
                // result is reported as PostFailed with an empty detail.
                if (!DataOperationsManager.Save(new TaxProvider(_DbContext), objBE, true))
                    return new SmartResponse().PostFailed(Entity, "");

                // Data echoes the submitted model, not a copy reloaded from the database.
                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                var message = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(message);

                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }


        public SmartResponse Patch(VelvaTo.Core.Models.TaxTable obj)
        {
            try
            {
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();
                var objBE = mapper.Map<XConfigTaxesBE>(obj);

                // The entry must already be cached for an update to proceed; the not-found detail
                // takes the Id of the mapped entity.
                if (!XDPeople.Utils.GlobalVars.GlobalListTaxes.Any(a => a.Id == obj.TaxSequenceID))
                    return new SmartResponse().NotFound(Entity, objBE.Id.ToString());

                if (!DataOperationsManager.Save(new TaxProvider(_DbContext), objBE, false))
                    return new SmartResponse().PostFailed(Entity, "");

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                // This catch reports the failure without logging it, unlike Get and Post.
                return new SmartResponse().PatchFailed(Entity, obj.TaxSequenceID.ToString(), ex.Message);
            }
        }

        public SmartResponse Delete(int id)
        {
            try
            {
                if (!GlobalVars.GlobalListTaxes.Any(a => a.Id == id))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                // The cached XConfigTaxesBE instance is passed directly to Delete.
                var objBE = GlobalVars.GlobalListTaxes.FirstOrDefault(fod => fod.Id == id);
                if (!DataOperationsManager.Delete(new TaxProvider(_DbContext), objBE))
                    return new SmartResponse().PostFailed(Entity, "");

                // A successful delete returns OK with no Data.
                return new SmartResponse() { Status = HttpStatusCode.OK };
            }
            catch (Exception ex) { return new SmartResponse().DeleteFailed(Entity, id.ToString(), ex.Message); }
        }
    }
}
