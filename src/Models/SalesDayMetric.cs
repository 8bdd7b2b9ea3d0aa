/*
 * One day's revenue, an entry of DashboardSnapshot.DailySales.
 */
namespace AlnoNor.Models;

public class SalesDayMetric
{
    public DateTime Date { get; set; }
    public decimal Revenue { get; set; }
}
