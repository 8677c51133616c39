/*
 * Holds the process-wide ISmartApp that the web controllers' parameterless constructors read.
 */
namespace VelvaTo.XD
{
    using VelvaTo.XD.Interfaces;

    public static class Shared
    {
        public static ISmartApp SmartApp { get; set; }
    }
}
