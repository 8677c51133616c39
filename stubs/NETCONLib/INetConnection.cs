// Stand-in for the NETCONLib interop (Windows network connections): a connection handed between the
// connection-sharing calls.
namespace NETCONLib
{
    public interface INetConnection
    {
    }
}
