/*
 * Fixed ini key names and service log lines. As const fields they are copied into callers at
 * compile time, so a change needs those callers rebuilt.
 */
namespace VelvaTo.Core
{
    public static class SmartConsts
    {
        public const string IniKeyForAppCode = "SmartAppCode";
        public const string IniKeyForAppSlot = "SmartAppSlot";
        public const string LogBeginServiceConfigure = "Service configuration started.";
        public const string LogEndServiceConfigure = "Service configuration finished.";
        public const string LogServiceInitial = "Service started.";
        public const string LogServiceFinish = "Service stopped.";
    }
}
