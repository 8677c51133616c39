// Stand-in for IcsManagerLibrary: lists this machine's IPv4 network interfaces and finds a connection by
// interface id. Internet Connection Sharing is a Windows service, so sharing a pair of connections is refused;
// clearing the sharing (two nulls) has nothing to undo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using NETCONLib;

namespace IcsManagerLibrary
{
    public static class IcsManager
    {
        public static IEnumerable<NetworkInterface> GetAllIPv4Interfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.Supports(NetworkInterfaceComponent.IPv4));
        }

        public static INetConnection GetConnectionById(string guid)
        {
            return GetAllIPv4Interfaces().Any(n => n.Id == guid) ? new Connection() : null;
        }

        public static void ShareConnection(INetConnection connectionToShare, INetConnection homeConnection)
        {
            if (connectionToShare != null || homeConnection != null)
            {
                throw new PlatformNotSupportedException("Internet Connection Sharing is not available on this system.");
            }
        }

        private sealed class Connection : INetConnection
        {
        }
    }
}
