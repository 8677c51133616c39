using System;
using System.Diagnostics;
using System.Reflection;

namespace VelvaTo.Core.Utilities
{
    public static class ExceptionOriginUtility
    {
        private static readonly string OwnPrefix = typeof(ExceptionOriginUtility).Namespace.Split('.')[0] + ".";

        /// <summary>
        /// True when a frame of the exception, or of one of its inner exceptions, lies in the
        /// program's own code: this library's family of assemblies or the program's entry assembly.
        /// </summary>
        public static bool IsOwnException(Exception ex)
        {
            if (ex == null)
                return false;

            var frames = new StackTrace(ex, false).GetFrames();
            if (frames != null)
            {
                foreach (var frame in frames)
                {
                    if (IsOwn(frame.GetMethod()?.DeclaringType?.Assembly))
                        return true;
                }
            }

            if (ex is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                    if (IsOwnException(inner))
                        return true;
                return false;
            }
            return IsOwnException(ex.InnerException);
        }

        private static bool IsOwn(Assembly assembly)
        {
            if (assembly == null)
                return false;
            return assembly.GetName().Name.StartsWith(OwnPrefix, StringComparison.OrdinalIgnoreCase)
                   || assembly == Assembly.GetEntryAssembly();
        }
    }
}
