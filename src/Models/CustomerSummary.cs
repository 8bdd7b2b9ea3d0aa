/*
 * Totals across all customers: how many there are, their open debts and the sum owed.
 */
namespace AlnoNor.Models;

public class CustomerSummary
{
    public int CustomersCount { get; set; }
    public int OpenDebtsCount { get; set; }
    public decimal TotalOpenDebt { get; set; }
}
