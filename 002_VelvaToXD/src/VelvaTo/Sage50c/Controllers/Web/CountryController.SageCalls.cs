namespace VelvaTo.Sage50c.Controllers.Web
{
    using Core.Utilities;
    using Newtonsoft.Json.Linq;
    using System.Net.Http;
    using Models = Core.Models;

    /// <summary>
    /// The reads and writes behind the v2 Country routes: they call the XD country controller and
    /// answer with its status and data.
    /// </summary>
    public partial class CountryController
    {
        private HttpResponseMessage Get()
        {
            return Respond(SmartApp.SageControllers.Country.GetList());
        }

        private HttpResponseMessage Get(string id)
        {
            return Respond(SmartApp.SageControllers.Country.Get(id));
        }

        private HttpResponseMessage Post(JObject obj)
        {
            return Respond(SmartApp.SageControllers.Country.Post(obj.ToObject<Models.Country>()));
        }

        private HttpResponseMessage Patch(string id, JObject obj)
        {
            // The route's ID names the country to change, whatever the body holds.
            var country = obj.ToObject<Models.Country>();
            country.CountryID = id;
            return Respond(SmartApp.SageControllers.Country.Patch(country));
        }

        private HttpResponseMessage Respond(SmartResponse response)
        {
            return Request.CreateResponse(response.Status, response.Data);
        }
    }
}
