using System;
using VelvaTo.Core.Interfaces;

namespace VelvaTo.Core.Controllers
{
    /// <summary>
    /// The framework-level controllers of an initialised app.
    /// </summary>
    public class FrameworkControllers
    {
        public FrameworkControllers(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        public ISmartApp SmartApp { get; }
    }

    /// <summary>
    /// Base of the parts' SageControllers.
    /// </summary>
    public class CoreControllers
    {
        public RestartController Restart { get; protected set; }
        public object Query { get; protected set; }
    }

    public class RestartController
    {
        public RestartController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        public ISmartApp SmartApp { get; }
    }

    public static class EventManagerController
    {
        /// <summary>Raised once an app has finished its Init.</summary>
        public static event EventHandler SmartAppReady;

        public static void OnSmartAppReady() => SmartAppReady?.Invoke(null, EventArgs.Empty);
    }
}
