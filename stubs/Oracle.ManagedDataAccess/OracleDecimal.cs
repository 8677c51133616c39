// Stand-in for ODP.NET's OracleDecimal (Oracle.ManagedDataAccess.Types). SQLite hands back plain .NET numbers,
// so the command never produces this type; callers that test for it take their other branch.
namespace Oracle.ManagedDataAccess.Types
{
    public struct OracleDecimal
    {
        private readonly decimal? _value;

        public OracleDecimal(decimal value)
        {
            _value = value;
        }

        public bool IsNull => !_value.HasValue;

        public long ToInt64()
        {
            return (long)_value.Value;
        }
    }
}
