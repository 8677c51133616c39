// Stands in for the cashless payment library's profile settings interface.
namespace SmartDigit.SmartCashless.Sage.Interfaces
{
    public interface IProviderSettings
    {
        string ID { get; set; }
        string ProfileName { get; set; }
        Enums.Enums.Provider ProviderID { get; set; }
    }
}
