/*
 * A customer of the till, with the count and sum of the debts still open against them.
 */
namespace AlnoNor.Models;

public class Customer
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public int OpenDebtsCount { get; set; }
    public decimal OpenDebt { get; set; }
}
