namespace AlnoNor.Models;

public class Customer
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Note { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    public int OpenDebtsCount { get; set; }
    public decimal OpenDebt { get; set; }
}
