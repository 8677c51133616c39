/*
 * Provides create, read, update and delete operations for the TaxableGroup model, backed by the
 * same store as tax groups. It reads the in-memory GlobalVars.GlobalListTaxesGroups, matched on
 * TaxId, and maps to and from XConfigTaxGroupBE. An AutoMapper mapper is rebuilt from the
 * repository mapping profile of SmartApp in each method. Writes go through DataOperationsManager
 * with a TaxGroupProvider over this instance's database context. A taxable group and a tax group
 * with the same id therefore refer to one cached entry, and every result or caught exception comes
 * back as a SmartResponse.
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
    public class TaxableGroupController
    {
        private ISmartApp SmartApp;
        private readonly DbUniversal _DbContext;

        public TaxableGroupController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
            // Takes one clone of Db.CurrentDatabase per controller instance; every
            // TaxGroupProvider built below runs over this context.
            _DbContext = XDPeople.Data.Db.CurrentDatabase.Clone();
        }

        /// <summary>
        /// Evaluates to "TaxableGroup", the label placed in failure and not-found messages.
        /// </summary>
        private static string Entity { get => typeof(VelvaTo.Core.Models.TaxableGroup).Name; }


        public SmartResponse GetList()
        {
            try
            {
                var mapper = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                // The source is the tax group cache, so this list contains the same entries the
                // tax group list does, mapped to the TaxableGroup shape.
                var taxesGroupsBE = GlobalVars.GlobalListTaxesGroups;

                var list = mapper.Map<IEnumerable<VelvaTo.Core.Models.TaxableGroup>>(taxesGroupsBE);

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = list };
            }
            catch (Exception ex) { return new SmartResponse().GetFailed(Entity, ex.Message); }
        }

        public SmartResponse Get(int id)
        {
            try
            {
                // An unknown id returns NotFound before mapping, so the lookup below always finds
                // a match.
                if (!GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == id))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                var mapper = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();
                var obj = mapper.Map<VelvaTo.Core.Models.TaxableGroup>(GlobalVars.GlobalListTaxesGroups.FirstOrDefault(fod => fod.TaxId == id));

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                // The log records the message, the inner message (empty if there is no inner
                // exception) and the stack trace; the response carries only ex.Message.
                var message = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(message);

                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }

        public SmartResponse Post(VelvaTo.Core.Models.TaxableGroup obj)
        {
            try
            {
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                // The model is mapped before the duplicate check, so an exception raised while
                // mapping also ends as PostFailed.
                var objBE = mapper.Map<XConfigTaxGroupBE>(obj);

                // TaxableGroupID passes through Convert.ToInt32 before being compared with the
                // cached TaxId; a value that cannot be converted throws and lands in the catch.
                if (XDPeople.Utils.GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == System.Convert.ToInt32(obj.TaxableGroupID)))
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");

                // True asks Save for an insert, while Patch passes false; a false result becomes
                // PostFailed with an empty detail.
                if (!DataOperationsManager.Save(new TaxGroupProvider(_DbContext), objBE, true))
                    return new SmartResponse().PostFailed(Entity, "");
                   
                // The response echoes the submitted model rather than the stored record.
                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                var message = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}.";
                this.SmartApp.Logger.Error(message);

                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }


        public SmartResponse Patch(VelvaTo.Core.Models.TaxableGroup obj)
        {
            try
            {
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();
                var objBE = mapper.Map<XConfigTaxGroupBE>(obj);

                // An update is allowed only when the id is already cached; the not-found detail
                // shows the mapped entity's TaxId.
                if (!XDPeople.Utils.GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == System.Convert.ToInt32(obj.TaxableGroupID)))
                    return new SmartResponse().NotFound(Entity, objBE.TaxId.ToString());

                if (!DataOperationsManager.Save(new TaxGroupProvider(_DbContext), objBE, false))
                    return new SmartResponse().PostFailed(Entity, "");

                return new SmartResponse() { Status = HttpStatusCode.OK, Data = obj };
            }
            catch (Exception ex)
            {
                // Failures here are reported without being logged, unlike Get and Post.
                return new SmartResponse().PatchFailed(Entity, obj.TaxableGroupID.ToString(), ex.Message);
            }
        }

        public SmartResponse Delete(int id)
        {
            try
            {
                if (!GlobalVars.GlobalListTaxesGroups.Any(a => a.TaxId == id))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                // The entity taken from the shared cache is the one handed to Delete.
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
