/*
 * Carries a profile as a raw JSON string in a save request.
 */
namespace GalroVan.Universal.SelfHost.Models
{
    public class SaveProfileRequest
    {
        private string mJson;

        public string Json { get => mJson; set => mJson = value; }
    }
}
