using System;
using System.Collections.Generic;
using System.Threading;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// The columns a POST/PATCH body names, kept for the current call (and its awaits) so that only
    /// those columns are written. Outside a Use scope every column is included.
    /// </summary>
    public static class UxWriteColumns
    {
        private static readonly AsyncLocal<HashSet<string>> Current = new AsyncLocal<HashSet<string>>();

        public static IDisposable Use(IEnumerable<string> columns)
        {
            var previous = Current.Value;
            Current.Value = new HashSet<string>(columns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            return new Scope(previous);
        }

        public static bool Includes(string column)
        {
            var columns = Current.Value;
            return columns == null || columns.Contains(column);
        }

        private sealed class Scope : IDisposable
        {
            private readonly HashSet<string> _previous;
            private bool _disposed;

            public Scope(HashSet<string> previous) => _previous = previous;

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;
                Current.Value = _previous;
            }
        }
    }
}
