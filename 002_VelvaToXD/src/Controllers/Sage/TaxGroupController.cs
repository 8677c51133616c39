/*
 * Provides create, read, update and delete operations for tax groups, converting between the
 * VelvaTo.Core TaxGroup model and XConfigTaxGroupBE. Each method builds an AutoMapper mapper from
 * the repository mapping profile that SmartApp supplies. Reads and existence checks use the
 * in-memory GlobalVars.GlobalListTaxesGroups, matched on TaxId. Writes go through
 * DataOperationsManager with a TaxGroupProvider over this instance's database context. Every
 * method catches exceptions and reports each outcome as a SmartResponse rather than throwing.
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
    public class TaxGroupController
    {
        private ISmartApp SmartApp;
        private readonly DbUniversal _DbContext;

        public TaxGroupController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
            // Each controller instance keeps its own clone of Db.CurrentDatabase, and every
            // provider built in Post, Patch and Delete runs over this one context.
            _DbContext = XDPeople.Data.Db.CurrentDatabase.Clone();
        }

        /// <summary>
        /// Resolves to the model type name, for example "TaxGroup", which becomes the entity label
        /// in failure and not-found responses.
        /// </summary>
        private static string Entity { get => typeof(VelvaTo.Core.Models.TaxGroup).Name; }


        public SmartResponse GetList()
        {
            try
            {
                var mapper = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                // Nothing is queried here: the list is whatever the shared cache holds when the
                // call runs.
                var taxesGroupsBE = GlobalVars.GlobalListTaxesGroups;

                var list = mapper.Map<IEnumerable<VelvaTo.Core.Models.TaxGroup>>(taxesGroupsBE);

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = list };
            }
            catch (Exception ex) { return new SmartResponse().GetFailed(Entity, ex.Message); }
        }

        public SmartResponse Get(int id)
        {
            try
            {
                // Checking first means a missing id gives a NotFound response carrying the id as
                // text, instead of mapping the null that FirstOrDefault would return.
                if (!GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == id))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                var mapper = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();
                var obj = mapper.Map<VelvaTo.Core.Models.TaxGroup>(GlobalVars.GlobalListTaxesGroups.FirstOrDefault(fod => fod.TaxId == id));

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                // The logged line holds the message, the inner exception message (empty when there
                // is none) and the stack trace; only ex.Message goes back in the response.
                var message = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(message);

                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }

        public SmartResponse Post(VelvaTo.Core.Models.TaxGroup obj)
        {
            try
            {
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                // The model is mapped before the duplicate check, so an exception thrown while
                // mapping also ends as PostFailed.
                var objBE = mapper.Map<XConfigTaxGroupBE>(obj);

                // The cached TaxId is compared with TaxGroupID run through Convert.ToInt32; a
                // value it cannot convert throws and is reported from the catch as PostFailed.
                if (XDPeople.Utils.GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == System.Convert.ToInt32(obj.TaxGroupID)))
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");

                // Post passes true here and Patch passes false; that flag is the only difference
                // between the two Save calls. A false result from Save becomes PostFailed with an
                // empty detail.
                if (!DataOperationsManager.Save(new TaxGroupProvider(_DbContext), objBE, true))
                    return new SmartResponse().PostFailed(Entity, "");

                // Data holds the model exactly as received, not a record read back after saving.
                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                var message = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(message);

                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }


        public SmartResponse Patch(VelvaTo.Core.Models.TaxGroup obj)
        {
            try
            {
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();
                var objBE = mapper.Map<XConfigTaxGroupBE>(obj);

                // An update requires the id to exist in the cache already; the not-found detail
                // uses the TaxId of the mapped entity.
                if (!XDPeople.Utils.GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == System.Convert.ToInt32(obj.TaxGroupID)))
                    return new SmartResponse().NotFound(Entity, objBE.TaxId.ToString());

                if (!DataOperationsManager.Save(new TaxGroupProvider(_DbContext), objBE, false))
                    return new SmartResponse().PostFailed(Entity, "");

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                // Unlike Get and Post, this path does not log the exception before reporting it.
                return new SmartResponse().PatchFailed(Entity, obj.TaxGroupID.ToString(), ex.Message);
            }
        }

        public SmartResponse Delete(int id)
        {
            try
            {
                if (!GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == id))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                // The cached entity instance itself is what gets passed to Delete.
                var objBE = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(fod => fod.TaxId == id);
                if (!DataOperationsManager.Delete(new TaxGroupProvider(_DbContext), objBE))
                    return new SmartResponse().PostFailed(Entity, "");

                // A successful delete returns OK with no Data.
                return new SmartResponse() { Status = HttpStatusCode.OK };
            }
            catch (Exception ex) { return new SmartResponse().DeleteFailed(Entity, id.ToString(), ex.Message); }
        }
    }
}
