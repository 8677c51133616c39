// Stands in for the cashless payment library's message resource (plain English).
namespace SmartDigit.SmartCashless.Sage.Localization
{
    public static class Global
    {
        public static string NoProviderSpecified => "No provider specified";
        public static string ProviderRequired => NoProviderSpecified;
        public static string ProviderSettingsMissing => "Provider settings are missing";
        public static string SettingsRequired => ProviderSettingsMissing;
        public static string InvalidJsonStructure => "The settings do not fit the provider";
        public static string SettingsInvalidJSON => InvalidJsonStructure;
        public static string ProfileNameNotSpecified => "No profile name specified";
        public static string ProfileNameRequired => ProfileNameNotSpecified;
        public static string ProfileSaveFailed => "The profile could not be saved";
        public static string ProfileNotFound => "Profile not found";
        public static string DeleteProfileFailed => "The profile could not be deleted";
        public static string ProfileDeleteFailed => DeleteProfileFailed;
        public static string ProfileDeleteSuccess => "Profile ";
        public static string Deleted => " deleted";
        public static string TerminalNotConfigured => "The profile names no terminal";
    }
}
