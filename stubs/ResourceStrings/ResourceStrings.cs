// Stand-in for the hidden string table the callers read by number. It decodes nothing: every string is empty.
namespace Api.Swagger
{
    public static class ResourceStrings
    {
        public static string ReadString(int id)
        {
            return string.Empty;
        }
    }
}

namespace StringLookup
{
    public static class ResourceStrings
    {
        public static string ReadString(int id)
        {
            return string.Empty;
        }
    }
}
