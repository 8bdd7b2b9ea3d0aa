/*
 * Cash and card takings and the sale count; Total adds the two takings.
 */
namespace AlnoNor.Models;

public class SalesSummary
{
    public decimal Cash { get; set; }
    public decimal Card { get; set; }
    public int Count { get; set; }

    public decimal Total => Cash + Card;
}
