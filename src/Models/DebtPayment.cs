/*
 * One payment against a customer debt; the method is cash unless it is set otherwise.
 */
namespace AlnoNor.Models;

public class DebtPayment
{
    public long Id { get; set; }
    public long DebtId { get; set; }
    public decimal Amount { get; set; }
    public DateTime PaidAt { get; set; }
    public string PaymentMethod { get; set; } = "Cash";
    public string Note { get; set; } = string.Empty;
}
