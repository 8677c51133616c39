/*
 * Nested enums whose members keep their default numbers from 0 in declaration order; these numbers
 * are what SQL literals and GetEnums expose.
 */
namespace VelvaTo.Core.Enums
{
    public static partial class Enums
    {
        public enum DatabaseTypeUniversal
        {
            SQLite,
            SQLServer,
            Oracle
        }

        public enum SaftTypeEnum
        {
            SaftERP,
            A
        }

        public enum TransmissionStatusEnum
        {
            Testing,
            M
        }
    }
}
