using VelvaTo.Core.Utilities;

namespace VelvaTo.DataProvider.Interfaces
{
    /// <summary>
    /// A provider's settings panel in the Config dialog.
    /// </summary>
    public interface IConfig
    {
        void LoadInfo();
        object GetParameters();
        SmartResponse Verify(string appName, object parameters);
    }
}
