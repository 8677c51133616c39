/*
 * Returns records of one entity kind changed since a given date. It maps the requested kind to a
 * controller type and calls that type's public static Changes(smartApp, sinceDate) through
 * reflection, wrapping the result in a 200 response.
 */
using VelvaTo.Core.Enums;
using VelvaTo.Core.Localization;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.XD.Interfaces;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.XD.Controllers.Web
{
    using Global = VelvaTo.Core.Localization.Global;
    public class ChangesController : ApiController
    {
        private const string _MethodName = "Changes";
        private readonly ISmartApp SmartApp;
        private string InfoControllerNotFoundProvidedName = Global.InfoControllerNotFoundProvidedTableName;
        /// <summary>
        /// Web API's default activator uses this parameterless constructor, taking the app from
        /// Shared. The other constructor lets a caller pass the app in.
        /// </summary>
        public ChangesController()
        {
            SmartApp = Shared.SmartApp;
        }
        public ChangesController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        [HttpGet]
        [ResponseType(typeof(System.Collections.Generic.List<object>))]
        [Route("Changes")]
        public HttpResponseMessage Get(Enums.ChangesEntityType EntityType, DateTime SinceDate)
        {
            try
            {
                // Create the corresponding controller type using the enum value
                Type controllerType = GetControllerType(EntityType);

                // Get the static Changes method and call it
                var staticMethod = controllerType.GetMethod(_MethodName, BindingFlags.Public | BindingFlags.Static);
                if (staticMethod == null)
                {
                    throw new MissingMethodException($"Method '{_MethodName}' not found in {controllerType.Name}.");
                }

                // Invoke the static method with parameters
                var result = staticMethod.Invoke(null, new object[] { SmartApp, SinceDate });

                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                // Every failure becomes a 500 carrying the message: an unknown kind, a missing
                // method, or a wrong signature. An exception thrown inside Changes arrives wrapped
                // in TargetInvocationException, so its generic message is sent, not the inner one.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Each case returns a controller type whose static Changes method the caller will invoke.
        /// Values not listed throw and end up as a 500 response.
        /// </summary>
        private Type GetControllerType(Enums.ChangesEntityType entityType)
        {
            switch (entityType)
            {
                case Enums.ChangesEntityType.Customers:
                    return typeof(Sage.CustomerController);
                case Enums.ChangesEntityType.Suppliers:
                    return typeof(Sage.SupplierController);
                case Enums.ChangesEntityType.Items:
                    return typeof(Sage.ItemController);
                case Enums.ChangesEntityType.Families:
                    return typeof(FamiliesController);
                case Enums.ChangesEntityType.Countries:
                    return typeof(CountryController);
                case Enums.ChangesEntityType.Provinces:
                    return typeof(ProvinceCodeController);
                case Enums.ChangesEntityType.Localities:
                    return typeof(Sage.LocalityCodeController);
                case Enums.ChangesEntityType.Currencies:
                    return typeof(Sage.CurrencyController);
                case Enums.ChangesEntityType.Warehouses:
                    return typeof(WarehouseController);
                case Enums.ChangesEntityType.ItemPrices:
                    return typeof(ItemSellingPriceController);

                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), $"Unknown entity type: {entityType}");
            }
        }
    }
}
