/*
 * One product line stored under a receipt and tied to it by ReceiptId, with the unit price and
 * quantity sold.
 */
namespace AlnoNor.Models;

public class SaleReceiptItem
{
    public long Id { get; set; }
    public long ReceiptId { get; set; }
    public int ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public decimal UnitPrice { get; set; }
    public int Quantity { get; set; }
    public decimal LineTotal { get; set; }
}
