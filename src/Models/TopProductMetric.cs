/*
 * One product's revenue and operation count in the top products list.
 */
namespace AlnoNor.Models;

public class TopProductMetric
{
    public string? ProductName { get; set; }
    public decimal Revenue { get; set; }
    public int Operations { get; set; }
}
