using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Tests;

public class CustomerTests
{
    private readonly CustomerRepository repository = new();

    private Customer NewCustomer() =>
        repository.SaveCustomer(new Customer { Name = "Test Customer " + Guid.NewGuid().ToString("N")[..10], Phone = "+998 90 000 00 00" });

    [Fact]
    public void PaymentsLowerTheBalanceAndTheLastOneClosesTheDebt()
    {
        var customer = NewCustomer();
        var debt = repository.AddDebt(customer.Id, "Phone", 1000m, "", DateTime.Now.AddDays(-2));
        Assert.Equal((customer.Name, 1000m), (debt.CustomerName, debt.Balance));

        repository.AddPayment(debt.Id, 400m, "Cash", "", DateTime.Now.AddDays(-1));
        var partly = repository.GetDebt(debt.Id)!;
        Assert.Equal(600m, partly.Balance);
        Assert.Null(partly.PaidAt);
        var listed = Assert.Single(repository.GetCustomers(customer.Name));
        Assert.Equal((1, 600m), (listed.OpenDebtsCount, listed.OpenDebt));

        repository.AddPayment(debt.Id, 600m, "card", "", DateTime.Now);
        var paid = repository.GetDebt(debt.Id)!;
        Assert.Equal(0m, paid.Balance);
        Assert.NotNull(paid.PaidAt);
        Assert.Equal("Card", paid.LastPaymentMethod);
        Assert.NotNull(paid.LastPaymentAt);
        Assert.Equal(new[] { "Card", "Cash" }, repository.GetPayments(debt.Id).Select(value => value.PaymentMethod));
        Assert.Empty(repository.GetDebts(customer.Id, includePaid: false));
        Assert.Single(repository.GetDebts(customer.Id, includePaid: true));
    }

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

        Assert.Throws<InvalidOperationException>(() => repository.DeleteCustomer(customer.Id));
        Assert.Single(repository.GetCustomers(customer.Name));

        repository.AddPayment(debt.Id, 250m, "Cash", "", DateTime.Now);
        repository.DeleteCustomer(customer.Id);

        Assert.Empty(repository.GetCustomers(customer.Name));
        Assert.Null(repository.GetDebt(debt.Id));
        Assert.Empty(repository.GetPayments(debt.Id));
    }
}
