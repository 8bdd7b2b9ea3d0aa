/*
 * One product line of a suspended cart, with the name, barcode and unit price stored with it.
 */
namespace AlnoNor.Models;

public class SuspendedCartItem
{
    public long Id { get; set; }
    public long CartId { get; set; }
    public int ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public decimal UnitPrice { get; set; }
    public int Quantity { get; set; }

    /// <summary>
    /// Computed each time from price and quantity: 2 at 150 gives 300.
    /// </summary>
    public decimal Total => UnitPrice * Quantity;
}
