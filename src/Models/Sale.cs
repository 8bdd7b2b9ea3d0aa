using AlnoNor.Services;

namespace AlnoNor.Models;

/// <summary>
/// One row of the sales history: a cart line as sold, or a negative row for a return.
/// </summary>
public class Sale
{
    public int Id { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public decimal TotalPrice { get; set; }
    public string PaymentType { get; set; } = string.Empty;
    public DateTime SaleDate { get; set; }

    public string TotalText => AppSettingsService.FormatMoney(TotalPrice);
    public string PaymentText => PaymentTypeService.DisplayName(PaymentType);
}
