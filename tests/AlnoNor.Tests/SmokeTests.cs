using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Tests;

public class SmokeTests
{
    [Fact]
    public void ProductIsSavedAndFound()
    {
        var repository = new ShopRepository();
        repository.SaveProduct(new Product { Name = "Smoke", Barcode = "SMOKE-1", Price = 10m, Quantity = 2 });
        Assert.Contains(repository.GetProducts(null!, false), p => p.Barcode == "SMOKE-1");
    }
}
