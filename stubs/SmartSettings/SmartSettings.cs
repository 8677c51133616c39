// Stand-in for the SmartSettings library: the namespaces the callers import and the settings scope they pass.
namespace SmartSettings.Common
{
    public static class ServerConnectionTools
    {
        public enum ObjectScope
        {
            Local
        }
    }
}

namespace SmartSettings.Win
{
    // The callers import this namespace without using a type from it.
    internal static class NamespaceMarker
    {
    }
}

namespace SmartSettings.Win32
{
    // The callers import this namespace without using a type from it.
    internal static class NamespaceMarker
    {
    }
}
