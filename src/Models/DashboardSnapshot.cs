/*
 * The figures the dashboard shows together: revenue over three periods, operations, stock levels,
 * customer debt, daily sales and top products.
 */
namespace AlnoNor.Models;

public class DashboardSnapshot
{
    public decimal TodayRevenue { get; set; }
    public decimal WeekRevenue { get; set; }
    public decimal MonthRevenue { get; set; }
    public int TodayOperations { get; set; }
    public decimal AverageCheck { get; set; }
    public int MonthReturns { get; set; }
    public int ProductsCount { get; set; }
    public int StockUnits { get; set; }
    public int LowStockCount { get; set; }
    public int OutOfStockCount { get; set; }
    public int CustomersCount { get; set; }
    public int OpenDebtsCount { get; set; }
    public decimal TotalOpenDebt { get; set; }
    /// <summary>
    /// This list has no setter, so callers fill the existing list rather than replace it.
    /// </summary>
    public List<SalesDayMetric> DailySales { get; } = [];
    public List<TopProductMetric> TopProducts { get; set; } = [];
    public bool TopProductsAllTime { get; set; }
    public List<Product> LowStockProducts { get; set; } = [];
}
