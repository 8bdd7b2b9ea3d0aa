/*
 * Plain settable payment figures; nothing here validates the amounts or computes the change.
 */
namespace AlnoNor.Views;

public sealed class CheckoutPaymentResult
{
    public string PaymentType { get; set; }
    public decimal CashAmount { get; set; }
    public decimal CardAmount { get; set; }
    public decimal ReceivedAmount { get; set; }
    public decimal ChangeAmount { get; set; }
}
