using System.Net;
using System.Threading.Tasks;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// HttpWebRequest.Timeout bounds only the synchronous calls; the providers' async requests
    /// await through this.
    /// </summary>
    public static class WebRequestTimeout
    {
        /// <summary>
        /// Waits for an async request call for at most timeOut milliseconds. If the time runs out,
        /// the request is aborted and a WebException with status Timeout is thrown.
        /// </summary>
        public static async Task<TResult> WithTimeout<TResult>(Task<TResult> task, HttpWebRequest request, int timeOut)
        {
            if (await Task.WhenAny(task, Task.Delay(timeOut)) != task)
            {
                request.Abort();
                throw new WebException("The operation has timed out.", WebExceptionStatus.Timeout);
            }
            return await task;
        }
    }
}
