namespace AlnoNor.Services;

/// <summary>
/// The result of reading a discount box: the amount asked for, the amount applied (never above
/// the subtotal) and the total left to pay.
/// </summary>
public sealed class DiscountCalculation
{
    public bool IsValid { get; set; }
    public bool WasLimited { get; set; }
    public decimal RequestedAmount { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal Total { get; set; }
}
