using System;
using System.Threading;
using System.Threading.Tasks;
using VelvaTo.SQLite.Utilities.UserControls;

namespace VelvaTo.SQLite.Views.UserControls
{
    /// <summary>
    /// The loading animation of Loader, shown while an action runs off the UI thread; the hosting
    /// form closes when the action is done.
    /// </summary>
    public class UserControlLoader : Loader
    {
        public async Task ProcessAsync(Action actionToExecute, CancellationToken cancellationToken)
        {
            Start();
            try
            {
                await Task.Run(actionToExecute, cancellationToken);
            }
            finally
            {
                Stop();
                ParentForm?.Close();
            }
        }
    }
}
