using System.Collections.Generic;
using NLog;
using VelvaTo.Core.Models;

namespace VelvaTo.Core.Utilities
{
    public static class QueryRouteSql
    {
        public const int DefaultTimeout = 15;
        public const int MaxTimeout = 600;

        // SQL Server errors caused by the statement sent, not by the server.
        private static readonly HashSet<int> CallerErrors = new HashSet<int>
        {
            102, 105, 156, 170, 207, 208, 209, 245, 515, 547, 2601, 2627, 4104, 8114, 8115, 8152, 8134, 241, 242, 319, 1013
        };

        /// <summary>The query's own timeout in seconds when it lies in 1..MaxTimeout, else the default.</summary>
        public static int ResolveTimeout(QueryModel query, Logger logger, string route)
        {
            int? requested = query?.Timeout;
            if (requested == null)
                return DefaultTimeout;
            if (requested < 1 || requested > MaxTimeout)
            {
                logger?.Warn($"{route}: timeout {requested} s is outside 1..{MaxTimeout}; {DefaultTimeout} s is used.");
                return DefaultTimeout;
            }
            return requested.Value;
        }

        public static bool IsCallerError(int sqlErrorNumber) => CallerErrors.Contains(sqlErrorNumber);
    }
}
