/*
 * Exercises CustomerRepository's debt bookkeeping against the shared database. Each customer gets
 * a unique name, so a GetCustomers search finds only that customer. Debts are added, paid,
 * cancelled and deleted, and each step is checked through the balance, the open-debt figures and
 * the payment history. The tests also cover legacy rows imported through ShopRepository and the
 * guards that throw InvalidOperationException.
 */
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;
using Microsoft.Data.Sqlite;

namespace AlnoNor.Tests;

public class CustomerTests
{
    private readonly CustomerRepository repository = new();

    /// <summary>
    /// The random ten-character suffix keeps the name unique, so a name search returns only this
    /// customer.
    /// </summary>
    private Customer NewCustomer() =>
        repository.SaveCustomer(new Customer { Name = "Test Customer " + Guid.NewGuid().ToString("N")[..10], Phone = "+998 90 000 00 00" });

    [Fact]
    public void PaymentsLowerTheBalanceAndTheLastOneClosesTheDebt()
    {
        var customer = NewCustomer();
        var debt = repository.AddDebt(customer.Id, "Phone", 1000m, "", DateTime.Now.AddDays(-2));
        Assert.Equal((customer.Name, 1000m), (debt.CustomerName, debt.Balance));

        // 1000 − 400 leaves 600. The debt stays open, so PaidAt is still null and the customer
        // lists one open debt of 600.
        repository.AddPayment(debt.Id, 400m, "Cash", "", DateTime.Now.AddDays(-1));
        var partly = repository.GetDebt(debt.Id)!;
        Assert.Equal(600m, partly.Balance);
        Assert.Null(partly.PaidAt);
        var listed = Assert.Single(repository.GetCustomers(customer.Name));
        Assert.Equal((1, 600m), (listed.OpenDebtsCount, listed.OpenDebt));

        // The lower-case method is stored as Card. Paying the remaining 600 brings the balance to
        // zero and stamps PaidAt.
        repository.AddPayment(debt.Id, 600m, "card", "", DateTime.Now);
        var paid = repository.GetDebt(debt.Id)!;
        Assert.Equal(0m, paid.Balance);
        Assert.NotNull(paid.PaidAt);
        Assert.Equal("Card", paid.LastPaymentMethod);
        Assert.NotNull(paid.LastPaymentAt);
        // Payments come back newest first: the later card payment comes before the earlier cash
        // one.
        Assert.Equal(new[] { "Card", "Cash" }, repository.GetPayments(debt.Id).Select(value => value.PaymentMethod));
        Assert.Empty(repository.GetDebts(customer.Id, includePaid: false));
        Assert.Single(repository.GetDebts(customer.Id, includePaid: true));
    }

    [Fact]
    public void CentPaymentsThatAddUpToTheDebtCloseIt()
    {
        var customer = NewCustomer();
        var debt = repository.AddDebt(customer.Id, "Pen", 0.8m, "", DateTime.Now);

        repository.AddPayment(debt.Id, 0.7m, "Cash", "", DateTime.Now);
        // 0.7 + 0.1 is exactly 0.8 in decimal, so the second payment closes the debt with no
        // fraction left over.
        repository.AddPayment(debt.Id, 0.1m, "Cash", "", DateTime.Now);

        Assert.Equal(0m, repository.GetDebt(debt.Id)!.Balance);
        Assert.Empty(repository.GetDebts(customer.Id, includePaid: false));
    }

