namespace AlnoNor.Models;

public class CustomerDebt
{
    public long Id { get; set; }
    public long CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal PaidAmount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? PaidAt { get; set; }
    public string Note { get; set; } = string.Empty;
    public bool IsCancelled { get; set; }
    public string LastPaymentMethod { get; set; } = string.Empty;
    public DateTime? LastPaymentAt { get; set; }

    /// <summary>
    /// What is still owed: nothing on a cancelled debt, and never below zero.
    /// </summary>
    public decimal Balance => IsCancelled ? 0 : Math.Max(0, Amount - PaidAmount);
}
