/*
 * One product line of a sale: quantity, unit price and the total charged for it.
 */
namespace AlnoNor.Models;

public class SaleLine
{
    public int ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TotalPrice { get; set; }
}
