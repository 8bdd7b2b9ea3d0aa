/*
 * Checks that the repository saves a held cart, reads it back with computed counts and total, and
 * deletes it, all without changing product stock. Each test first saves a real product so the cart
 * lines can point at its id.
 */
using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Tests;

public class SuspendedCartTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test case, so each case gets its own repository
    /// object.
    /// </summary>
    private readonly ShopRepository repository = new();

    /// <summary>
    /// Two units at 125000 give 250000; a 25000 discount leaves 225000; a 300000 discount floors
    /// the total at 0; a negative discount leaves 250000 unchanged.
    /// </summary>
    [Theory]
    [InlineData(25000, 225000)]
    [InlineData(300000, 0)]
    [InlineData(-5000, 250000)]
    public void SuspendedCartIsSavedRestoredAndDeletedWithoutTouchingStock(int discount, int expectedTotal)
    {
        // A fresh barcode per run keeps the saved product from clashing with rows left by earlier
        // runs.
        var product = new Product { Name = "Suspended cart test", Barcode = "HOLD-" + Guid.NewGuid().ToString("N"), Price = 125000m, Quantity = 7 };
        repository.SaveProduct(product);
        var items = new List<SuspendedCartItem>
        {
            new() { ProductId = product.Id, ProductName = product.Name, Barcode = product.Barcode, UnitPrice = product.Price, Quantity = 2 },
            // Lines without units are not kept.
            new() { ProductId = product.Id, ProductName = product.Name, Barcode = product.Barcode, UnitPrice = product.Price, Quantity = 0 }
        };

        long cartId = repository.SaveSuspendedCart(items, discount, " test ");

        var cart = Assert.Single(repository.GetSuspendedCarts(), value => value.Id == cartId);
        // ItemsCount is 1 because the zero-quantity line was dropped, and the note comes back
        // trimmed of its spaces.
        Assert.Equal((1, 2, (decimal)expectedTotal, "test"), (cart.ItemsCount, cart.UnitsCount, cart.Total, cart.Note));
        var item = Assert.Single(cart.Items);
        Assert.Equal((product.Id, product.Barcode, 125000m), (item.ProductId, item.Barcode, item.UnitPrice));
        // Stock is still 7 because suspending a cart does not deduct units.
        Assert.Equal(7, repository.GetProductById(product.Id)!.Quantity);

        repository.DeleteSuspendedCart(cartId);

        Assert.DoesNotContain(repository.GetSuspendedCarts(), value => value.Id == cartId);
        // Deleting the cart also removes its item rows.
        Assert.Empty(repository.GetSuspendedCartItems(cartId));
    }

    [Fact]
    public void EmptyCartIsNotSuspended()
    {
        // An empty item list throws, even with a null note and zero discount.
        Assert.Throws<InvalidOperationException>(() => repository.SaveSuspendedCart(new List<SuspendedCartItem>(), 0m, null));
    }
}
