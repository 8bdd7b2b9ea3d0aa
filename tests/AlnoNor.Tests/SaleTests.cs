/*
 * Checks ShopRepository.SaveSale and ReturnReceipt end to end. A sale writes a receipt, its items
 * and rows in the sales log, and lowers stock, all or nothing. A return restocks the goods and
 * logs a negative row. NewProduct gives each test a fresh product, and Line prices a sale line
 * from it.
 */
using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Tests;

public class SaleTests
{
    private readonly ShopRepository repository = new();

    private Product NewProduct(int quantity, decimal price)
    {
        string tag = Guid.NewGuid().ToString("N")[..12];
        var product = new Product { Name = "Sale item " + tag, Barcode = "SALE-" + tag, Price = price, Quantity = quantity };
        repository.SaveProduct(product);
        return product;
    }

    /// <summary>
    /// TotalPrice is price × quantity, for example 100 × 2 = 200 in the first test.
    /// </summary>
    private static SaleLine Line(Product product, int quantity) => new()
    {
        ProductId = product.Id,
        ProductName = product.Name,
        Quantity = quantity,
        UnitPrice = product.Price,
        TotalPrice = product.Price * quantity
    };

    [Fact]
    public void SaleWritesReceiptItemsAndSalesRowsAndLowersStock()
    {
        var product = NewProduct(5, 100m);
        var saleDate = DateTime.Now;

        var receipt = repository.SaveSale(new[] { Line(product, 2) }, "Cash", saleDate);

        // A receipt number is S-, then the sale time to the second, then the receipt id padded to
        // six digits, so id 42 gives 000042.
        Assert.Equal("S-" + saleDate.ToString("yyyyMMdd-HHmmss") + "-" + receipt.Id.ToString("D6"), receipt.ReceiptNumber);
        var stored = Assert.Single(repository.GetReceipts(saleDate, saleDate, product.Name));
        // One line of 2 × 100 makes both subtotal and total 200, since no discount is given.
        Assert.Equal((receipt.Id, 200m, 200m, "Completed", 1), (stored.Id, stored.Subtotal, stored.Total, stored.Status, stored.ItemsCount));
        var item = Assert.Single(repository.GetReceiptItems(receipt.Id));
        Assert.Equal((product.Id, 100m, 2, 200m), (item.ProductId, item.UnitPrice, item.Quantity, item.LineTotal));
        var sale = Assert.Single(repository.GetSales(saleDate), value => value.ProductName == product.Name);
        Assert.Equal((200m, "Cash"), (sale.TotalPrice, sale.PaymentType));
        // 5 in stock less 2 sold leaves 3.
        Assert.Equal(3, repository.GetProductById(product.Id)!.Quantity);
    }

    [Fact]
    public void ShortStockRollsBackTheWholeSale()
    {
        var plenty = NewProduct(5, 10m);
        var scarce = NewProduct(1, 20m);

        // The second line asks for 2 of a product with only 1 in stock, so the whole sale throws.
        Assert.Throws<InvalidOperationException>(() =>
            repository.SaveSale(new[] { Line(plenty, 2), Line(scarce, 2) }, "Cash", DateTime.Now));

        // The first line was valid, yet its stock is unchanged and no receipt or sales row exists,
        // so nothing of the failed sale is kept.
        Assert.Equal(5, repository.GetProductById(plenty.Id)!.Quantity);
        Assert.Equal(1, repository.GetProductById(scarce.Id)!.Quantity);
        Assert.Empty(repository.GetReceipts(DateTime.Today, DateTime.Today, plenty.Name));
        Assert.DoesNotContain(repository.GetSales(DateTime.Today), value => value.ProductName == plenty.Name);
    }

    [Fact]
    public void ReturnRestocksWritesNegativeRowAndIsRefusedTwice()
    {
        var product = NewProduct(4, 50m);
        // Subtotal 150, discount 30, total 120, paid by card.
        var receipt = repository.SaveSale(new[] { Line(product, 3) }, "Card", DateTime.Now, 150m, 30m, 120m);
        var returnDate = DateTime.Now.AddSeconds(1);

        repository.ReturnReceipt(receipt.Id, returnDate);

        // Returning all 3 units brings stock from 1 back to 4.
        Assert.Equal(4, repository.GetProductById(product.Id)!.Quantity);
        var stored = Assert.Single(repository.GetReceipts(DateTime.Today, returnDate, product.Name));
        Assert.Equal("Returned", stored.Status);
        Assert.NotNull(stored.ReturnedAt);
        var refund = Assert.Single(repository.GetSales(returnDate), value => value.ProductName == "Возврат: " + product.Name);
        // The refund row carries −150, the line's full price, and keeps the receipt's Card payment
        // type.
        Assert.Equal((-150m, "Card"), (refund.TotalPrice, refund.PaymentType));

        // A receipt that has already been returned cannot be returned again, and stock stays at 4.
        Assert.Throws<InvalidOperationException>(() => repository.ReturnReceipt(receipt.Id, returnDate));
        Assert.Equal(4, repository.GetProductById(product.Id)!.Quantity);
    }
}
