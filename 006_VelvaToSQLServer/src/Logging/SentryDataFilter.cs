using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace VelvaTo.SQLServer.Logging
{
    /// <summary>
    /// Provides methods for filtering sensitive data from exception details before sending to Sentry.
    /// </summary>
    public class SentryDataFilter
    {
        // List of regex patterns to identify sensitive data in exception content
        private static readonly List<string> SensitivePatterns = new List<string>
        {
            @"password(?:=|:|""+:)([^,\s""']+|""[^""]*"")",  // password=value or password:value
            @"Password(?:=|:|""+:)([^,\s""']+|""[^""]*"")",  // Password=value or Password:value
            @"token(?:=|:|""+:)([^,\s""']+|""[^""]*"")",     // token=value or token:value
            @"key(?:=|:|""+:)([^,\s""']+|""[^""]*"")",       // key=value or key:value
            @"api[-_]?key(?:=|:|""+:)([^,\s""']+|""[^""]*"")", // apikey=value, api_key=value, etc.
            @"secret(?:=|:|""+:)([^,\s""']+|""[^""]*"")",    // secret=value or secret:value
            @"auth(?:=|:|""+:)([^,\s""']+|""[^""]*"")",      // auth=value or auth:value
            @"credential(?:=|:|""+:)([^,\s""']+|""[^""]*"")", // credential=value or credential:value
            @"pwd(?:=|:|""+:)([^,\s""']+|""[^""]*"")",       // pwd=value or pwd:value
            @"access[-_]?key(?:=|:|""+:)([^,\s""']+|""[^""]*"")" // accesskey=value, access_key=value, etc.
        };
        
        /// <summary>
        /// Matching in IsSensitiveField is by substring after lowering and removing "_" and "-", so
        /// entries with those characters or capitals only duplicate simpler ones; "key" alone
        /// already matches "monkey" or "keyboard".
        /// </summary>
        private static readonly string[] SensitiveFieldNames = new[]
        {
            "password", "pwd", "secret", "key", "token", "auth", "credential", 
            "apikey", "api_key", "apiKey", "accesskey", "access_key", "accessKey", 
            "privatekey", "private_key", "privateKey"
        };
        
        /// <summary>
        /// Strips sensitive data from a text string.
        /// </summary>
        /// <param name="input">Input string that might contain sensitive data.</param>
        /// <returns>Sanitized string with sensitive data removed.</returns>
        public static string StripSensitiveData(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            
            // Patterns run in list order on the output of the previous one, and each replacement
            // swaps the whole "name=value" match, name included, for "[REDACTED]".
            string result = input;
            
            // Replace sensitive data patterns
            foreach (var pattern in SensitivePatterns)
            {
                try
                {
                    // IgnoreCase makes the separate "password" and "Password" patterns match the
                    // same text; the second finds nothing after the first has run.
                    result = Regex.Replace(result, pattern, "[REDACTED]", RegexOptions.IgnoreCase);
                }
                catch (RegexMatchTimeoutException)
                {
                    // Ignore regex timeouts for complex patterns
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Checks if a field name appears to contain sensitive information.
        /// </summary>
        /// <param name="fieldName">Field name to check.</param>
        /// <returns>True if the field name suggests sensitive data.</returns>
        public static bool IsSensitiveField(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return false;
            
            // "API-Key", "api_key" and "ApiKey" all become "apikey" before comparison.
            var lowerFieldName = fieldName.ToLower().Replace("_", "").Replace("-", "");
            
            // Substring match errs toward redacting: "tokenCount" or "author" are treated as
            // sensitive too.
            return SensitiveFieldNames.Any(s => lowerFieldName.Contains(s));
        }
        
        /// <summary>
        /// Filters sensitive data from a dictionary.
        /// </summary>
        /// <param name="input">Dictionary that might contain sensitive data.</param>
        /// <returns>Sanitized dictionary with sensitive data removed.</returns>
        public static Dictionary<string, object> FilterDictionary(Dictionary<string, object> input)
        {
            if (input == null)
                return null;
            
            // A new dictionary is built; the input is not modified, though unfiltered values are
            // the same objects.
            var filtered = new Dictionary<string, object>();
            
            foreach (var kvp in input)
            {
                // Check if the key suggests sensitive data
                if (IsSensitiveField(kvp.Key))
                {
                    filtered[kvp.Key] = "[REDACTED]";
                }
                else if (kvp.Value is string valueStr)
                {
                    // Only string values and nested Dictionary<string, object> are inspected;
                    // other types, including other collections, pass through as they are.
                    filtered[kvp.Key] = StripSensitiveData(valueStr);
                }
                else if (kvp.Value is Dictionary<string, object> innerDict)
                {
                    // Recursion has no depth limit, so a dictionary that contains itself would
                    // recurse until the stack overflows.
                    filtered[kvp.Key] = FilterDictionary(innerDict);
                }
                else
                {
                    filtered[kvp.Key] = kvp.Value;
                }
            }
            
            return filtered;
        }
        
        /// <summary>
        /// Sanitizes an exception message to remove sensitive data.
        /// </summary>
        /// <param name="message">Exception message to sanitize.</param>
        /// <returns>Sanitized message string.</returns>
        public static string SanitizeExceptionMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message;
            
            // First, strip out sensitive data
            string result = StripSensitiveData(message);
            
            // Then, handle connection strings which often contain sensitive info
            result = Regex.Replace(result, 
                @"(Server|Data\s*Source|Host|Network\s*Address)\s*=\s*([^;]+);\s*(Database|Initial\s*Catalog)\s*=\s*([^;]+);", 
                "$1=[REDACTED]; $3=[REDACTED];", 
                RegexOptions.IgnoreCase);
            
            return result;
        }
        
        /// <summary>
        /// Sanitizes HTTP request content to remove sensitive data.
        /// </summary>
        /// <param name="content">Request content to sanitize.</param>
        /// <returns>Sanitized content string.</returns>
        public static string SanitizeRequestContent(string content)
        {
            if (string.IsNullOrEmpty(content))
                return content;
            
            return StripSensitiveData(content);
        }
        
        /// <summary>
        /// Checks if a string appears to be related to SageAutoPost or contains sensitive Sage data.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <returns>True if the text appears to be related to SageAutoPost.</returns>
        public static bool LooksSageSensitive(string text)
        {
            // Text under 50 characters is never flagged, whatever it contains.
            if (string.IsNullOrEmpty(text) || text.Length < 50)
                return false;
            
            // Check for patterns that might indicate known AutoPost format
            string[] sageIndicators = new[]
            {
                "SqlSyding", "AutoPost", "C1.AP", 
                "UAP", "SAP", "AccPac"
            };
            
            // Matching is a case-insensitive substring test, so short indicators such as "UAP" or
            // "SAP" also match inside unrelated words.
            return sageIndicators.Any(indicator => text.IndexOf(indicator, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
