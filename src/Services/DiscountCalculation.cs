namespace AlnoNor.Services;

/// <summary>
/// The result of reading a discount box: the amount asked for, the amount applied (never above
/// the subtotal) and the total left to pay.
/// </summary>
public sealed class DiscountCalculation
{
    public bool IsValid { get; init; }
    public bool WasLimited { get; init; }
    public decimal RequestedAmount { get; init; }
    public decimal DiscountAmount { get; init; }
    public decimal Total { get; init; }
}
