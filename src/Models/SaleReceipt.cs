/*
 * One receipt: subtotal, discount and total, how it was paid, and whether it was later returned,
 * with display texts for payment and status.
 */
using AlnoNor.Services;

namespace AlnoNor.Models;

public class SaleReceipt
{
    public long Id { get; set; }
    public string ReceiptNumber { get; set; } = string.Empty;
    public decimal Subtotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Total { get; set; }
    public string PaymentType { get; set; } = string.Empty;
    public DateTime SaleDate { get; set; }
    public string Status { get; set; } = "Completed";
    public DateTime? ReturnedAt { get; set; }
    public int ItemsCount { get; set; }

    public string PaymentText => PaymentTypeService.DisplayName(PaymentType);
    /// <summary>
    /// Only the status "Returned" shows as returned; any other status shows as completed.
    /// </summary>
    public string StatusText => UiLocalizationService.T(Status == "Returned" ? "ReturnedSale" : "CompletedSale");
}