    [Fact]
    public void LegacyDebtsOfOneNameImportOneCustomer()
    {
        // ShopRepository is constructed once before the raw insert and once after it. The
        // assertions show the inserted rows have become a customer by the time the second
        // construction returns.
        _ = new ShopRepository();
        string name = "Legacy Customer " + Guid.NewGuid().ToString("N")[..10];
        // Pooling=False stops Microsoft.Data.Sqlite from keeping this connection in a pool after
        // it is disposed.
        using (var connection = new SqliteConnection("Data Source=" + DataStorageService.DatabasePath + ";Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // Both rows share a name and have no CustomerId, so the import must create a single
            // customer for that name.
            command.CommandText = "INSERT INTO LegacyDebts (Id, CustomerId, CustomerName, ProductName, Quantity, Price, CreatedAt, IsPaid) VALUES ($first, NULL, $name, 'Tea', 1, '5', '2024-01-02 10:00:00', 0), ($second, NULL, $name, 'Rice', 2, '3', '2024-03-04 10:00:00', 0)";
            // Ids come from a high random range, which makes a clash with existing LegacyDebts
            // rows unlikely across repeated runs.
            long id = Random.Shared.NextInt64(1_000_000, long.MaxValue / 2);
            command.Parameters.AddWithValue("$first", id);
            command.Parameters.AddWithValue("$second", id + 1);
            command.Parameters.AddWithValue("$name", name);
            command.ExecuteNonQuery();
        }

        _ = new ShopRepository();

        var customer = Assert.Single(repository.GetCustomers(name));
        // Open debt is Tea 1 × 5 plus Rice 2 × 3 = 11, spread over two debts.
        Assert.Equal((2, 11m), (customer.OpenDebtsCount, customer.OpenDebt));
    }

    /// <summary>
    /// Zero and 1001 both fall outside a balance of 1000. The refusal must write no payment row.
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(1001)]
    public void PaymentOutsideTheBalanceIsRefused(int amount)
    {
        var debt = repository.AddDebt(NewCustomer().Id, "Phone", 1000m, "", DateTime.Now);

        Assert.Throws<InvalidOperationException>(() => repository.AddPayment(debt.Id, amount, "Cash", "", DateTime.Now));
        Assert.Empty(repository.GetPayments(debt.Id));
    }

    [Fact]
    public void DebtIsRefusedForMissingCustomerOrEmptyAmount()
    {
        // long.MaxValue serves as an id that no customer has.
        Assert.Throws<InvalidOperationException>(() => repository.AddDebt(long.MaxValue, "Phone", 10m, "", DateTime.Now));
        Assert.Throws<InvalidOperationException>(() => repository.AddDebt(NewCustomer().Id, "Phone", 0m, "", DateTime.Now));
    }

    [Fact]
    public void CancelledDebtHasNoBalanceAndOnlyClosedDebtsAreDeleted()
    {
        var customer = NewCustomer();
        var open = repository.AddDebt(customer.Id, "Open", 300m, "", DateTime.Now);
        var cancelled = repository.AddDebt(customer.Id, "Cancelled", 500m, "", DateTime.Now);

        repository.CancelDebt(cancelled.Id);

        // Cancelling drops the balance to zero. A second cancel throws. Only a closed debt, here
        // the cancelled one, may be deleted, and the open debt must stay.
        var read = repository.GetDebt(cancelled.Id)!;
        Assert.True(read.IsCancelled);
        Assert.Equal(0m, read.Balance);
        Assert.Throws<InvalidOperationException>(() => repository.CancelDebt(cancelled.Id));
        Assert.Throws<InvalidOperationException>(() => repository.DeleteClosedDebt(open.Id));
        repository.DeleteClosedDebt(cancelled.Id);
        Assert.Null(repository.GetDebt(cancelled.Id));
        Assert.NotNull(repository.GetDebt(open.Id));
    }

    [Fact]
    public void CustomerWithActiveDebtIsKeptUntilTheDebtCloses()
    {
        var customer = NewCustomer();
        var debt = repository.AddDebt(customer.Id, "Phone", 250m, "", DateTime.Now);

        // Deleting a customer who still has an unpaid debt throws and leaves the customer in
        // place.
        Assert.Throws<InvalidOperationException>(() => repository.DeleteCustomer(customer.Id));
        Assert.Single(repository.GetCustomers(customer.Name));

        repository.AddPayment(debt.Id, 250m, "Cash", "", DateTime.Now);
        // Once the debt is paid off, deleting the customer also removes its debts and their
        // payments, as the checks below show.
        repository.DeleteCustomer(customer.Id);

        Assert.Empty(repository.GetCustomers(customer.Name));
        Assert.Null(repository.GetDebt(debt.Id));
        Assert.Empty(repository.GetPayments(debt.Id));
    }
}
