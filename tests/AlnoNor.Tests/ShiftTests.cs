/*
 * Runs one shift through ShiftRepository from opening to closing and checks its cash figures, with
 * ShopRepository sales placed inside its hours. Only one shift may be open at a time, so any open
 * shift left over from earlier is closed first.
 */
using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Tests;

public class ShiftTests
{
    /// <summary>
    /// Sales join a shift by time, so the shift lives on a past day no other test sells on.
    /// </summary>
    private static readonly DateTime OpenedAt = new(2001, 3, 5, 8, 0, 0);

    [Fact]
    public void ClosedShiftCountsSalesAndMovementsAndReportsTheDifference()
    {
        var shifts = new ShiftRepository();
        var shop = new ShopRepository();
        if (shifts.GetOpenShift() is { } stale) shifts.CloseShift(stale.Id, 0m, "Подготовка теста", DateTime.Now);

        var shift = shifts.OpenShift(100000m, "Автоматическая проверка", OpenedAt, " Анна ", "Иванова");
        // The seller's first and last names are trimmed and joined with a single space.
        Assert.Equal(("Open", "Анна Иванова"), (shift.Status, shift.SellerName));
        // A second shift cannot open while this one is open.
        Assert.Throws<InvalidOperationException>(() => shifts.OpenShift(0m, null, OpenedAt, "Анна", "Иванова"));

        var product = new Product { Name = "Тест смены", Barcode = "SHIFT-" + Guid.NewGuid().ToString("N"), Price = 10000m, Quantity = 3 };
        shop.SaveProduct(product);
        shop.SaveSale(new[] { new SaleLine { ProductId = product.Id, ProductName = product.Name, Quantity = 1, UnitPrice = 10000m, TotalPrice = 10000m } }, "Cash", OpenedAt.AddHours(1));
        shop.SaveSale(new[] { new SaleLine { ProductId = product.Id, ProductName = product.Name, Quantity = 2, UnitPrice = 10000m, TotalPrice = 20000m } }, "Card", OpenedAt.AddHours(2));
        shifts.AddMovement(shift.Id, "Deposit", 50000m, "Размен", OpenedAt.AddHours(3));
        // A blank note on a withdrawal is replaced by a default note, as GetMovements shows below.
        shifts.AddMovement(shift.Id, "Withdrawal", 20000m, " ", OpenedAt.AddHours(4));
        // Refund is not a movement type that the shift accepts.
        Assert.Throws<InvalidOperationException>(() => shifts.AddMovement(shift.Id, "Refund", 1m, null, OpenedAt.AddHours(5)));

        // Expected cash is 100000 opening + 10000 cash sales + 50000 deposit − 20000 withdrawal =
        // 140000. Counting 135000 gives a difference of −5000.
        var closed = shifts.CloseShift(shift.Id, 135000m, "", OpenedAt.AddHours(10));

        Assert.Equal((10000m, 20000m, 2), (closed.CashSales, closed.CardSales, closed.Operations));
        // The blank closing note leaves the opening note in place.
        Assert.Equal(("Closed", -5000m, "Автоматическая проверка"), (closed.Shift.Status, closed.Difference, closed.Shift.Note));
        Assert.Equal((50000m, 20000m, 140000m), (closed.Deposits, closed.Withdrawals, closed.ExpectedCash));
        Assert.Equal(OpenedAt.AddHours(10), closed.Shift.ClosedAt);
        Assert.Null(shifts.GetOpenShift());
        // Movements come back newest first: the withdrawal at +4h comes before the deposit at +3h.
        Assert.Equal(new[] { "Изъятие наличных", "Размен" }, shifts.GetMovements(shift.Id).Select(value => value.Note));
        Assert.Contains(shifts.GetHistory(50), value => value.Shift.Id == shift.Id);
        // A closed shift accepts no more movements.
        Assert.Throws<InvalidOperationException>(() => shifts.AddMovement(shift.Id, "Deposit", 1m, null, OpenedAt.AddHours(11)));
    }

    /// <summary>
    /// Negative opening cash, or a blank first or last name, keeps the shift from opening.
    /// </summary>
    [Theory]
    [InlineData(-1, "Анна", "Иванова")]
    [InlineData(0, "", "Иванова")]
    [InlineData(0, "Анна", " ")]
    public void ShiftWithoutSellerOrWithNegativeCashIsNotOpened(int openingCash, string firstName, string lastName)
    {
        var shifts = new ShiftRepository();
        Assert.Throws<InvalidOperationException>(() => shifts.OpenShift(openingCash, null, OpenedAt, firstName, lastName));
    }
}
