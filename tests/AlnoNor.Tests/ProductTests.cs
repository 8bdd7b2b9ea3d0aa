/*
 * Tests ShopRepository's product storage against the shared database. It covers how saving
 * validates and trims a product and sets its Id, search by name or barcode, the low-stock filter
 * and deletion. Names and barcodes carry a fresh Guid tag, so each test finds only its own rows.
 */
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Tests;

public class ProductTests
{
    private readonly ShopRepository repository = new();

    [Fact]
    public void SavedProductIsFoundByNameOrBarcodeAndUpdatedInPlace()
    {
        string tag = Guid.NewGuid().ToString("N")[..10];
        var product = new Product { Name = "  Tea " + tag + " ", Barcode = " TEA-" + tag + " ", Price = 12.5m, Quantity = 4 };
        // Saving trims the padded name and barcode and assigns the Id.
        repository.SaveProduct(product);

        Assert.True(product.Id > 0);
        // The search ignores case, since lower-case tea finds Tea.
        var byName = Assert.Single(repository.GetProducts("tea " + tag, false));
        Assert.Equal(("Tea " + tag, "TEA-" + tag, 12.5m, 4), (byName.Name, byName.Barcode, byName.Price, byName.Quantity));
        // A fragment from the middle of the barcode is enough to find the product.
        Assert.Equal(product.Id, Assert.Single(repository.GetProducts("A-" + tag, false)).Id);

        // Saving again with its own unchanged barcode is an update, not a duplicate.
        int id = product.Id;
        product.Price = 15m;
        // The product keeps its Id, so this save updates the stored row instead of adding one.
        repository.SaveProduct(product);
        Assert.Equal(id, product.Id);
        Assert.Equal(15m, repository.GetProductByBarcode("TEA-" + tag)!.Price);
    }

    [Fact]
    public void DuplicateBarcodeIsRefused()
    {
        string barcode = "DUP-" + Guid.NewGuid().ToString("N");
        var first = new Product { Name = "First", Barcode = barcode, Price = 1m, Quantity = 1 };
        repository.SaveProduct(first);

        // A padded copy of the same barcode is refused, so barcodes are compared after trimming.
        // The message mentions the barcode, and the first product stays.
        var error = Assert.Throws<InvalidOperationException>(() =>
            repository.SaveProduct(new Product { Name = "Second", Barcode = " " + barcode + " ", Price = 2m, Quantity = 1 }));
        Assert.Contains("штрихкод", error.Message);
        Assert.Equal("First", repository.GetProductByBarcode(barcode)!.Name);
    }

    /// <summary>
    /// Each row breaks one rule: a blank name, an empty barcode, a negative price or a negative
    /// quantity.
    /// </summary>
    [Theory]
    [InlineData(" ", "B-1", 1, 1)]
    [InlineData("Name", "", 1, 1)]
    [InlineData("Name", "B-1", -1, 1)]
    [InlineData("Name", "B-1", 1, -1)]
    public void InvalidProductIsRefused(string name, string barcode, int price, int quantity)
    {
        Assert.Throws<InvalidOperationException>(() =>
            repository.SaveProduct(new Product { Name = name, Barcode = barcode, Price = price, Quantity = quantity }));
    }

    [Fact]
    public void LowStockIncludesTheThresholdItself()
    {
        string tag = Guid.NewGuid().ToString("N")[..10];
        // The threshold comes from the shared settings, so the test works with whatever value is
        // currently set.
        int threshold = AppSettingsService.Current.LowStockThreshold;
        repository.SaveProduct(new Product { Name = "Low " + tag + " at", Barcode = "LOW-A-" + tag, Price = 1m, Quantity = threshold });
        repository.SaveProduct(new Product { Name = "Low " + tag + " above", Barcode = "LOW-B-" + tag, Price = 1m, Quantity = threshold + 1 });

        Assert.Equal(2, repository.GetProducts(tag, false).Count);
        // A quantity equal to the threshold counts as low stock; one above it does not.
        Assert.Equal("LOW-A-" + tag, Assert.Single(repository.GetProducts(tag, true)).Barcode);
    }

    [Fact]
    public void DeletedProductIsGone()
    {
        var product = new Product { Name = "Delete me", Barcode = "DEL-" + Guid.NewGuid().ToString("N"), Price = 1m, Quantity = 1 };
        repository.SaveProduct(product);

        repository.DeleteProduct(product.Id);

        // After deletion, both the id lookup and the barcode lookup return null.
        Assert.Null(repository.GetProductById(product.Id));
        Assert.Null(repository.GetProductByBarcode(product.Barcode));
    }
}
