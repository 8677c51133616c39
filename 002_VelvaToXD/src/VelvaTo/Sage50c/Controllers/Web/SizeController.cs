/*
 * A Web API controller that holds an ISmartApp, either injected or taken from Shared, and declares
 * no actions.
 */
namespace VelvaTo.Sage50c.Controllers.Web
{
    using Core.Utilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using VelvaTo.Core.Controllers;
    using VelvaTo.Core.CustomAttributes;
    using VelvaTo.XD;
    using VelvaTo.XD.CustomAttributes;
    using VelvaTo.XD.Interfaces;
    using Swashbuckle.Swagger.Annotations;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Description;
    using static VelvaTo.Core.Localization.Global;
    using Models = Core.Models;


    public class SizeController : ApiController
    {
        readonly ISmartApp SmartApp;

        /// <summary>
        /// Reads Shared.SmartApp during construction, so Shared.SmartApp must be set before Web API
        /// creates the controller; a later change isn't seen by an existing instance.
        /// </summary>
        public SizeController()
        {
            SmartApp = Shared.SmartApp;
        }


        public SizeController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }
    }
}
