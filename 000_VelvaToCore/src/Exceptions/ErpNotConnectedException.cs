/*
 * An exception that marks the database as unreachable, with a static check that finds it anywhere
 * in an exception tree.
 */
using System;

namespace VelvaTo.Core.Exceptions
{
    /// <summary>
    /// The database (ERP) of the app is not reachable.
    /// </summary>
    public class ErpNotConnectedException : Exception
    {
        public ErpNotConnectedException() : base("The database is not connected.")
        {
        }

        public ErpNotConnectedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Walks the InnerException chain and, at each AggregateException, checks every inner
        /// exception recursively. So a Task wrapping a wrapped ErpNotConnectedException still
        /// returns true, and null gives false.
        /// </summary>
        public static bool IsInChain(Exception ex)
        {
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is ErpNotConnectedException)
                    return true;
                if (current is AggregateException aggregate)
                {
                    foreach (var inner in aggregate.InnerExceptions)
                        if (IsInChain(inner))
                            return true;
                }
            }
            return false;
        }
    }
}
