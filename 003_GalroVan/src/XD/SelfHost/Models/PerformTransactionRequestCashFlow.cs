/*
 * Cash flow direction; each value is the sign character the controller passes on as text.
 */
namespace GalroVan.XD.SelfHost.Models
{
    public enum PerformTransactionRequestCashFlow
    {
        Plus = '+',
        Minus = '-'
    }
}
