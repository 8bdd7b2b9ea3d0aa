/*
 * A stock item with its barcode, price and quantity on hand; PriceText gives the price as
 * formatted money.
 */
using AlnoNor.Services;

namespace AlnoNor.Models;

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public int Quantity { get; set; }

    public string PriceText => AppSettingsService.FormatMoney(Price);
}
