/*
 * Builds a known week of sales and checks the figures that DashboardRepository.Load returns for a
 * chosen moment. Two products with a unique tag are sold on fixed past dates through
 * ShopRepository.SaveSale. The snapshot's day and week totals, seven-day series and top-product
 * list are then compared with values worked out from those two sales.
 */
using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Tests;

public class DashboardTests
{
    [Fact]
    public void SnapshotSumsTheDayTheWeekAndTheTopProducts()
    {
        // A Wednesday on which no other test sells; its week starts on Monday the 10th.
        var now = new DateTime(2002, 6, 12, 18, 0, 0);
        var shop = new ShopRepository();
        string tag = Guid.NewGuid().ToString("N")[..10];
        var tea = new Product { Name = "Dashboard tea " + tag, Barcode = "DASH-T-" + tag, Price = 100m, Quantity = 10 };
        var cake = new Product { Name = "Dashboard cake " + tag, Barcode = "DASH-C-" + tag, Price = 300m, Quantity = 10 };
        shop.SaveProduct(tea);
        shop.SaveProduct(cake);
        shop.SaveSale(new[] { new SaleLine { ProductId = cake.Id, ProductName = cake.Name, Quantity = 1, UnitPrice = 300m, TotalPrice = 300m } }, "Cash", new DateTime(2002, 6, 10, 9, 0, 0));
        // Tea sells at 10:00 on the same day as now. Cake was sold on Monday, so only the tea
        // counts for today.
        shop.SaveSale(new[] { new SaleLine { ProductId = tea.Id, ProductName = tea.Name, Quantity = 2, UnitPrice = 100m, TotalPrice = 200m } }, "Card", now.AddHours(-8));

        var snapshot = new DashboardRepository().Load(now);

        // Today is 2 × 100 = 200 from one receipt, so the average check is 200. The week adds the
        // cake's 300, giving 500.
        Assert.Equal((200m, 500m, 1, 200m), (snapshot.TodayRevenue, snapshot.WeekRevenue, snapshot.TodayOperations, snapshot.AverageCheck));
        Assert.Equal(Enumerable.Range(0, 7).Select(offset => now.Date.AddDays(offset - 6)), snapshot.DailySales.Select(value => value.Date));
        // The series runs from six days before now up to now, June 6 to 12. Monday the 10th is
        // therefore index 4 and today is index 6.
        Assert.Equal(new[] { 0m, 0m, 0m, 0m, 300m, 0m, 200m }, snapshot.DailySales.Select(value => value.Revenue));
        // Cake leads with one unit against two units of tea, so the ranking is not by units sold.
        Assert.Equal(new[] { cake.Name, tea.Name }, snapshot.TopProducts.Select(value => value.ProductName));
        Assert.False(snapshot.TopProductsAllTime);
        Assert.True(snapshot.ProductsCount >= 2 && snapshot.LowStockCount >= snapshot.OutOfStockCount);
    }
}
