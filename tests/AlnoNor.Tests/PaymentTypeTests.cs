/*
 * Covers PaymentTypeService, which stores a payment as Cash, Card or a Mixed text holding both
 * amounts, and splits a total back into cash and card. The last test saves a mixed sale and checks
 * that the day summary uses the split.
 */
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Tests;

public class PaymentTypeTests
{
    /// <summary>
    /// Only a payment with both parts non-zero is written as Mixed. When one part is zero it
    /// collapses to plain Cash or Card.
    /// </summary>
    [Theory]
    [InlineData(40000, 60000, "Mixed|Cash=40000|Card=60000")]
    [InlineData(100, 0, "Cash")]
    [InlineData(0, 100, "Card")]
    public void PaymentIsEncoded(int cash, int card, string expected)
    {
        Assert.Equal(expected, PaymentTypeService.Encode(cash, card));
    }

    /// <summary>
    /// A mixed payment splits any total in its stored proportion. 40000 of 100000 is 40 %, so 25000
    /// gives 10000 cash and 15000 card. Mixed with zero parts, or a null type, counts wholly as
    /// cash.
    /// </summary>
    [Theory]
    [InlineData("Mixed|Cash=40000|Card=60000", 25000, 10000, 15000)]
    [InlineData("Mixed|Cash=0|Card=0", 100, 100, 0)]
    [InlineData("Card", 100, 0, 100)]
    [InlineData(null, 100, 100, 0)]
    public void TotalIsSplitIntoCashAndCard(string? paymentType, int total, int expectedCash, int expectedCard)
    {
        PaymentTypeService.Split(paymentType, total, out decimal cash, out decimal card);

        Assert.Equal((expectedCash, expectedCard), ((int)cash, (int)card));
    }

    [Fact]
    public void MixedSaleIsSplitInTheDaySummary()
    {
        // A past day on which no other test sells.
        var day = new DateTime(1999, 4, 6, 12, 0, 0);
        var repository = new ShopRepository();
        var product = new Product { Name = "Hypermarket payment test", Barcode = "PAYMENT-" + Guid.NewGuid().ToString("N"), Price = 100000m, Quantity = 3 };
        repository.SaveProduct(product);
        var line = new SaleLine { ProductId = product.Id, ProductName = product.Name, Quantity = 1, UnitPrice = 100000m, TotalPrice = 100000m };

        repository.SaveSale(new[] { line }, PaymentTypeService.Encode(40000m, 60000m), day, 100000m, 0m, 100000m);

        var summary = repository.GetSummary(day);
        Assert.Equal((40000m, 60000m, 1), (summary.Cash, summary.Card, summary.Count));
        // Stock of 3 less the one unit sold leaves 2.
        Assert.Equal(2, repository.GetProductById(product.Id)!.Quantity);
    }
}
