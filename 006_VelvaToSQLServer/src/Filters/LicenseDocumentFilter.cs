using Swashbuckle.Swagger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;
using VelvaTo.SQLServer.Utilities;

namespace VelvaTo.SQLServer.Filters
{
    /// <summary>
    /// This operation filter filters out all Paths that relate to APIs that are associated with licenses
    /// that have not been installed.
    /// </summary>
    public class LicenseDocumentFilter : IDocumentFilter
    {
        /// <summary>
        /// Paths under these prefixes are never removed and are annotated as needing no licence.
        /// </summary>
        private static readonly string[] alwaysShown = { "/api/sl", "/api/license" };
        private static bool _annotateLicenses = false;

        /// <summary>
        /// If set to true, the returned API is annotated to show what license (if any) is associated with the API;
        /// no filtering is performed in this case.  If false - the default - any API associated with a license
        /// that is not active (not installed/verified), then the API is removed.
        /// </summary>
        public static bool AnnotateLicenses
        {
            get { return _annotateLicenses; }
            set { _annotateLicenses = value; }
        }

        // ReSharper disable once UnusedParameter.Local
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            // In annotate mode nothing is removed, so every path stays visible with its licence
            // noted.
            if (AnnotateLicenses)
            {
                AnnotateDocs(swaggerDoc);
            }
            else
            {
                // Read on every document build, so licences installed while running are reflected
                // the next time the document is generated.
                var activeLicenses = LicenseUtility.GetActiveWebApiLicenseSettings();

                //
                // if there are any web licenses that create implicit APIs with empty prefix, then
                // all APIs must be permitted; we can't hide any API because it could potentially be
                // under that empty prefix path
                //
                if (activeLicenses.Any(x => x.ApiEndpointPrefix == null)) { return; }

                // ToList takes a snapshot of the keys so paths can be removed without changing the
                // dictionary while it is being enumerated.
                foreach (var toRemove in swaggerDoc.paths.Where(x =>
                    !alwaysShown.Any(y => x.Key.StartsWith(y, StringComparison.OrdinalIgnoreCase)) &&
                    !activeLicenses.Any(y => x.Key.StartsWith(y.ApiEndpointPrefix, StringComparison.OrdinalIgnoreCase)))
                    .Select(x => x.Key).ToList())
                {
                    swaggerDoc.paths.Remove(toRemove);
                }
            }
        }

        private static void AnnotateDocs(SwaggerDocument swaggerDoc)
        {
            foreach (var path in swaggerDoc.paths)
            {
                var licenses = GetPermittingLicenseEndpoints(path.Key);
                string copyright;
                if (licenses.Count > 0)
                {
                    copyright = "Permitted by license for: " + string.Join(", ", licenses) + '.';
                }
                else
                {
                    copyright = "This API is licensed by default library licensing.";
                }
                // Only the verbs that are defined for the path are annotated; missing ones are
                // null and skipped.
                var operations = new[] {path.Value.get, path.Value.put, path.Value.post, path.Value.delete, path.Value.options, path.Value.head, path.Value.patch}
                    .Where(x => x != null);
                foreach (var operation in operations)
                {
                    // Existing descriptions are kept and the licence text is appended after a
                    // space.
                    operation.description = string.IsNullOrWhiteSpace(operation.description)
                        ? copyright
                        : operation.description + " " + copyright;
                    // Operations may arrive without an extensions dictionary, and indexing a null
                    // one would throw.
                    if (operation.vendorExtensions == null)
                        operation.vendorExtensions = new Dictionary<string, object>();
                    // The same list object is set on every operation of this path.
                    operation.vendorExtensions["LicensedBy"] = licenses;
                }
            }
        }

        private static List<string> GetPermittingLicenseEndpoints(string apiPath)
        {
            if (alwaysShown.Any(x => apiPath.StartsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                return new List<string>();
            }

            // "Library" is always first, so the list is empty only for always-shown paths, and
            // only those get the default licensing text.
            var licenseEndpoints = new List<string>{"Library"};
            licenseEndpoints.AddRange(LicenseUtility.LicenseSettings
                .Where(x => x.IsAvailableInWebAPI && x.ApiEndpointPrefix != null && apiPath.StartsWith(x.ApiEndpointPrefix, StringComparison.OrdinalIgnoreCase))
                .Select(x => x.AppName));
            
            // Distinct drops repeated app names when several licences share a name, keeping
            // "Library" first.
            return licenseEndpoints.Distinct().ToList();
        }
    }
}
