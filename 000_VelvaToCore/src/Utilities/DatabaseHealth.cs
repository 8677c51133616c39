using System;
using System.Data;
using System.Threading.Tasks;
using VelvaTo.Core.Interfaces;

namespace VelvaTo.Core.Utilities
{
    public static class DatabaseHealth
    {
        /// <summary>
        /// Opens a connection through the DTO: true when it opens, false when there is no DTO or it
        /// fails, null when it does not answer within the timeout.
        /// </summary>
        public static async Task<bool?> CheckAsync(IDTO dto, TimeSpan timeout)
        {
            if (dto == null || !dto.IsAvailable)
                return false;

            var check = Task.Run(() => dto.Run(connection => connection.State == ConnectionState.Open));
            if (await Task.WhenAny(check, Task.Delay(timeout)).ConfigureAwait(false) != check)
            {
                _ = check.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                return null;
            }

            try
            {
                return await check.ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
