using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelvaTo.SQLServer.Security
{
    /// <summary>
    /// Masques les données sensibles (mots de passe, tokens, secrets) avant tout log ou stockage
    /// en base. Conformité CNIL / NIS2 — ne jamais logger de secrets en clair.
    /// </summary>
    public static class SensitiveDataMasker
    {
        /// <summary>
        /// Noms de champs (jetons entiers en base) considérés comme sensibles. Comparaison insensible
        /// à la casse et le champ est masqué si le nom du champ est exactement l'un de ces noms.
        /// </summary>
        private static readonly HashSet<string> SensitiveFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "password",
            "pwd",
            "secret",
            "passwordHash",
            "oldPasswordHash",
            "newPasswordHash",
            "oldPassword",
            "newPassword",
            "currentPassword",
            "accesstoken",
            "refreshtoken",
            "token",
            "authorization",
            "cookie",
            "apikey",
            "api_key",
            "clientsecret"
        };

        /// <summary>
        /// Valeur de remplacement appliquée aux champs sensibles dans les corps JSON.
        /// Distinct de la constante <see cref="NonJsonBodyRedacted"/> qui signale un corps
        /// non-parsable de manière globale.
        /// </summary>
        public const string RedactedValue = "***REDACTED***";

        /// <summary>
        /// Valeur utilisée pour signaler qu'un corps non-JSON ou non parsable a été masqué
        /// dans son intégralité (fallback conservateur RGPD/CNIL).
        /// </summary>
        public const string NonJsonBodyRedacted = "***NON-JSON BODY REDACTED***";

        /// <summary>
        /// Indique si un nom de champ doit être masqué (mot de passe, token, secret, etc.)
        /// </summary>
        public static bool IsSensitive(string fieldName)
        {
            // Matching is on the whole name, ignoring case: "Password" and "PWD" are masked, but
            // "userPassword" or "password2" are not, so compound names must be added to the set
            // explicitly.
            return !string.IsNullOrEmpty(fieldName) && SensitiveFields.Contains(fieldName);
        }

        /// <summary>
        /// Masque les champs sensibles d'un corps JSON. Sans chaîne d'entrée parsable en JSON,
        /// retourne un marqueur global pour éviter toute fuite d'information.
        /// </summary>
        public static string MaskJsonBody(string body)
        {
            // Null, empty or whitespace-only bodies are returned unchanged rather than replaced by
            // the marker, since they cannot carry a secret.
            if (string.IsNullOrWhiteSpace(body))
            {
                return body;
            }

            // Any parse failure, including plain text or form-encoded bodies, falls through to the
            // catch and yields the global marker, so such bodies are never logged even partially.
            try
            {
                var token = JToken.Parse(body);
                MaskJToken(token);
                // Re-serialising with Formatting.None drops the original indentation and
                // whitespace, so the output is not byte-identical to the input even when nothing
                // was masked.
                return token.ToString(Formatting.None);
            }
            catch
            {
                // Fallback conservateur : tout corps non parsable est entièrement redacté
                // plutôt que de risquer une fuite partielle de secret.
                return NonJsonBodyRedacted;
            }
        }

        /// <summary>
        /// Masque les valeurs urlencoded sensibles présentes dans l'URL
        /// (ex. /Token?password=monmdp → /Token?password=***REDACTED***).
        /// </summary>
        public static string MaskPathAndQuery(string pathAndQuery)
        {
            if (string.IsNullOrEmpty(pathAndQuery))
            {
                return pathAndQuery;
            }

            // Only the first '?' splits path from query; any later '?' stays inside the query
            // part.
            int queryStart = pathAndQuery.IndexOf('?');
            if (queryStart < 0)
            {
                return pathAndQuery; // Pas de query string, rien à masquer
            }

            string pathPart = pathAndQuery.Substring(0, queryStart);
            string queryPart = pathAndQuery.Substring(queryStart + 1);

            var maskedParams = queryPart.Split('&').Select(param =>
            {
                int equals = param.IndexOf('=');
                // A parameter without '=' is treated as a bare key; if that key is sensitive it is
                // still rewritten as "key=***REDACTED***".
                string key = equals < 0 ? param : param.Substring(0, equals);
                // The key is decoded before lookup so that an encoded name such as "pass%77ord" is
                // still recognised; the original encoded key is kept in the output.
                string decodedKey = Uri.UnescapeDataString(key);
                bool isSensitive = IsSensitive(decodedKey);
                // Non-sensitive parameters are returned exactly as received, and empty segments
                // from "&&" survive the split and rejoin unchanged.
                return isSensitive ? key + "=" + RedactedValue : param;
            });

            return pathPart + "?" + string.Join("&", maskedParams);
        }

        /// <summary>
        /// Masque un dictionnaire de paramètres urlencoded JSON (ex. body d'une requête Token).
        /// </summary>
        public static Dictionary<string, object> MaskValues(IDictionary<string, object> values)
        {
            // Keys are copied as they are, so the result keeps the input's key set; a null
            // dictionary throws here.
            return values.ToDictionary(entry => entry.Key, entry => IsSensitive(entry.Key) ? (object)RedactedValue : entry.Value);
        }

        private static void MaskJToken(JToken token)
        {
            if (token is JObject obj)
            {
                foreach (var property in obj.Properties())
                {
                    if (IsSensitive(property.Name))
                    {
                        // The whole value is replaced, whether it was a string, number, object or
                        // array, so nested content under a sensitive name is never walked.
                        property.Value = JToken.FromObject(RedactedValue);
                        continue;
                    }

                    // Recursion reaches objects at any depth, so a sensitive name is masked
                    // wherever it appears in the tree.
                    MaskJToken(property.Value);
                }
            }
            else if (token is JArray array)
            {
                foreach (JToken element in array)
                {
                    MaskJToken(element);
                }
            }
        }
    }
}
